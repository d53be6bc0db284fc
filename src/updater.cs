/*
 * Checks a remote version feed, downloads a verified update package into an "updates" folder, and
 * hands the file swap to a shell command that runs after the app stops. A background thread
 * started by start() polls the feed every 45 minutes, switching between the two configured URLs on
 * failure, and caches the chosen release's version, hash, URL and signatures in static fields.
 * update_to_latest_version() reads that cache, downloads and checks the gzip package,
 * test-launches two executables, then sets the flag that finalize_update() needs before it does
 * anything. make_package() writes the same package format that the unpack methods read, and
 * update_script() applies one-off migrations keyed on the previous version.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace watchdog2
{
    public class updater
    {
        /// <summary>
        /// VERSION_URL and PACKAGE_URL are parallel arrays: the version feed at index i pairs with
        /// the package base URL at the same index, which PACKAGE_INDEX records.
        /// </summary>
        private static string[] VERSION_URL;
        public static string[] PACKAGE_URL;
        /// <summary>
        /// Set to whichever feed index last answered; update_to_latest_version uses it to build a
        /// package URL when the feed gave none.
        /// </summary>
        public static int PACKAGE_INDEX = 0;

        public static string LatestVersionStr = null; //full string e.g. 3.3.1.1
        /// <summary>
        /// Compared directly with the int from VersionIntFromString, so the feed has to encode
        /// versions on the same scale.
        /// </summary>
        public static int LatestVersion = 0;
        /// <summary>
        /// Kept in upper case so it matches the upper-case hex digest computed in
        /// download_and_unpack_to_folder, where a case-sensitive Equals compares them.
        /// </summary>
        private static string LatestVersionSHA256 = null;
        private static string LatestPackageFullURL = null;
        /// <summary>
        /// These Latest* fields are written by the worker thread and read by
        /// update_to_latest_version, which may run on a different thread.
        /// </summary>
        private static signature_data[] LatestSignatures = null;
        private static bool LatestIsRC = false;

        /// <summary>
        /// Receives null when an update was downloaded and checked, or the error message when it
        /// failed.
        /// </summary>
        public delegate void delUpdateResult(string errmsg);
        /// <summary>
        /// Invoked on both the success and the failure path of update_to_latest_version without a
        /// null check, so it has to be assigned before an update runs.
        /// </summary>
        public static delUpdateResult configured_UpdateResult;

        private static Thread _versionThread = null;
        /// <summary>
        /// Cleared only by stop(); the worker loop, its 45-minute wait and the 5-second delay in
        /// update_to_latest_version all poll it so they end promptly.
        /// </summary>
        private static bool _running = true;
        /// <summary>
        /// Set only after a package has passed every check; finalize_update does nothing until it
        /// is true.
        /// </summary>
        private static bool _new_ver_downloaded = false;

        /// <summary>
        /// While true, the worker's wait loop never counts out, so no new version check happens
        /// until the flag is cleared or stop() is called.
        /// </summary>
        public static bool SuppressedUpdateNotification = false;

        /// <summary>
        /// Extensions removed from the updates folder after unpacking, compared case-sensitively
        /// with FileInfo.Extension.
        /// </summary>
        private static readonly string[] FILE_EXT_IGNORE_UNPACK = { ".json" };
        /// <summary>
        /// Extensions that make_package leaves out, matched against each file's lower-cased
        /// extension; the package extension from settings is included, which keeps package files
        /// lying in the folder out of a new package.
        /// </summary>
        private static readonly string[] FILE_EXT_IGNORE = (new string[] { ".conf", ".log", ".bak", ".zip", ".xml", ".pdb", Properties.Settings.Default.NETDataUpdateURLPackageExt, ".lnk" });

        /// <summary>
        /// Index 0 of each array is tried first and index 1 is the fallback; both are read from
        /// application settings once per process.
        /// </summary>
        static updater()
        {
            PACKAGE_URL = new string[] { Properties.Settings.Default.NETDataUpdateURLPackage, Properties.Settings.Default.NETDataUpdateURLPackage2 };
            VERSION_URL = new string[] { Properties.Settings.Default.NETDataUpdateURLVersion, Properties.Settings.Default.NETDataUpdateURLVersion2 };
        }

        public static void start()
        {
            // Only one worker thread is ever created; a later call, even after stop(), returns
            // here because the field is never reset.
            if (_versionThread != null)
                return;
            _versionThread = new Thread(worker_thread);
            _versionThread.Start();
        }

        public static void stop()
        {
            if (_versionThread == null)
                return;
            // Clearing the flag first lets the worker leave its 50 ms sleep loop; Join then blocks
            // until the thread logs its exit.
            _running = false;
            _versionThread.Join();
        }

        //if returns not null, error happened
        public static string get_available_versions(out latest_version lv_data, bool can_use_logger)
        {
            // Tries each feed in order and stops at the first success, recording its index in
            // PACKAGE_INDEX. If all fail, lv_data is null and the message from the last attempt is
            // returned, so with both URLs down the caller sees the second URL's exception text.
            string error_msg = "";
            for (int ctr = 0; ctr < VERSION_URL.Length; ++ctr)
            {
                error_msg = get_available_versions_internal(out lv_data, can_use_logger, ctr);
                if (error_msg == null)
                {
                    PACKAGE_INDEX = ctr;
                    return null;
                }
            }
            
            lv_data = null;
            return error_msg;
        }

        /// <summary>
        /// Fetches one feed and deserializes it as latest_version JSON. Returns null on success, or
        /// the exception message on any failure (network, timeout or parsing) with lv_data left
        /// null.
        /// </summary>
        private static string get_available_versions_internal(out latest_version lv_data, bool can_use_logger, int ctr)
        {
            lv_data = null;
            try
            {
                if (can_use_logger)
                {
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", "HTTP API GET: " + VERSION_URL[ctr]);
                }

                // SecurityProtocol is a process-wide ServicePointManager setting, so this forces
                // TLS 1.2 for every later request as well.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest request = WebRequest.Create(VERSION_URL[ctr]) as HttpWebRequest;

                // Both the header and the cache policy ask for a fresh copy, so a cached feed
                // cannot hide a newer release.
                request.Headers.Set(HttpRequestHeader.CacheControl, "max-age=0, no-cache, no-store");
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                request.Accept = "text/html, application/xhtml+xml, */*";

                request.Timeout = 30 * 1000;
                using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    string resp = sr.ReadToEnd();
                    latest_version lv = new latest_version();
                    MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(resp));
                    // A body that is not valid JSON makes ReadObject throw; the catch below then
                    // reports it the same way as a network error.
                    lv = new System.Runtime.Serialization.Json.DataContractJsonSerializer(lv.GetType()).ReadObject(stream) as latest_version;
                    stream.Close();

                    lv_data = lv;
                    return null;
                }
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                {
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", ex.Message);
                }
                return ex.Message;
            }
        }

        private static int VersionIntFromString(string strver)
        {
            try
            {
                string[] ver = strver.Split('.');
                return int.Parse(ver[0]) * 1000000 + int.Parse(ver[1]) * 10000 + int.Parse(ver[2]) * 100 + int.Parse(ver[3]);
            }
            catch (Exception ex)
            {
                Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", "Failed to parse version to int: " + strver + ", reason: " + ex.Message);
                return -1;
            }
        }

        private static void worker_thread()
        {
            // Parsed once per thread; if it cannot be parsed the result is -1, which is below any
            // positive feed version and so always reports an update.
            int CURRENT_VERSION_INT = VersionIntFromString(Application.ProductVersion);

            // The prompt is offered at most once for the life of this thread, even if later checks
            // still see a newer version.
            bool shown_update_notification = false;
            // Index of the feed to query next; it returns to 0 after a success and advances,
            // wrapping, after any failure.
            int version_url_idx = 0;

            Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", "Thread started, current version (int): " + CURRENT_VERSION_INT.ToString());
            while (_running)
            {
                try
                {
                    latest_version lv;
                    string error_msg = get_available_versions_internal(out lv, true, version_url_idx);
                    if (error_msg == null)
                    {
                        //check rc or stable version
                        if (!config.ConfigGet_bUpdateRCVersion())
                        {
                            // With release candidates disabled the nested stable entry is used;
                            // with them enabled the top-level entry itself is the candidate.
                            lv = lv.stable;
                            LatestIsRC = false;
                        }
                        else
                        {
                            LatestIsRC = true;
                        }
                        // A feed without a stable entry counts as a failed check, so the catch
                        // moves on to the other URL.
                        if (lv == null)
                        {
                            throw new Exception("Stable version info missing");
                        }
                        LatestVersion = lv.version;
                        LatestVersionStr = lv.version_str;
                        // A missing package_sha256 also throws here and is handled the same way as
                        // a failed fetch.
                        LatestVersionSHA256 = lv.package_sha256.ToUpper();
                        LatestPackageFullURL = lv.package_url;
                        LatestSignatures = lv.sigs;
                        PACKAGE_INDEX = version_url_idx;
                        Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Latest version: " + LatestVersionStr);
                        if (CURRENT_VERSION_INT < LatestVersion)
                        {
                            if (!shown_update_notification)
                            {
                                shown_update_notification = true;
                                // The question runs on its own thread so that the modal
                                // MessageBox.Show does not stall this loop; a Yes answer performs
                                // the whole download on that thread.
                                new Thread(() =>
                                {
                                    if (MessageBox.Show(UI.lang.language.GetText("UPDT0002") + LatestVersionStr
                                        + UI.lang.language.GetText("UPDT0003"), UI.lang.language.GetText("UPDT0001"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        update_to_latest_version();
                                    }
                                }).Start();
                            }
                        }
                        else
                        {
                            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Already running latest version");
                        }
                    }
                    else
                    {
                        throw new Exception(error_msg);
                    }
                    // Reached only on success, so the next check starts again from the first feed.
                    version_url_idx = 0;
                }
                catch (Exception ex)
                {
                    Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", ex.Message);
                    ++version_url_idx;
                    // The modulo keeps the index inside the array, so with two URLs repeated
                    // failures alternate 0, 1, 0.
                    version_url_idx %= VERSION_URL.Length;
                }

                // Waits in 50 ms steps so that stop() is noticed quickly; 45 * 60 * 1000 / 50 =
                // 54000 steps make up the 45-minute interval.
                long ctr = 0;
                while (_running)
                {
                    ++ctr;
                    Thread.Sleep(50);

                    if (!SuppressedUpdateNotification)
                    {
                        // ctr keeps growing while notifications are suppressed, so once the flag
                        // clears after a long suppression the loop exits at the next step.
                        if (ctr > 45 * 60 * 1000 / 50) //45 minutes
                            break;
                    }
                }
            }
            Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", "Quit thread");
        }

        /// <summary>
        /// Unpacks a local gzip package file into folder with the same entry rules as
        /// download_and_unpack_to_folder, but without hash or signature checks. Returns null on
        /// success or the exception message on failure.
        /// </summary>
        public static string unpack_to_folder(string file, string folder)
        {
            // With logging off, failures show only through the returned message.
            bool verbose = false;

            List<string> full_paths_created = new List<string>();
            try
            {
                //create directory for unpacked files
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                //open zip
                byte[] compressed_array = File.ReadAllBytes(file);
                //decompress
                MemoryStream mem_compr = new MemoryStream();
                // The whole decompressed package is held in memory before any entry is written.
                using (MemoryStream stream = new MemoryStream(compressed_array))
                {
                    using (System.IO.Compression.GZipStream zs = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        zs.CopyTo(mem_compr);
                    }
                }
                if (verbose)
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Package uncompressed, bytes: " + mem_compr.Length.ToString());

                // Entry layout: a 4-byte type (1 means directory, any other value a file), a
                // 64-byte ASCII name padded with NUL bytes, and, for files, a 4-byte length
                // followed by that many data bytes; integers use BitConverter's byte order.
                byte[] entry_type = new byte[4];
                byte[] entry_name = new byte[64];
                byte[] entry_file_size = new byte[4];
                mem_compr.Position = 0;

                while (mem_compr.Length > mem_compr.Position)
                {
                    mem_compr.Read(entry_type, 0, entry_type.Length);
                    mem_compr.Read(entry_name, 0, entry_name.Length);
                    // Trailing NULs are padding; a name that fills all 64 bytes has none and is
                    // used whole.
                    string strName = Encoding.ASCII.GetString(entry_name).TrimEnd('\0');
                    // entry_path throws for a name that resolves outside folder, which aborts the
                    // whole unpack through the catch and leaves entries already written in place.
                    string entry_full = entry_path(folder, strName);
                    if (BitConverter.ToInt32(entry_type, 0) == 1)
                    {
                        //Directory
                        if (!Directory.Exists(entry_full))
                        {
                            Directory.CreateDirectory(entry_full);
                        }
                    }
                    else
                    {
                        //File
                        mem_compr.Read(entry_file_size, 0, entry_file_size.Length);
                        int int_file_size = BitConverter.ToInt32(entry_file_size, 0);

                        // The file data is read before the existence check below, so skipping an
                        // entry still leaves the stream at the start of the next one.
                        compressed_array = new byte[int_file_size];
                        mem_compr.Read(compressed_array, 0, int_file_size);
                        if (verbose)
                            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Unpacking: " + strName);
                        if (File.Exists(entry_full))
                        {
                            //check if file is removable
                            if (strName.EndsWith(".json"))
                            {
                                //json files do not get overwritten or deleted, continue to next
                                if (verbose)
                                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Ignore: " + strName);
                                continue;
                            }
                            else
                            {
                                File.Delete(entry_full);
                            }
                        }
                        File.WriteAllBytes(entry_full, compressed_array);
                        full_paths_created.Add(entry_full);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (verbose)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds folder\name and checks that its resolved full path stays under the resolved
        /// folder. Both sides get a trailing backslash, so a sibling such as "updates2" does not
        /// pass as inside "updates". A name like "..\x.exe" resolves to the parent folder and
        /// throws. The unresolved combined path is what gets returned.
        /// </summary>
        private static string entry_path(string folder, string name)
        {
            string base_full = Path.GetFullPath(folder).TrimEnd('\\') + "\\";
            string combined = folder + "\\" + name;
            string full = Path.GetFullPath(combined);
            if (!(full + "\\").StartsWith(base_full, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Package entry outside of target folder: " + name);
            return combined;
        }

        /// <summary>
        /// Downloads url into memory, requires its SHA-256 to equal sha256, checks signatures
        /// against that hash, then unpacks into folder. file_names lists each file written; JSON
        /// files that already existed are skipped and not listed. Returns null on success or the
        /// exception message, with file_names holding whatever was written before the failure.
        /// </summary>
        public static string download_and_unpack_to_folder(string url, string sha256, signature_data[] signatures, string folder, out List<string> file_names, bool can_use_logger)
        {
            file_names = new List<string>();
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebClient client = new WebClient();
                // The entire package is downloaded into a byte array before anything is checked or
                // written to disk.
                byte[] compressed_array = client.DownloadData(url);

                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Package downloaded, bytes: " + compressed_array.Length.ToString());
                
                //check hash
                SHA256Managed sha256_engine = new SHA256Managed();
                string hash_str = qmsecurity.ByteArrayToString(sha256_engine.ComputeHash(compressed_array)).ToUpper();
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Downloaded package SHA256: " + hash_str);

                // Ordinal, case-sensitive comparison, so the expected hash must be passed in upper
                // case; a null sha256 simply fails it.
                if (!hash_str.Equals(sha256))
                {
                    throw new Exception("SHA256 missmatch");
                }

                // Signatures are skipped only when can_use_logger is true and the config option is
                // set; in every other case CheckSignatures must accept the hash string.
                if (can_use_logger && config.ConfigGet_bUpdateNoSignatures())
                {
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Signature check disabled (warning: security risk!)");
                }
                else
                {
                    if (!qmsecurity.CheckSignatures(signatures, hash_str, can_use_logger))
                    {
                        throw new Exception("Invalid signature");
                    }
                }
                
                // Decompression starts only after the hash and signature checks, and it works on
                // the verified bytes.
                MemoryStream mem_compr = new MemoryStream();
                using (MemoryStream stream = new MemoryStream(compressed_array))
                {
                    using (GZipStream zs = new GZipStream(stream, CompressionMode.Decompress))
                    {
                        zs.CopyTo(mem_compr);
                    }
                }
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Package uncompressed, bytes: " + mem_compr.Length.ToString());

                byte[] entry_type = new byte[4];
                byte[] entry_name = new byte[64];
                byte[] entry_file_size = new byte[4];
                mem_compr.Position = 0;

                while (mem_compr.Length > mem_compr.Position)
                {
                    mem_compr.Read(entry_type, 0, entry_type.Length);
                    mem_compr.Read(entry_name, 0, entry_name.Length);
                    string strName = Encoding.ASCII.GetString(entry_name).TrimEnd('\0');
                    // The path is validated before any directory or file is created for this
                    // entry.
                    string entry_full = entry_path(folder, strName);
                    if (BitConverter.ToInt32(entry_type, 0) == 1)
                    {
                        //Directory
                        if (!Directory.Exists(entry_full))
                        {
                            Directory.CreateDirectory(entry_full);
                        }
                    }
                    else
                    {
                        //File
                        mem_compr.Read(entry_file_size, 0, entry_file_size.Length);
                        int int_file_size = BitConverter.ToInt32(entry_file_size, 0);

                        // compressed_array is reused to hold each entry's raw bytes; the verified
                        // download is no longer needed at this point.
                        compressed_array = new byte[int_file_size];
                        mem_compr.Read(compressed_array, 0, int_file_size);
                        if (can_use_logger)
                            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Unpacking: " + strName);
                        if (File.Exists(entry_full))
                        {
                            //check if file is removable
                            if (strName.EndsWith(".json"))
                            {
                                //json files do not get overwritten or deleted, continue to next
                                if (can_use_logger)
                                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Ignore: " + strName);
                                continue;
                            }
                            else
                            {
                                File.Delete(entry_full);
                            }
                        }
                        File.WriteAllBytes(entry_full, compressed_array);
                        // Only files actually written are listed; update_to_latest_version later
                        // checks that each of these still exists.
                        file_names.Add(entry_full);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Runs the full update from the cached Latest* fields: download and verify into the
        /// updates folder, test-launch two executables, wait about five seconds, confirm the files
        /// survived, remove JSON files, update registry values, then report through
        /// configured_UpdateResult.
        /// </summary>
        public static void update_to_latest_version()
        {
            // The shared fields are copied once so that a refresh by the worker thread during the
            // download cannot mix values from two releases.
            string release = LatestVersionStr;
            string sha256 = LatestVersionSHA256;
            signature_data[] sigs = LatestSignatures;
            bool is_rc = LatestIsRC;
            string package_url = LatestPackageFullURL;
            // Before the first successful check these fields are null, so the update is refused.
            if (release == null || sha256 == null)
            {
                Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Cannot update, version or SHA256 unknown");
                return;
            }
            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Updating to: " + release + " package SHA256: " + sha256);
            
            string full_url;
            if (package_url == null)
            {
                full_url = updater.PACKAGE_URL[updater.PACKAGE_INDEX]
                    + release + "/"
                    + Properties.Settings.Default.NETDataUpdateURLPartPackage + release
                        + Properties.Settings.Default.NETDataUpdateURLPackageExt
                    ;
            }
            else
            {
                full_url = package_url;
            }

            try
            {
                List<string> unpacked_file_names;
                // The relative "updates" folder resolves against the current directory, the same
                // place that updates_dir and finalize_update use.
                string error_msg_pckg = download_and_unpack_to_folder(
                    full_url,
                    sha256,
                    sigs,
                    "updates",
                    out unpacked_file_names,
                    true
                    );
                if (error_msg_pckg != null)
                    throw new Exception(error_msg_pckg);

                //try run executable
                bool full_security = config.ConfigGet_FullSecurity();
                string updates_dir = System.IO.Directory.GetCurrentDirectory() + "\\updates";
                // Each executable must run from the updates folder and exit with 1001 within 15
                // seconds; excavator.exe is tested before PriveNia.exe, and the first failure
                // stops the update.
                error_msg_pckg = check_new_executable(updates_dir, "excavator.exe", "-h", full_security, true);
                if (error_msg_pckg != null)
                    throw new Exception("Unable to start excavator.exe; error: " + error_msg_pckg);
                error_msg_pckg = check_new_executable(updates_dir, "PriveNia.exe", "--test", full_security, true);
                if (error_msg_pckg != null)
                    throw new Exception("Unable to start PriveNia.exe; error: " + error_msg_pckg);

                // this forced delay is here just for extra safety sleep for 5seconds
                int ctr = 0;
                // 1000 / 50 * 5 = 100, and ++ctr < 100 allows 99 sleeps of 50 ms, just under 5
                // seconds. A stop() during the wait abandons the update without calling
                // configured_UpdateResult.
                while (_running && (++ctr < 1000 / 50 * 5))
                {
                    Thread.Sleep(50);
                }
                if (!_running)
                    return;

                //check if decompressed files still exist, AV can remove in the meantime
                foreach (string str in unpacked_file_names)
                {
                    if (!File.Exists(str))
                    {
                        throw new Exception("File " + str + " deleted by 3rd party program - AV?");
                    }

                    //delete JSON - cannot be removed on swap with locked file
                    var fi = new FileInfo(str);
                    // Removing these from updates means the later copy in finalize_update leaves
                    // the installed JSON files untouched.
                    foreach (var ext in FILE_EXT_IGNORE_UNPACK)
                    {
                        if (fi.Extension == ext)
                        {
                            Logger.LogEvent(Logger.SeverityLevel.DEBUG, "updater", "Deleting from package: " + fi.FullName);
                            fi.Delete();
                            break;
                        }
                    }
                } //end foreach

                //Update StableVersion, ApplicationVersion and DisplayVersion
                var installed_path = installer.get_registry_workingdir();
                // Registry values change only when the installed working directory equals the
                // current directory, ignoring case; StableVersion becomes 1 for a stable release
                // and 0 for a release candidate.
                if (null != installed_path && installed_path.ToLower() == Directory.GetCurrentDirectory().ToLower())
                {
                    int isStableVersion = is_rc ? 0 : 1;
                    installer.set_registry_key("StableVersion", isStableVersion);
                    installer.set_registry_key("ApplicationVersion", "v" + release);
                    installer.set_registry_key("DisplayVersion", "v" + release);
                }
                
                MessageBox.Show(UI.lang.language.GetText("UPDT0005") + release
                    + UI.lang.language.GetText("UPDT0006"), UI.lang.language.GetText("UPDT0004"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                // From here on, finalize_update will perform the file swap.
                _new_ver_downloaded = true;

                configured_UpdateResult(null);
            }
            catch (Exception ex)
            {
                Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", ex.Message);

                configured_UpdateResult(ex.Message);
            }
        }

        //returns NULL on success
        public static string check_new_executable(string exedir, string exename, string cmdline, bool full_security, bool can_use_logger)
        {
            // When full_security is set, authcodetools.IsTrusted must accept the file first. Then
            // exename is started hidden with cmdline in exedir and must exit with code 1001 within
            // 15 seconds; a timeout kills the process and fails. The finally block releases the
            // Process handle on every path.
            Process new_proc = null;
            try
            {
                if (can_use_logger)
                {
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Testing security & ability to launch: " + exename);
                }

                string procpath = exedir + "\\" + exename;

                if (full_security && !authcodetools.IsTrusted(procpath))
                    throw new Exception("Executable not trusted (no signature): " + exename);

                new_proc = Process.Start(new ProcessStartInfo()
                {
                    Arguments = cmdline,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = procpath,
                    WorkingDirectory = exedir,
                });

                if (new_proc == null)
                    throw new Exception("Failed to create process: " + exename);

                // WaitForExit returns false on timeout; errors from the Kill attempt are ignored
                // because the test fails either way.
                if (!new_proc.WaitForExit(15 * 1000))
                {
                    try
                    {
                        new_proc.Kill();
                    }
                    catch
                    {
                        //ignore
                    }
                    throw new Exception("Failed to end process: " + exename);
                }

                // Any other exit code, 0 included, counts as a failure.
                if (new_proc.ExitCode != 1001)
                    throw new Exception("Process " + exename + " ended with incorrect code, expected=1001, got=" + new_proc.ExitCode.ToString());

                if (can_use_logger)
                {
                    Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Execution test passed: " + exename);
                }
                return null;
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", ex.Message);
                return ex.Message;
            }
            finally
            {
                if (new_proc != null)
                {
                    try
                    {
                        new_proc.Close();
                    }
                    catch
                    {
                        //ignored
                    }
                }
            }
        }

        public static void finalize_update()
        {
            if (!_new_ver_downloaded)
                return;

            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "Will swap/overwrite files now");
            // A hidden cmd.exe in the current directory pings localhost three times, copies
            // updates over the install with xcopy, starts PriveNia.exe with --updatedfrom and the
            // running version, then empties and removes updates. The single & lets xcopy run
            // whatever ping returns, while each && step runs only if the one before succeeded, so
            // a failed copy leaves the updates folder in place.
            Process.Start(new ProcessStartInfo()
            {
                Arguments = "/C ping localhost -n 3 & xcopy updates\\*.* *.* /E /C /Y && start PriveNia.exe --updatedfrom " + Application.ProductVersion + " && del /S /Q updates\\*.* && rd /S /Q updates",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe",
                WorkingDirectory = Directory.GetCurrentDirectory()
            });
        }

        // updates are done here
        public static void update_script(string fromver)
        {
            Logger.LogEvent(Logger.SeverityLevel.INFO, "updater", "First time running after version: " + fromver);

            var current_version_int = VersionIntFromString(fromver);
            if (current_version_int < 0)
                return;

            // reset service location if updating from version <= 0.3.3.0
            if (current_version_int <= 30300
                    && config.ConfigGet_ServiceLocation() >= 0
                    && MessageBox.Show(
                    UI.lang.language.GetText("UPDT0008") + Application.ProductVersion
                    + UI.lang.language.GetText("UPDT0009"),
                    UI.lang.language.GetText("UPDT0007"), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                        == DialogResult.Yes)
            {
                // Reached only when the previous version is at most 30300, a service location of 0
                // or more is set and the user answers Yes; because of the && order, the question
                // is asked only after both earlier tests pass.
                config.ConfigSet_ServiceLocation(-1);
            }

            // reset all launch commands if updating from version <= 0.4.4.0
            if (current_version_int <= 40400
                    && MessageBox.Show(
                           (UI.lang.language.GetText("UPDT0008") + Application.ProductVersion +
                            UI.lang.language.GetText("UPDT0010")),
                           (UI.lang.language.GetText("UPDT0007")), MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                        == DialogResult.Yes)
            {
                // Reached only for previous versions up to 40400 after a Yes answer.
                config.ConfigGet_ResetLaunchCommandLine();
            }

            // fix autostart after upgrade
            if (current_version_int <= 40600
                    && autostarttask.IsInstalled())
            {
                // Applies only when the task was already installed; Install runs only if Uninstall
                // returned null, and either error is logged without stopping the rest.
                string err_msg = autostarttask.Uninstall();
                if (err_msg == null)
                {
                    err_msg = autostarttask.Install();
                }
                if (err_msg != null)
                {
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "updater", "Autostart re-add err: " + err_msg);
                }
            }
        }

        /// <summary>
        /// Builds a release package from the top level of the current directory and of the octune,
        /// octune\assets and licenses subfolders, writes it as prefix + product version + "_RC" +
        /// extension, and prints its SHA-256 as upper-case hex, the form the updater compares. Any
        /// error is printed to the console window and ends packing.
        /// </summary>
        public static void make_package()
        {
            try
            {
                Logger.AllocConsole();

                Console.WriteLine("PACKING ROUTINE\n");

                // Names are kept relative to the current directory because each one serves both as
                // the read path here and as the entry name the unpacker recreates.
                List<string> file_names_forpack = new List<string>();
                string dirpath = Directory.GetCurrentDirectory();
                Console.WriteLine("Directory: " + dirpath);
                DirectoryInfo d = new DirectoryInfo(dirpath);
                foreach (var file in d.GetFiles())
                {
                    string file_ext_lower = file.Extension.ToLower();
                    // Files are matched by lower-cased extension, so ".LOG" and ".log" are both
                    // excluded.
                    if (FILE_EXT_IGNORE.Contains(file_ext_lower))
                    {
                        Console.WriteLine("- Ignore file: " + file.Name);
                    }
                    else
                    {
                        Console.WriteLine("+ Add file: " + file.Name);
                        file_names_forpack.Add(file.Name);
                    }
                }

                // A missing subfolder makes GetFiles throw, which ends packing with the error
                // message.
                dirpath = Directory.GetCurrentDirectory() + "\\octune";
                Console.WriteLine("Directory: " + dirpath);
                d = new DirectoryInfo(dirpath);
                foreach (var file in d.GetFiles())
                {
                    string file_ext_lower = file.Extension.ToLower();
                    if (FILE_EXT_IGNORE.Contains(file_ext_lower))
                    {
                        Console.WriteLine("- Ignore file: octune\\" + file.Name);
                    }
                    else
                    {
                        Console.WriteLine("+ Add file: octune\\" + file.Name);
                        file_names_forpack.Add("octune\\" + file.Name);
                    }
                }

                dirpath = Directory.GetCurrentDirectory() + "\\octune\\assets";
                Console.WriteLine("Directory: " + dirpath);
                d = new DirectoryInfo(dirpath);
                foreach (var file in d.GetFiles())
                {
                    string file_ext_lower = file.Extension.ToLower();
                    if (FILE_EXT_IGNORE.Contains(file_ext_lower))
                    {
                        Console.WriteLine("- Ignore file: octune\\assets\\" + file.Name);
                    }
                    else
                    {
                        Console.WriteLine("+ Add file: octune\\assets\\" + file.Name);
                        file_names_forpack.Add("octune\\assets\\" + file.Name);
                    }
                }

                dirpath = Directory.GetCurrentDirectory() + "\\licenses";
                Console.WriteLine("Directory: " + dirpath);
                d = new DirectoryInfo(dirpath);
                foreach (var file in d.GetFiles())
                {
                    string file_ext_lower = file.Extension.ToLower();
                    if (FILE_EXT_IGNORE.Contains(file_ext_lower))
                    {
                        Console.WriteLine("- Ignore file: licenses\\" + file.Name);
                    }
                    else
                    {
                        Console.WriteLine("+ Add file: licenses\\" + file.Name);
                        file_names_forpack.Add("licenses\\" + file.Name);
                    }
                }

                if (file_names_forpack.Count == 0)
                    throw new Exception("Empty file list");

                int uncompressed_size = 0;
                List<byte[]> byte_entry_names = new List<byte[]>();
                List<byte[]> byte_entry_file_sizes = new List<byte[]>();
                List<byte[]> byte_entry_files = new List<byte[]>();
                foreach (string filename in file_names_forpack)
                {
                    //read file
                    byte[] file_array = File.ReadAllBytes(filename);
                    byte_entry_files.Add(file_array);
                    Console.WriteLine("File " + filename + " size: " + file_array.Length + " bytes");
                    //create header
                    byte[] byte_entry_file_size = BitConverter.GetBytes(file_array.Length);
                    byte_entry_file_sizes.Add(byte_entry_file_size);
                    byte[] byte_entry_name = new byte[64];
                    byte[] byte_name = Encoding.ASCII.GetBytes(filename);
                    // A name longer than 64 ASCII bytes cannot fit the fixed name field; exactly
                    // 64 bytes fit with no NUL terminator, which the reader accepts.
                    if (byte_name.Length > 64)
                    {
                        throw new Exception("Filename >64 bytes");
                    }
                    Buffer.BlockCopy(byte_name, 0, byte_entry_name, 0, byte_name.Length);
                    byte_entry_names.Add(byte_entry_name);
                    //make stream
                    uncompressed_size += 72 + file_array.Length;
                }
                //add directories
                uncompressed_size += 204;

                // The 204 added above is three directory entries of 4 + 64 = 68 bytes each. The
                // buffer must match the writes below exactly, because the reader treats every
                // remaining byte as the start of another entry.
                Console.WriteLine("Uncompressed size: " + uncompressed_size + " bytes (" + (uncompressed_size / 1024) + " kB)");

                byte[] BYTE_ENTRY_TYPE_FILE = new byte[4]; //by default = 0, which means regular file
                byte[] upkg_array = new byte[uncompressed_size];
                //write uncompressed stream
                int upkg_array_write_idx = 0;
                //WRITE DIR octune
                Console.WriteLine("Adding directory: octune");
                // Directory entries come first so that the unpacker creates octune, then
                // octune\assets, then licenses before any file inside them; a directory entry has
                // no size field.
                byte[] BYTE_ENTRY_TYPE_DIR = BitConverter.GetBytes(1);
                Buffer.BlockCopy(BYTE_ENTRY_TYPE_DIR, 0, upkg_array, upkg_array_write_idx, 4); upkg_array_write_idx += 4; // entry type
                byte[] dirname = Encoding.ASCII.GetBytes("octune");
                // Only the name bytes are copied; the rest of the 64-byte field stays zero from
                // the new array, which gives the NUL padding.
                Buffer.BlockCopy(dirname, 0, upkg_array, upkg_array_write_idx, dirname.Length); upkg_array_write_idx += 64; // entry name
                //WRITE DIR octune\\assets
                Console.WriteLine("Adding directory: octune\\assets");
                Buffer.BlockCopy(BYTE_ENTRY_TYPE_DIR, 0, upkg_array, upkg_array_write_idx, 4); upkg_array_write_idx += 4; // entry type
                dirname = Encoding.ASCII.GetBytes("octune\\assets");
                Buffer.BlockCopy(dirname, 0, upkg_array, upkg_array_write_idx, dirname.Length); upkg_array_write_idx += 64; // entry name
                //WRITE DIR licenses
                Console.WriteLine("Adding directory: licenses");
                Buffer.BlockCopy(BYTE_ENTRY_TYPE_DIR, 0, upkg_array, upkg_array_write_idx, 4); upkg_array_write_idx += 4; // entry type
                dirname = Encoding.ASCII.GetBytes("licenses");
                Buffer.BlockCopy(dirname, 0, upkg_array, upkg_array_write_idx, dirname.Length); upkg_array_write_idx += 64; // entry name
                //WRITE FILES
                for (int file_entry_idx = 0; file_entry_idx < file_names_forpack.Count; ++file_entry_idx)
                {
                    Console.WriteLine("Adding file: " + file_entry_idx
                        + " (" + file_names_forpack.ElementAt(file_entry_idx) + ")");
                    Buffer.BlockCopy(BYTE_ENTRY_TYPE_FILE, 0, upkg_array, upkg_array_write_idx, 4);
                    upkg_array_write_idx += 4; // entry type
                    Buffer.BlockCopy(byte_entry_names.ElementAt(file_entry_idx), 0, upkg_array, upkg_array_write_idx, 64);
                    upkg_array_write_idx += 64; // entry name
                    Buffer.BlockCopy(byte_entry_file_sizes.ElementAt(file_entry_idx), 0, upkg_array, upkg_array_write_idx, 4);
                    upkg_array_write_idx += 4; // entry size
                    byte[] file_data = byte_entry_files.ElementAt(file_entry_idx);
                    Buffer.BlockCopy(file_data, 0, upkg_array, upkg_array_write_idx, file_data.Length);
                    upkg_array_write_idx += file_data.Length; // entry data
                }

                Console.Write("Compressing.. ");
                //compress
                byte[] compressed_array;
                // The GZipStream is disposed before ToArray, which flushes the compressed tail
                // into mem_compr.
                using (MemoryStream mem_compr = new MemoryStream())
                {
                    using (GZipStream zs = new GZipStream(mem_compr, CompressionMode.Compress))
                    {
                        using (MemoryStream stream = new MemoryStream(upkg_array))
                        {
                            stream.CopyTo(zs);
                        }
                    }
                    compressed_array = mem_compr.ToArray();
                }
                Console.WriteLine("Done! Compressed size: " + compressed_array.Length);

                SHA256Managed sha256 = new SHA256Managed();
                string hash_str = qmsecurity.ByteArrayToString(sha256.ComputeHash(compressed_array)).ToUpper();
                
                // The "_RC" suffix is added for every version.
                string filename_out = Properties.Settings.Default.NETDataUpdateURLPartPackage + Application.ProductVersion
                    + "_RC"
                    + Properties.Settings.Default.NETDataUpdateURLPackageExt;
                File.WriteAllBytes(filename_out, compressed_array);
                Console.WriteLine("Package made: " + filename_out);

                Console.WriteLine("SHA256: " + hash_str);

                // do not close automatically
                Console.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
            }
        }
    }
}
