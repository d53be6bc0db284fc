using System;
using System.Runtime.InteropServices;

namespace watchdog2
{
    /// <summary>
    /// Authenticode check of an executable through WinVerifyTrust (wintrust.dll, Windows only).
    /// </summary>
    public class authcodetools
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class wintrust_file_info
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(wintrust_file_info));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class wintrust_data
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(wintrust_data));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice = WTD_UI_NONE;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            public IntPtr pFile;
            public uint dwStateAction = WTD_STATEACTION_IGNORE;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
            public IntPtr pSignatureSettings = IntPtr.Zero;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, wintrust_data pWVTData);

        /// <summary>
        /// True only for a file with a valid Authenticode signature; false when the check fails or
        /// can't be made (no wintrust.dll).
        /// </summary>
        public static bool IsTrusted(string path)
        {
            IntPtr file_info = IntPtr.Zero;
            try
            {
                file_info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(wintrust_file_info)));
                Marshal.StructureToPtr(new wintrust_file_info { pcwszFilePath = path }, file_info, false);
                return WinVerifyTrust(new IntPtr(-1), WINTRUST_ACTION_GENERIC_VERIFY_V2, new wintrust_data { pFile = file_info }) == 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (file_info != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(file_info, typeof(wintrust_file_info));
                    Marshal.FreeHGlobal(file_info);
                }
            }
        }
    }
}
