/*
 * Profile variant built from a core clock, power limit, mts and lhrs, with zero passed for every
 * other numeric base argument.
 */
using System.Collections.Generic;

namespace watchdog2
{
    public class profile_device_data3 : profile_device_data
    {
        public int power_limit;

        public profile_device_data3(
            int core_clk,
            int pl,
            Dictionary<string, int> mts,
            List<double> lhrs)
            : base(0, core_clk, 0, 0, 0, 0, 0, mts, lhrs)
        {
            power_limit = pl;
        }
    }
}
