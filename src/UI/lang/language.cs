/*
 * Keeps the interface strings keyed by token ID. There is a built-in English table and an optional
 * translated table that is loaded on demand. Each public reader takes one shared lock and calls
 * Initialize, which picks a language once until ChangeLanguage clears the flag. It takes the code
 * from the argument, the config or the system setting, checks the local JSON file's version
 * against the available list, downloads and saves a newer copy if needed, and writes the chosen
 * code back to config. GetText tries the translated table, then English, then returns a marker
 * string.
 */
using System;
using System.Collections.Generic;
using static watchdog2.NET.data.lang;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace watchdog2.UI.lang
{
    /// <summary>
    /// All state and members are static, so one language selection is shared by the whole process
    /// and every caller sees the same result.
    /// </summary>
    public class language
    {
        /// <summary>
        /// Available languages keyed by short code. It is fetched only while null, so
        /// ChangeLanguage reuses the list already fetched; a null fetch result is retried on the
        /// next Initialize run.
        /// </summary>
        private static Dictionary<string, language_data> _lang_avail;
        /// <summary>
        /// Translated token table for the current non-English language. It is null whenever English
        /// is in effect or loading failed, and that null makes GetText use _lang_db_en instead.
        /// </summary>
        private static Dictionary<string, string> _lang_db;
        /// <summary>
        /// English base table built in the static constructor. It is the fallback for any token
        /// missing from _lang_db and the source of keys when DumpToFile merges a translation.
        /// </summary>
        private static Dictionary<string, string> _lang_db_en;
        /// <summary>
        /// Short code of the loaded translation; null means English, which
        /// GetCurrentLanguageTwoLetterISO reports as "en".
        /// </summary>
        private static string _lang_current;
        /// <summary>
        /// Version that came with the loaded translation file or download; here it is only printed
        /// by DumpToFile.
        /// </summary>
        private static int _lang_current_ver;
        /// <summary>
        /// Version number of the English set; DumpToFile stamps it into every dump file, including
        /// translated ones.
        /// </summary>
        private static int _lang_en_ver;
        /// <summary>
        /// Guards all static state. Initialize takes no lock itself, so it must only run from
        /// inside a lock on this object, as the public methods do.
        /// </summary>
        private static object _lang_db_lock;
        /// <summary>
        /// Set at the end of every Initialize branch, successful or not; ChangeLanguage clears it
        /// to force a fresh selection.
        /// </summary>
        private static bool _init;

        /// <summary>
        /// Builds the English table before any member is used. Dictionary.Add throws on a repeated
        /// key, so each token ID here must be unique or the type initializer fails and every later
        /// use of the class throws.
        /// </summary>
        static language()
        {
            _lang_db_lock = new object();

            _lang_db_en = new Dictionary<string, string>();

            // GENERAL
            _lang_db_en.Add("GEN00001", "Exit");
            _lang_db_en.Add("GEN00002", "OK");
            _lang_db_en.Add("GEN00003", "Cancel");
            _lang_db_en.Add("GEN00004", "STABLE");
            _lang_db_en.Add("GEN00005", "RC (Release Candidate)");

            // installer
            _lang_db_en.Add("INST0001", "GarriLix QuickMiner is already installed in:");
            _lang_db_en.Add("INST0002", "Would you like to overwrite this installation?");

            _lang_db_en.Add("INST0003", "Download and Install");
            _lang_db_en.Add("INST0004", "Language:");
            _lang_db_en.Add("INST0005", "Installation folder:");
            _lang_db_en.Add("INST0006", "Browse");
            _lang_db_en.Add("INST0007", "Version type:");
            _lang_db_en.Add("INST0008", "Create a shortcut on Desktop");
            _lang_db_en.Add("INST0009", "Run GarriLix QuickMiner after installation");
            _lang_db_en.Add("INST0010", "Download and Install");

            _lang_db_en.Add("INST0011", "Downloading and installing, please wait...");
            _lang_db_en.Add("INST0012", "Unable to start excavator.exe; error:");
            _lang_db_en.Add("INST0013", "If AV is blocking the file, allow it or make an exception then repeat the installation.");
            _lang_db_en.Add("INST0014", "Unable to start PriveNia.exe; error:");
            _lang_db_en.Add("INST0015", "has been successfully installed! Thank you for your support!");
            _lang_db_en.Add("INST0016", "Apply OPTIMIZE (Lite) for all devices");
            _lang_db_en.Add("INST0017", "Accept");
            _lang_db_en.Add("INST0018", "Decline");

            // program
            _lang_db_en.Add("PROG0001", "GarriLix QuickMiner is already running!");
            _lang_db_en.Add("PROG0002", "It has been detected that GarriLix QuickMiner has crashed your PC.");
            _lang_db_en.Add("PROG0003", "Would you like to reset all set OPTIMIZE profiles back to default (Manual) value for all video cards?");
            _lang_db_en.Add("PROG0004", "Cannot start GarriLix QuickMiner.Error:\n\n - missing files\n\nSome files were deleted by a 3rd party program - most likely AV.");
            _lang_db_en.Add("PROG0005", "Error installing!\n\nGarriLix QuickMiner was unable to continue with the installation. Error:");
            _lang_db_en.Add("PROG0006", "Unable to initialize NVML.\n\nGarriLix QuickMiner does not work without any NVIDIA devices!");
            _lang_db_en.Add("PROG0007", "Could not get NVIDIA driver version!");
            _lang_db_en.Add("PROG0008", "Invalid NVIDIA driver version. Minimum is 527.41.\n\nPlease, install latest NVIDIA drivers!");
            _lang_db_en.Add("PROG0009", "No compatible hardware detected!\n\nIf you have compatible hardware, please, try to reboot your PC.");

            // window 10001
            _lang_db_en.Add("FRM10001", "IMPORTANT! You can control GarriLix QuickMiner through context menu.\n Right mouse click GarriLix Icon in your Windows Notifications taskbar.\n View following picture as an example:");
            _lang_db_en.Add("FRM10002", "Okay, I understand, dismiss this Dialog now.");

            // window mining status
            _lang_db_en.Add("FRM10003", "Loading: ");

            // icon menu
            _lang_db_en.Add("FRM10004", "Show Options");
            // Its position among the FRM100xx entries does not matter for lookup, which is by key
            // only.
            _lang_db_en.Add("FRM10074", "Show Main Form");
            _lang_db_en.Add("FRM10005", "About");
            _lang_db_en.Add("FRM10006", "Export logs");
            _lang_db_en.Add("FRM10007", "Full detailed logging");
            _lang_db_en.Add("FRM10008", "View Manuals");
            _lang_db_en.Add("FRM10009", "Help");
            _lang_db_en.Add("FRM10010", "Start with Windows");
            _lang_db_en.Add("FRM10011", "CPU Mining");
            _lang_db_en.Add("FRM10012", "Edit command file");
            _lang_db_en.Add("FRM10013", "Edit config file");
            _lang_db_en.Add("FRM10014", "Settings");
            _lang_db_en.Add("FRM10015", "Configure");
            _lang_db_en.Add("FRM10016", "Activate");
            _lang_db_en.Add("FRM10017", "Game Mode");
            _lang_db_en.Add("FRM10018", "Start mining");
            _lang_db_en.Add("FRM10019", "Open");
            _lang_db_en.Add("FRM10020", "Deactivate");

            _lang_db_en.Add("FRM10021", "Start");
            _lang_db_en.Add("FRM10022", "Stop");
            _lang_db_en.Add("FRM10023", "Update to the new version failed, reason:");
            _lang_db_en.Add("FRM10024", "Please, resolve the issues or update manually.");
            _lang_db_en.Add("FRM10025", "notification");
            _lang_db_en.Add("FRM10026", "Excavator.exe has started mining successfully!");
            _lang_db_en.Add("FRM10027", "Speed");
            _lang_db_en.Add("FRM10028", "Failed to start excavator.exe. Please consult GarriLix QuickMiner troubleshooting guide.");
            _lang_db_en.Add("FRM10029", "Failed to establish connection to excavator.exe. Please consult GarriLix QuickMiner troubleshooting guide.");
            _lang_db_en.Add("FRM10030", "Excavator.exe has been stopped!");
            _lang_db_en.Add("FRM10031", "This PC does not have enough virtual memory. Increase virtual memory or add more physical RAM.");
            _lang_db_en.Add("FRM10040", "Game Mode still active!\n\nDo you wish to quit GarriLix QuickMiner anyway?");
            _lang_db_en.Add("FRM10041", "This action will close GarriLix QuickMiner.\n\nAre you sure you want to quit GarriLix QuickMiner?");
            _lang_db_en.Add("FRM10042", "Could not detect video card with connected display or you may be using older video card for display!");
            _lang_db_en.Add("FRM10043", "Game mode activated on primary GPU with display. Mining has stopped on that GPU and game overclocks have been applied for it.\n\nGame on!");
            _lang_db_en.Add("FRM10044", "Game mode deactivated on primary GPU with display. GPU is back to mining with applied mining overclocks (if being set).");
            _lang_db_en.Add("FRM10050", "Autostart task");
            _lang_db_en.Add("FRM10051", "GarriLix QuickMiner autostart task has been uninstalled.");
            _lang_db_en.Add("FRM10052", "Failed to uninstall GarriLix QuickMiner autostart task! Reason:");
            _lang_db_en.Add("FRM10053", "GarriLix QuickMiner autostart task has been installed successfully.\n\nGarriLix QuickMiner will now launch and start mining automatically when Windows is started.");
            _lang_db_en.Add("FRM10054", "Failed to install GarriLix QuickMiner autostart task! Reason:");
            _lang_db_en.Add("FRM10060", "Failed to restart Excavator! Please, restart GarriLix QuickMiner to fix this issue!");
            _lang_db_en.Add("FRM10061", "All done! Logs have been exported into a single .zip file:");
            _lang_db_en.Add("FRM10062", "Your Mining BTC address has been redacted out and only past 6 hour of logs are included to reduce file size. You should attach this file when submitting an issue/bug report.");
            _lang_db_en.Add("FRM10063", "Failed to export logs, reason:");
            _lang_db_en.Add("FRM10064", "Export log files to a ZIP file");

            // NVAPI MSI
            _lang_db_en.Add("FRM10070", "Optimize stability by activating Message Signaled Interrupts (MSI) for all supported video cards. Your mining rig may get significantly improved stability.\n\nDANGER! In some rare cases, this action may break your display drivers. It is recommended to make a system restore before activating MSI.\n\nActivate MSI now?");
            _lang_db_en.Add("FRM10071", "Action failed, error:");
            _lang_db_en.Add("FRM10072", "All video cards are already optimized!");
            _lang_db_en.Add("FRM10073", "Success! Please, reboot your PC.\n\nFollowing video cards were optimized:");

            // window options
            _lang_db_en.Add("FRM10101", "Extra");
            _lang_db_en.Add("FRM10102", "Apply MSI interrupts");
            _lang_db_en.Add("FRM10103", "MSI disabled! Please, enable MSI for better stability!");

            // window about
            _lang_db_en.Add("FRM10201", "Finished loading!");

            // cannot change game
            _lang_db_en.Add("FRM10301", "Cannot change during Game Mode.\n\nPlease, deactivate Game Mode first!");

            // window address
            _lang_db_en.Add("FRM20001", "Invalid or no mining Address set. Please enter your GarriLix Mining Address:");
            _lang_db_en.Add("FRM20002", "Clipboard paste");
            _lang_db_en.Add("FRM20003", "enter your mining address here");
            _lang_db_en.Add("FRM20004", "Found mining in registry. Click Ok if you want to use this address otherwise replace it");
            _lang_db_en.Add("FRM20005", "Don't know where to get it? Login to your GarriLix account then go to this page:");
            _lang_db_en.Add("FRM20006", "Invalid mining Address. Entered address is not correct.");

            // mining autostart window
            _lang_db_en.Add("FRM20007", "Start Mining automatically");
            _lang_db_en.Add("FRM20008", "Mining autostart");
            _lang_db_en.Add("FRM20009", "GarriLix QuickMiner won't start mining automatically anymore.");
            _lang_db_en.Add("FRM20010", "GarriLix QuickMiner will start mining automatically.");
            _lang_db_en.Add("FRM20011", "Dont show this screen again");
            _lang_db_en.Add("FRM20012", "Automatic Profitabiltity Switch");

            // window uninstall
            _lang_db_en.Add("UINS0001", "Uninstall");
            _lang_db_en.Add("UINS0002", "Please, select the following options before uninstalling GarriLix QuickMiner:");
            _lang_db_en.Add("UINS0003", "Keep config file (nhqm.conf).");
            _lang_db_en.Add("UINS0004", "Keep command files (*.json) which contain overclocks and fan settings.");
            _lang_db_en.Add("UINS0005", "Keep log files.");

            // window game mode
            _lang_db_en.Add("GAME0001", "Game Mode Options");
            _lang_db_en.Add("GAME0002", "Detected primary GPU with connected display:");
            _lang_db_en.Add("GAME0003", "Overclock values to apply on primary GPU when Game Mode Active:");
            _lang_db_en.Add("GAME0004", "TDP");
            _lang_db_en.Add("GAME0005", "Core clock delta");
            _lang_db_en.Add("GAME0006", "Memory clock delta");
            _lang_db_en.Add("GAME0007", "Set fan to automatic");

            // window about
            _lang_db_en.Add("ABT00001", "Version:");

            // form: installer page 1
            _lang_db_en.Add("FRM90001", "Optional Settings");
            _lang_db_en.Add("FRM90002", "Let's configure following settings which are not mandatory, but recommended to configure. If you are in a hurry, you can skip this and configure later via config file (nhqm.conf).");
            _lang_db_en.Add("FRM90003", "Skip >>");

            // form: installer page 2
            _lang_db_en.Add("FRM90004", "Language");
            _lang_db_en.Add("FRM90005", "Name");
            _lang_db_en.Add("FRM90006", "Autostart");
            _lang_db_en.Add("FRM90007", "Error Handling");
            _lang_db_en.Add("FRM90008", "Tips & Tricks");
            _lang_db_en.Add("FRM90009", "Rig Manager");

            _lang_db_en.Add("FRM90010", "Interface language");
            _lang_db_en.Add("FRM90011", "Give your mining rig unique and cool name!");
            _lang_db_en.Add("FRM90012", "Worker name:");
            _lang_db_en.Add("FRM90013", "Would you like GarriLix QuickMiner to automatically start with Windows?");
            _lang_db_en.Add("FRM90014", "Autostart with Windows (Task Scheduler method)");
            _lang_db_en.Add("FRM90015", "How to handle your PC when video card(s) crash?");
            _lang_db_en.Add("FRM90016", "Error handle action:");
            _lang_db_en.Add("FRM90017", "Do nothing");
            _lang_db_en.Add("FRM90018", "Restart Excavator (Default)");
            _lang_db_en.Add("FRM90019", "Reboot Rig (Recommended)");
            _lang_db_en.Add("FRM90020", "Restart NVIDIA Driver");

            _lang_db_en.Add("FRM90021", "There are many more settings you can configure. Check GarriLix QuickMiner Wiki for Tips and Tricks.");
            _lang_db_en.Add("FRM90022", "RECOMMENDED! Do not forget to check out One - Click - Optimize solution for GTX 1000 series, TITAN V, RTX 2000 series, TITAN RTX and RTX 3000 series desktop video cards.High reliability and very good efficiency guaranteed!");
            _lang_db_en.Add("FRM90023", "If you are a beginner, we recommend you to go to Rig Manager now.If you would like to manually tune your video card(s), go to the next page.");
            _lang_db_en.Add("FRM90024", "Take me to the Rig Manager >>");
            _lang_db_en.Add("FRM90025", "It may take several minutes for your Miner to appear in the Rig Manager.Please, be patient!");
            _lang_db_en.Add("FRM90026", "OCTune is a powerful overclocking tool, designed to cover all the needs of every single miner. It is powerful enough to support modifications of core clocks, memory clocks, power limits, has ability to modify fan behavior and allows you to undervolt video cards to reduce power consumption and increase efficiency. Turn off any other overclocking tool and let OCTune take full control!");
            _lang_db_en.Add("FRM90027", "Open OCTune to tweak >>");

            // form: final page 3
            _lang_db_en.Add("FRM90028", "Start mining automatically when QuickMiner starts");

            // doorway install page
            _lang_db_en.Add("F0100001", "Automatically starting soon...");
            _lang_db_en.Add("F0100002", "OPTIMIZE Reset");
            _lang_db_en.Add("F0100003", "Start");
            _lang_db_en.Add("F0100004", "You can reset optimization before it is applied to avoid PC crash caused by incompatible optimization profile.");

            // doorway final page
            _lang_db_en.Add("F0120001", "Start Mining");
            _lang_db_en.Add("F0121001", "Stop Mining");
            _lang_db_en.Add("F0120002", "You are ready to go!");
            _lang_db_en.Add("F0121002", "Mining...");

            // window updates
            _lang_db_en.Add("UPDT0001", "New version available");
            // UPDT0002 ends with "v" and UPDT0003 begins with " is available", so the two are
            // fragments meant to be joined around other text rather than shown alone;
            // UPDT0005/UPDT0006 follow the same pattern.
            _lang_db_en.Add("UPDT0002", "GarriLix QuickMiner v");
            _lang_db_en.Add("UPDT0003", " is available.\n\nWould you like to update now?");
            _lang_db_en.Add("UPDT0004", "New version downloaded");
            _lang_db_en.Add("UPDT0005", "GarriLix QuickMiner v");
            _lang_db_en.Add("UPDT0006", " has been downloaded.\n\nGarriLix QuickMiner has to be restarted in order for update to complete. Click OK to restart it when you are ready. It is recommended to check your settings after update to make sure GarriLix QuickMiner is running properly as expected.");
            _lang_db_en.Add("UPDT0007", "New feature available");
            _lang_db_en.Add("UPDT0008", "GarriLix QuickMiner has been successfully updated to v");
            _lang_db_en.Add("UPDT0009", ".\n\nNew version can automatically detect and choose best service location with very high reliability. It also has automatic fallback to secondary location when there is an outage or maintenance at primary location. Would you like to turn on automatic service location feature?");
            _lang_db_en.Add("UPDT0010", ".\n\nNew version increases security of your mining. For this to work properly, we had to modify Excavator's launch command line.Click Yes if you agree to reset it. If you do not reset it, GarriLix QuickMiner may not work properly.");

            // ETH fork notification
            _lang_db_en.Add("ETHF0001", ""); // message loaded separetly
            // Until SetETHF0001En and SetETHF0002En run, GetText returns an empty string for these
            // two tokens, not the missing-token marker, because the keys already exist.
            _lang_db_en.Add("ETHF0002", ""); // link url
            _lang_db_en.Add("ETHF0003", "More Information");
            _lang_db_en.Add("ETHF0004", "Close");

            _lang_db_en.Add("ETHSW0001", "DaggerHashimoto payrate has declined due to Ethereum move to Proof of Stake.\t\nYou are now mining Ethereum Classic on the ETChash algorithm instead.\t\nYou can select a different algorithm by right clicking on the QuickMiner tray icon.    ");
            _lang_db_en.Add("ETHSW0004", "Close");
            
            // external wallet address warning
            _lang_db_en.Add("NHMA0001", "You are using an external Bitcoin wallet address,\t\nsome Rig Manager functionnalities may not be accessible. ");
            _lang_db_en.Add("NHMA0002", "Change address");
            _lang_db_en.Add("NHMA0003", "Close");
            _lang_db_en.Add("NHMA0004", "More Information");
            


            // ADMIN! must keep EULA loaded here and NEVER apply it into QMlang generator as it will be inlcuded into dump!
            _lang_db_en.Add("EULA0000", ""); // to be loaded
            // SetEULAEn and SetNoticeEn overwrite these two empty placeholders; whatever text they
            // hold when DumpToFile runs is copied into the dump like any other entry.
            _lang_db_en.Add("NOTICE0000", ""); // to be loaded

            // ADMIN! increment this by every change of base en set
            _lang_en_ver = 7;

            // With the flag false, the first public call that reaches Initialize performs the
            // language selection.
            _init = false;
        }

        /// <summary>
        /// Only the English table changes, so if a loaded translation contains EULA0000, GetText
        /// keeps returning the translated text instead.
        /// </summary>
        public static void SetEULAEn(string eulatext)
        {
            _lang_db_en["EULA0000"] = eulatext;
        }

        /// <summary>
        /// Replaces the English notice text; a translated NOTICE0000 entry still takes precedence
        /// in GetText.
        /// </summary>
        public static void SetNoticeEn(string text)
        {
            _lang_db_en["NOTICE0000"] = text;
        }

        /// <summary>
        /// Fills the English ETHF0001 placeholder; a translated ETHF0001 entry, if present, still
        /// wins in GetText.
        /// </summary>
        public static void SetETHF0001En(string text)
        {
            _lang_db_en["ETHF0001"] = text;
        }

        /// <summary>
        /// Fills the English ETHF0002 placeholder in the same way.
        /// </summary>
        public static void SetETHF0002En(string text)
        {
            _lang_db_en["ETHF0002"] = text;
        }


        /// <summary>
        /// Returns a dictionary list of available languages
        /// </summary>
        /// <returns>Undefined, if an error occurs</returns>
        public static Dictionary<string, language_data> GetAvailableLanguages()
        {
            // Initialize runs first so the list has been fetched. The shared dictionary itself is
            // returned, not a copy, and it is null when the fetch produced nothing.
            lock (_lang_db_lock)
            {
                Initialize();
                return _lang_avail;
            }
        }

        /// <summary>
        /// If current lang is English, returns "en".
        /// </summary>
        /// <returns>Undefined, if an error occurs</returns>
        public static string GetCurrentLanguageTwoLetterISO()
        {
            // Does not call Initialize, so before any other call it reports "en" even when the
            // config names a different language.
            lock (_lang_db_lock)
            {
                if (_lang_current == null)
                    return "en";
                return _lang_current;
            }
        }

        /// <summary>
        /// Clearing _init forces a full Initialize with the given code, which skips the config and
        /// system lookups. On success the code is saved to config; an unknown code or a failed load
        /// saves "en" instead.
        /// </summary>
        public static void ChangeLanguage(string _short)
        {
            lock (_lang_db_lock)
            {
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Changing language to: " + _short);
                _init = false;
                Initialize(_short);
            }
        }

        /// <summary>
        /// Must be called with _lang_db_lock held. It tries sources in order: argument, config,
        /// system language. It ends with English for a missing source, for "en", for an empty list,
        /// for an unknown code or for a failed load; otherwise it loads the translation. Every path
        /// writes the result to config.
        /// </summary>
        private static void Initialize(string sellang = null)
        {
            // Once a selection has been made, later calls return immediately until ChangeLanguage
            // resets the flag.
            if (_init) { return; }

            if (Program.CanUseLogger)
                Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Initializing language");

            // The available list is fetched only on the first run, or while an earlier fetch
            // returned null.
            if (_lang_avail == null)
            {
                _lang_avail = NET.data.lang.GetAvailable(Program.CanUseLogger);
                if (Program.CanUseLogger)
                {
                    if (_lang_avail != null)
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Available languages: " + _lang_avail.Count.ToString());
                    else
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "No available languages");
                }
            }

            // An explicit argument wins; otherwise the saved config value is used.
            if (sellang == null)
                sellang = config.ConfigGet_Language();
            if (sellang == null)
            {
                try
                {
                    // If the system value is null, sellang.ToString() in the log call throws and
                    // the empty catch swallows it, leaving sellang null for the next check.
                    sellang = Program.GlobalLangShort;
                    if (Program.CanUseLogger)
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "System lang is: " + sellang.ToString());
                }
                catch
                {
                }
            }
            // No source produced a code, so English is used and "en" is saved, which makes the
            // config supply "en" from then on.
            if (sellang == null)
            {
                _lang_db = null;
                _lang_current = null;
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "No config; default lang set to en");
                config.ConfigSet_Language("en");
                _init = true;
                return;
            }

            // English never reads or downloads a file; it only clears the translated state.
            if (sellang == "en")
            {
                _lang_db = null;
                _lang_current = null;
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Config: lang = en");
                config.ConfigSet_Language("en");
                _init = true;
                return;
            }

            // With no available list, the requested language cannot be checked. English is used
            // and "en" overwrites the user's choice; for example a saved "de" with no list becomes
            // "en" in config.
            if ((_lang_avail == null) || (_lang_avail.Count == 0))
            {
                _lang_db = null;
                _lang_current = null;
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Config: lang = " + sellang.ToString() + "; no online available data");
                config.ConfigSet_Language("en");
                _init = true;
                return;
            }

            // A code not in the available list, such as "xx", is also replaced by "en" in config.
            if (!_lang_avail.ContainsKey(sellang))
            {
                _lang_db = null;
                _lang_current = null;
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Config: lang = " + sellang.ToString() + "; invalid lang; resetting to en");
                config.ConfigSet_Language("en");
                _init = true;
                return;
            }

            // Any exception while loading falls through, after logging, to the English fallback at
            // the end of the method.
            try
            {
                // selected available locale
                language_data dat = _lang_avail[sellang];

                // prepare filename of that available locale
                string filename = dat._short + ".json";

                // The language folder is resolved against the current working directory, so a
                // different start folder looks in a different place.
                string szDirPath = Directory.GetCurrentDirectory();
                string szFilePath = Path.Combine(szDirPath, Properties.Settings.Default.MultiLanguageFolder, filename);

                // With no local file the version stays 0, so a download happens whenever the
                // listed version is above 0. For example, a local version 3 against a listed 4
                // downloads, while a local 4 keeps the file.
                int fileversion = 0;
                Dictionary<string, string> fileentries = null;

                // load data from local locale file
                if (File.Exists(szFilePath))
                {
                    if (Program.CanUseLogger)
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Local language db exists; checking version");
                    fileentries = NET.data.lang.GetLanguage(szFilePath, null, out fileversion, Program.CanUseLogger);
                }

                // check version and maybe download again
                if (fileversion < dat.version)
                {
                    if (Program.CanUseLogger)
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Local language db needs to be updated");

                    // download from server
                    fileentries = NET.data.lang.GetLanguage(dat._short, dat.group, out fileversion, Program.CanUseLogger);
                    // If the download yields null, the older local entries are not kept, since the
                    // variable was reassigned, and the method ends in the English fallback.
                    if (fileentries != null)
                    {
                        // save file
                        Directory.CreateDirectory(Path.Combine(szDirPath, Properties.Settings.Default.MultiLanguageFolder));
                        // The file is saved with the downloaded version, so the next start finds
                        // it current and skips the download.
                        NET.data.lang.SaveLanguageFile(szFilePath, fileversion, fileentries, Program.CanUseLogger);
                        if (Program.CanUseLogger)
                            Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Local language db updated");
                    }
                }

                // Reached with entries from either the up-to-date local file or a successful
                // download.
                if (fileentries != null)
                {
                    // see if we have data
                    _lang_db = fileentries;
                    // Only DumpToFile reads this version.
                    _lang_current_ver = fileversion;
                    _lang_current = dat._short;
                    if (Program.CanUseLogger)
                        Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Language set: " + _lang_current.ToString());
                    // Saving the short code makes the next start prefer this language through the
                    // config lookup.
                    config.ConfigSet_Language(_lang_current);
                    _init = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                // When the logger is not usable, the exception is dropped silently and only the
                // fallback shows that loading failed.
                if (Program.CanUseLogger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "UI.lang.language", ex.Message);
            }

            // if we are here something went wrong, propably missing language db
            _lang_db = null;
            // Reaching this point means the load produced no entries or threw; the state matches
            // the other English branches.
            _lang_current = null;
            if (Program.CanUseLogger)
                Logger.LogEvent(Logger.SeverityLevel.DEBUG, "UI.lang.language", "Cannot use requested lang, using en");
            config.ConfigSet_Language("en");
            _init = true;
        }

        /// <summary>
        /// The first call may trigger Initialize, including a possible download, while holding the
        /// lock. Lookup order: translation, then English, then the marker. For example, with "de"
        /// loaded but lacking FRM10074, the result is "Show Main Form"; an unknown ID "XYZ" gives
        /// "__MissTR:XYZ".
        /// </summary>
        public static string GetText(string id)
        {
            lock (_lang_db_lock)
            {
                Initialize();
                if ((_lang_current == null) || (_lang_db == null))
                    return GetForToken(_lang_db_en, id);
                if (_lang_db.ContainsKey(id))
                    return _lang_db[id];
                return GetForToken(_lang_db_en, id);
            }
        }

        /// <summary>
        /// Never returns null for a missing key; it returns "__MissTR:" plus the ID, so missing
        /// tokens show visibly in the interface.
        /// </summary>
        private static string GetForToken(Dictionary<string, string> dict, string id)
        {
            if (dict.ContainsKey(id))
                return dict[id];
            return "__MissTR:" + id;
        }

        // !ADMIN! use this to create a lang db from EN and create an json file
        public static void DumpToFile()
        {
            // Opens a console and blocks on ReadLine until Enter is pressed. With English in
            // effect it writes the base table to dump_en.json. Otherwise it builds a table with
            // every English key, using the translated value where present and the English value
            // otherwise (counted as a miss). Keys found only in the translation are dropped.
            lock (_lang_db_lock)
            {
                Logger.AllocConsole();
                Initialize();
                if ((_lang_current == null) || (_lang_db == null))
                {
                    Console.WriteLine("No selected language detected!");
                    NET.data.lang.SaveLanguageFile("dump_en.json", _lang_en_ver, _lang_db_en, Program.CanUseLogger);
                    Console.WriteLine("Language version: " + _lang_en_ver.ToString());
                    Console.WriteLine("English language file dumped to: dump_en.json");
                    Console.ReadLine();
                    return;
                }

                Console.WriteLine("Language detected: " + _lang_current.ToString());
                Console.WriteLine("Language version: " + _lang_current_ver.ToString());
                Console.WriteLine("Language version (en): " + _lang_en_ver.ToString());

                // Example: if the translation lacks 3 of the English keys, the output still holds
                // every English key and the console reports "Total misses: 3".
                int misses = 0;
                Dictionary<string, string> newdic = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> kvp in _lang_db_en)
                {
                    if (!_lang_db.ContainsKey(kvp.Key))
                    {
                        Console.WriteLine("Missing token detected: " + kvp.Key);
                        misses++;
                        newdic.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        newdic.Add(kvp.Key, _lang_db[kvp.Key]);
                    }
                }

                string fn = "dump_" + _lang_current + ".json";
                // Stamped with the English version, not the translation's, so the dump is marked
                // as matching the current English set.
                NET.data.lang.SaveLanguageFile(fn, _lang_en_ver, newdic, Program.CanUseLogger);
                Console.WriteLine("Language file dumped to: " + fn);
                Console.WriteLine("Total misses: " + misses.ToString());
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Turns a text file into one double-quoted string for embedding, for example as a value
        /// like EULA0000. It removes double quotes, turns LF into a space, drops CR and doubles
        /// backslashes. Input a\b on two lines with CRLF becomes "a\\b rest". Errors are printed,
        /// and the console always waits for Enter.
        /// </summary>
        public static void PortRTF(string from_file, string to_file)
        {
            try
            {
                Logger.AllocConsole();

                // read file
                Console.WriteLine("Reading input file: " + from_file);
                string from_text = File.ReadAllText(from_file);

                Console.WriteLine("Removing: \" ...");
                from_text = from_text.Replace("\"", "");

                Console.WriteLine("Replacing: \\n with [space] ...");
                // LF is replaced before CR is removed, so a CRLF pair becomes exactly one space:
                // "\r\n" turns into "\r " and then " ".
                from_text = from_text.Replace("\n", " ");

                Console.WriteLine("Removing: \\r ...");
                from_text = from_text.Replace("\r", "");

                Console.WriteLine("Replacing: \\ with \\\\ ...");
                // Done after quote removal, so the result contains no escaped quotes, only doubled
                // backslashes.
                from_text = from_text.Replace(@"\", @"\\");

                Console.WriteLine("Encapsulating with \" ...");
                from_text = "\"" + from_text + "\"";

                File.WriteAllText(to_file, from_text);
                Console.WriteLine("All done! Saved to: " + to_file);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }

            Console.ReadLine();
        }
    }
}
