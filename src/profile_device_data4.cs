/*
 * Profile variant that stores a maximum core voltage and abs_mem_clk itself and forwards the other
 * settings to the base unchanged.
 */
using System.Collections.Generic;

namespace watchdog2
{
    public class profile_device_data4 : profile_device_data
    {
        public int max_core_voltage;
        public int memory_clock;
        public profile_device_data4(int mem_clk, int max_c_clk, int max_c_v, int fan, int fspeed, int fan_gpu, int fan_vram, int fan_max, int abs_mem_clk, Dictionary<string, int> mts, List<double> lhrs) : base(mem_clk, max_c_clk, fan, fspeed, fan_gpu, fan_vram, fan_max, mts, lhrs)
        {
            max_core_voltage = max_c_v;
            // Kept apart from mem_clk, which goes to the base.
            memory_clock = abs_mem_clk;
        }
    }

}
