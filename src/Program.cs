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
            string command = args.Length > 0 ? args[0] : null;
            // The updater test-runs a new build with --test and accepts only this exit code.
            if (command == "--test")
                return 1001;

            GlobalLangShort = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            CanUseLogger = true;

            if (command == "--makepackage")
            {
                updater.make_package();
                return 0;
            }
            if (command == "--dumplang")
            {
                UI.lang.language.DumpToFile();
                return 0;
            }
            if (command == "--portrtf" && args.Length > 2)
            {
                UI.lang.language.PortRTF(args[1], args[2]);
                return 0;
            }
            if (command == "--updatedfrom" && args.Length > 1)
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
