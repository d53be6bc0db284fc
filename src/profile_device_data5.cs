/*
 * Profile variant that keeps a power limit, maximum core voltage and abs_mem_clk as its own fields
 * and forwards the other settings to the base.
 */
using System.Collections.Generic;

namespace watchdog2
{
    public class profile_device_data5 : profile_device_data
    {
        public int max_core_voltage;
        public int power_limit;
        public int memory_clock;
        public profile_device_data5(int mem_clk, int max_c_clk, int max_c_v, int fan, int fspeed, int fan_gpu, int fan_vram, int fan_max, int pl, int abs_mem_clk, Dictionary<string, int> mts, List<double> lhrs) : base(mem_clk, max_c_clk, fan, fspeed, fan_gpu, fan_vram, fan_max, mts, lhrs)
        {
            // pl is only stored here and is not passed to the base.
            power_limit = pl;
            max_core_voltage = max_c_v;
            memory_clock = abs_mem_clk;
        }
    }

}
