using System.Collections.Generic;

namespace watchdog2
{
    /// <summary>
    /// Base of profile_device_data3/4/5: the clocks, fan settings, memory timings and LHR values
    /// of one device in an OPTIMIZE profile.
    /// </summary>
    public class profile_device_data
    {
        public int mem_clk;
        public int max_c_clk;
        public int fan;
        public int fspeed;
        public int fan_gpu;
        public int fan_vram;
        public int fan_max;
        public Dictionary<string, int> mts;
        public List<double> lhrs;

        public profile_device_data(int mem_clk, int max_c_clk, int fan, int fspeed, int fan_gpu, int fan_vram, int fan_max, Dictionary<string, int> mts, List<double> lhrs)
        {
            this.mem_clk = mem_clk;
            this.max_c_clk = max_c_clk;
            this.fan = fan;
            this.fspeed = fspeed;
            this.fan_gpu = fan_gpu;
            this.fan_vram = fan_vram;
            this.fan_max = fan_max;
            this.mts = mts;
            this.lhrs = lhrs;
        }
    }
}
