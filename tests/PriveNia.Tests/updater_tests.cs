using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace watchdog2.Tests
{
    public class updater_tests
    {
        private const string STABLE_RECORD = "{\"version\":50100,\"version_str\":\"0.5.1.0\",\"package_sha256\":\"SHA\",\"sigs\":SIGS}";

        private static string version_record(string sha256, signature_data[] sigs)
        {
            string sigs_json = "[{\"signature\":\"" + sigs[0].signature + "\"}]";
            // the top level is the release candidate, with the stable record nested
            return "{\"version\":60000,\"version_str\":\"0.6.0.0\",\"package_sha256\":\"00\",\"sigs\":[],\"stable\":"
                + STABLE_RECORD.Replace("SHA", sha256).Replace("SIGS", sigs_json) + "}";
        }

        public updater_tests()
        {
            test_env.enter_temp_dir();
        }

        [Fact]
        public void version_check_tries_the_mirrors_in_order()
        {
            Assert.NotNull(updater.get_available_versions(out latest_version lv, true));
            Assert.Null(lv);

            test_env.serve("/version2.json", version_record("AB", test_env.sign("AB")));
            Assert.Null(updater.get_available_versions(out lv, true));
            Assert.Equal(1, updater.PACKAGE_INDEX);
            Assert.Equal("0.6.0.0", lv.version_str);
            Assert.Equal(50100, lv.stable.version);
            Assert.Equal("AB", lv.stable.package_sha256);
            Assert.Null(lv.stable.package_url);
        }

        [Fact]
        public async Task background_check_offers_the_stable_version_and_installs_it()
        {
            string package = test_env.make_package(new Dictionary<string, string>() { { "PriveNia.exe", "new build" } }, out string sha256);
            test_env.served["/packages/0.5.1.0/privenia_0.5.1.0.pkg"] = File.ReadAllBytes(package);
            test_env.serve("/version.json", version_record(sha256, test_env.sign(sha256)));

            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            updater.configured_UpdateResult = errmsg => result.TrySetResult(errmsg);
            updater.start();
            List<string> asked = test_env.answer_boxes(() => result.Task.IsCompleted, DialogResult.Yes);
            updater.stop();

            Assert.Equal(new[] { UI.lang.language.GetText("UPDT0001") }, asked);
            Assert.Equal("0.5.1.0", updater.LatestVersionStr);
            Assert.Equal("new build", File.ReadAllText("updates/PriveNia.exe"));
            // the package has no excavator.exe, so its test run fails and nothing is swapped in
            Assert.StartsWith("Unable to start excavator.exe; error: ", await result.Task);
        }

        [Fact]
        public void download_refuses_a_wrong_hash_or_signature_unless_signatures_are_off()
        {
            string package = test_env.make_package(new Dictionary<string, string>() { { "notes.txt", "new" } }, out string sha256);
            test_env.served["/p.pkg"] = File.ReadAllBytes(package);
            string url = test_env.server_url + "p.pkg";

            Assert.Equal("SHA256 missmatch", updater.download_and_unpack_to_folder(url, "00" + sha256.Substring(2), test_env.sign(sha256), "updates", out List<string> names, true));
            Assert.Equal("Invalid signature", updater.download_and_unpack_to_folder(url, sha256, null, "updates", out names, true));
            Assert.Equal("Invalid signature", updater.download_and_unpack_to_folder(url, sha256, test_env.sign("00"), "updates", out names, true));
            Assert.False(File.Exists("updates/notes.txt"));

            Assert.Null(updater.download_and_unpack_to_folder(url, sha256, test_env.sign(sha256), "updates", out names, true));
            Assert.Equal("new", File.ReadAllText("updates/notes.txt"));

            File.Delete("updates/notes.txt");
            File.WriteAllText("nhqm.conf", "{\"bUpdateNoSignatures\":true}");
            Assert.Null(updater.download_and_unpack_to_folder(url, sha256, null, "updates", out names, true));
            Assert.Single(names);
            Assert.Equal("new", File.ReadAllText("updates/notes.txt"));
        }

        [Fact]
        public void new_build_is_test_run_and_full_security_wants_a_signed_one()
        {
            string dir = Path.GetDirectoryName(typeof(updater).Assembly.Location);
            Assert.Equal("Executable not trusted (no signature): PriveNia.exe", updater.check_new_executable(dir, "PriveNia.exe", "--test", true, true));
            // Windows gives the process's exit code whole; Linux keeps 8 bits of 1001
            string expected = Environment.OSVersion.Platform == PlatformID.Win32NT ? null
                : "Process PriveNia.exe ended with incorrect code, expected=1001, got=233";
            Assert.Equal(expected, updater.check_new_executable(dir, "PriveNia.exe", "--test", false, true));
        }

        [Fact]
        public void make_package_and_unpack_round_trip_and_skip_ignored_files()
        {
            string package = test_env.make_package(new Dictionary<string, string>() { { "notes.txt", "hello" }, { "run.log", "skip" } }, out string sha256);
            using (var sha = System.Security.Cryptography.SHA256.Create())
                Assert.Equal(sha256, BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(package))).Replace("-", ""));

            Assert.Null(updater.unpack_to_folder(package, "out"));
            Assert.Equal("hello", File.ReadAllText("out/notes.txt"));
            Assert.False(File.Exists("out/run.log"));
        }

        [Fact]
        public void unpack_refuses_an_entry_outside_the_target_folder()
        {
            byte[] entry = new byte[4 + 64 + 4 + 1];
            Encoding.ASCII.GetBytes("../../evil.txt").CopyTo(entry, 4);
            BitConverter.GetBytes(1).CopyTo(entry, 68);
            using (FileStream fs = File.Create("evil.pkg"))
            using (GZipStream zs = new GZipStream(fs, CompressionMode.Compress))
                zs.Write(entry, 0, entry.Length);

            Assert.Equal("Package entry outside of target folder: ../../evil.txt", updater.unpack_to_folder("evil.pkg", "out/inner"));
            Assert.False(File.Exists("evil.txt"));
        }
    }
}
