using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace watchdog2.Tests
{
    public class update_script_tests
    {
        private readonly string task_file;

        public update_script_tests()
        {
            string dir = test_env.enter_temp_dir();
            // stubs/schtasks stands in for the Task Scheduler, keeping its tasks in SCHTASKS_DIR
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "stubs", "schtasks")))
                stubs = Path.GetDirectoryName(stubs);
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(Path.Combine(stubs, "stubs")))
                Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("SCHTASKS_DIR", Path.Combine(dir, "tasks"));
            task_file = Path.Combine(dir, "tasks", "PriveNia autostart");

            Assert.Null(autostarttask.Install());
            File.WriteAllText(task_file, "/TR old.exe");
            File.WriteAllText("nhqm.conf", "{\"ServiceLocation\":2,\"LaunchCommandLine\":\"-custom\"}");
        }

        private static List<string> run_update_script(string fromver)
        {
            Thread script = new Thread(() => updater.update_script(fromver));
            script.Start();
            return test_env.answer_boxes(() => !script.IsAlive, DialogResult.Yes);
        }

        [Fact]
        public void update_from_0_3_3_0_offers_both_resets_and_re_adds_autostart()
        {
            string feature = UI.lang.language.GetText("UPDT0007");
            Assert.Equal(new[] { feature, feature }, run_update_script("0.3.3.0"));

            Assert.Equal(-1, config.ConfigGet_ServiceLocation());
            Assert.DoesNotContain("-custom", File.ReadAllText("nhqm.conf"));
            Assert.True(autostarttask.IsInstalled());
            Assert.DoesNotContain("old.exe", File.ReadAllText(task_file));
        }

        [Fact]
        public void later_or_unreadable_versions_skip_what_they_do_not_need()
        {
            Assert.Single(run_update_script("0.4.4.0"));
            Assert.Equal(2, config.ConfigGet_ServiceLocation());
            Assert.DoesNotContain("-custom", File.ReadAllText("nhqm.conf"));

            File.WriteAllText("nhqm.conf", "{\"ServiceLocation\":2,\"LaunchCommandLine\":\"-custom\"}");
            File.WriteAllText(task_file, "/TR old.exe");
            foreach (string fromver in new[] { "0.4.7.0", "not a version" })
                Assert.Empty(run_update_script(fromver));
            Assert.Contains("-custom", File.ReadAllText("nhqm.conf"));
            Assert.Contains("old.exe", File.ReadAllText(task_file));

            Assert.Empty(run_update_script("0.4.6.0"));
            Assert.DoesNotContain("old.exe", File.ReadAllText(task_file));

            Assert.Null(autostarttask.Uninstall());
            Assert.False(autostarttask.IsInstalled());
            Assert.Contains("cannot find", autostarttask.Uninstall());
        }
    }
}
