using System.IO;
using Xunit;

namespace watchdog2.Tests
{
    public class program_tests
    {
        public program_tests()
        {
            test_env.enter_temp_dir();
        }

        [Fact]
        public void test_run_exits_with_1001()
        {
            Assert.Equal(1001, Program.Main(new[] { "--test" }));
        }

        [Fact]
        public void config_without_a_file_or_its_keys_gives_the_defaults()
        {
            Assert.False(config.ConfigGet_bUpdateRCVersion());
            Assert.False(config.ConfigGet_bUpdateNoSignatures());
            Assert.False(config.ConfigGet_FullSecurity());
            Assert.Equal(-1, config.ConfigGet_ServiceLocation());
            Assert.Null(config.ConfigGet_Language());
            Assert.False(File.Exists("nhqm.conf"));

            File.WriteAllText("nhqm.conf", "{\"FullSecurity\":true}");
            Assert.True(config.ConfigGet_FullSecurity());
            Assert.Equal(-1, config.ConfigGet_ServiceLocation());
        }

        [Fact]
        public void config_set_values_are_written_to_nhqm_conf_and_read_back()
        {
            File.WriteAllText("nhqm.conf", "{\"bUpdateRCVersion\":true,\"LaunchCommandLine\":\"-custom\"}");
            config.ConfigSet_ServiceLocation(2);
            config.ConfigSet_Language("de");
            config.ConfigGet_ResetLaunchCommandLine();

            Assert.Equal(2, config.ConfigGet_ServiceLocation());
            Assert.Equal("de", config.ConfigGet_Language());
            Assert.True(config.ConfigGet_bUpdateRCVersion());
            string written = File.ReadAllText("nhqm.conf");
            Assert.Contains("\"ServiceLocation\":2", written);
            Assert.Contains("\"Language\":\"de\"", written);
            Assert.DoesNotContain("-custom", written);
        }
    }
}
