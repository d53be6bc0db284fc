using Microsoft.Win32;

namespace watchdog2
{
    /// <summary>
    /// The program's uninstall key under HKEY_CURRENT_USER, written by the installer.
    /// </summary>
    public class installer
    {
        private const string UNINSTALL_KEY = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\PriveNia";

        /// <summary>
        /// The install folder (InstallLocation), or null when the program isn't installed.
        /// </summary>
        public static string get_registry_workingdir()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UNINSTALL_KEY))
            {
                return key == null ? null : key.GetValue("InstallLocation") as string;
            }
        }

        public static void set_registry_key(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UNINSTALL_KEY))
            {
                key.SetValue(name, value);
            }
        }
    }
}
