using System;
using System.Globalization;
using System.Windows.Forms;

namespace watchdog2
{
    static class Program
    {
        public static bool CanUseLogger = false;
        public static string GlobalLangShort = null;

        [STAThread]
        internal static int Main(string[] args)
        {
            // The updater test-runs a new build with --test and accepts only this exit code.
            if (args.Length > 0 && args[0] == "--test")
                return 1001;

            GlobalLangShort = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            CanUseLogger = true;

            if (args.Length > 0 && args[0] == "--makepackage")
            {
                updater.make_package();
                return 0;
            }
            if (args.Length > 0 && args[0] == "--dumplang")
            {
                UI.lang.language.DumpToFile();
                return 0;
            }
            if (args.Length > 2 && args[0] == "--portrtf")
            {
                UI.lang.language.PortRTF(args[1], args[2]);
                return 0;
            }
            if (args.Length > 1 && args[0] == "--updatedfrom")
                updater.update_script(args[1]);

            updater.configured_UpdateResult = (errmsg) =>
            {
                // null: the new version is in updates/, so the message loop ends and Main finalizes
                if (errmsg == null)
                    Application.Exit();
                else
                    MessageBox.Show(UI.lang.language.GetText("FRM10023") + "\n\n" + errmsg + "\n\n" + UI.lang.language.GetText("FRM10024"),
                        "PriveNia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            updater.start();
            Application.Run();
            updater.stop();
            updater.finalize_update();
            return 0;
        }
    }
}
