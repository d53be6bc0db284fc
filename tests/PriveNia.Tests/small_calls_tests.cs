using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace watchdog2.Tests
{
    public class small_calls_tests
    {
        public small_calls_tests()
        {
            test_env.enter_temp_dir();
        }

        [Fact]
        public void xmrig_hashrate_is_the_first_total_or_0()
        {
            string summary = "{\"id\":\"x\",\"hashrate\":{\"total\":[123.5,null,null],\"highest\":130}}";
            HttpListener miner = test_env.start_server("http://localhost:18001/", path => path == "/2/summary" ? Encoding.UTF8.GetBytes(summary) : null);
            try
            {
                Assert.Null(xmrig.get_current_hashrate(out double hashrate));
                Assert.Equal(123.5, hashrate);

                summary = "{\"id\":\"x\",\"hashrate\":{\"total\":[null,null,null],\"highest\":null}}";
                Assert.Null(xmrig.get_current_hashrate(out hashrate));
                Assert.Equal(0, hashrate);
            }
            finally
            {
                miner.Close();
            }
            Assert.NotNull(xmrig.get_current_hashrate(out double none));
            Assert.Equal(0, none);
        }

        [Fact]
        public void auto_close_box_closes_at_its_own_timeout_only()
        {
            DialogResult timed_out = DialogResult.None, first = DialogResult.None, second = DialogResult.None;
            Thread boxes = new Thread(() =>
            {
                timed_out = AutoCloseMessageBox.Show("timed out", 300);
                first = AutoCloseMessageBox.Show("first", "first", 1500);
                Thread.Sleep(500);
                second = AutoCloseMessageBox.Show("second", "second", 60000);
            });
            boxes.Start();
            // Mono keeps a box open when its owner is disposed, so the timed-out box is answered late.
            Thread.Sleep(1000);
            test_env.answer_boxes(() => first != DialogResult.None, DialogResult.OK);
            Thread.Sleep(2500);
            test_env.answer_boxes(() => !boxes.IsAlive, DialogResult.OK);
            Assert.Equal(DialogResult.None, timed_out);
            Assert.Equal(DialogResult.OK, first);
            Assert.Equal(DialogResult.OK, second);
        }

        [Fact]
        public void nhqm_set_needs_a_version_and_a_profile()
        {
            nhqm_set set = new nhqm_set("V=3;OP=1");
            Assert.True(set.valid);
            Assert.Equal(3, set.version);
            Assert.Equal(1, set.optimization_profile);

            foreach (string bad in new[] { "OP=1", "V=0;OP=1", "V=3", "V=3;OP=x", "V=y;OP=1" })
                Assert.False(new nhqm_set(bad).valid, bad);
        }

        [Fact]
        public void memory_timings_give_the_set_ones_in_field_order()
        {
            device_ocdata_memory_timings timings = new device_ocdata_memory_timings();
            Assert.False(timings.IsAnySet());
            Assert.Equal("", timings.GetSetString());

            timings.WR = 20;
            timings.CL = "18";
            timings.RC = "fast";
            Assert.True(timings.IsAnySet());
            Assert.Equal(",\"CL=18\",\"WR=20\"", timings.GetSetString());
        }

        [Fact]
        public void oc_limits_table_columns_are_tdp_core_vram()
        {
            device_oc_limits limits = new device_oc_limits() { tdp_min = 50, tdp_max = 120, core_delta_min = -200, core_delta_max = 250, vram_delta_min = -500, vram_delta_max = 1500 };
            Assert.Equal("\r\nLimits\t\tTDP\t\tCoreDelta\t\tVRamDelta\r\nMin:\t\t50\t\t-200\t\t-500\r\nMax:\t\t120\t\t250\t\t1500", limits.CustomToString());
        }
    }
}
