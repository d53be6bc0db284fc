/*
 * Parses semicolon-separated key=value pairs, reading only keys V and OP, into a version and an
 * optimization profile, and logs the input and the result. valid becomes true only when version is
 * positive and the profile is non-negative. Any exception, such as a non-numeric value or null
 * input, leaves valid false.
 */
using System;
using System.Timers;

namespace watchdog2
{
    public class nhqm_set
    {
        public int version;
        public int optimization_profile;
        public bool valid;

        public nhqm_set(string indata)
        {
            // These defaults fail the validity check, so a missing key leaves valid false.
            version = 0;
            valid=false;
            optimization_profile = -1;
            Logger.LogEvent(Logger.SeverityLevel.WARNING, "nhmws", "optimization_profile " + indata);
            try
            {
                string[] resp = indata.Split(';');
                foreach (string r in resp)
                {
                    string[] s = r.Split('=');
                    // For "V=2;OP=1" the pairs are V,2 and OP,1; "X=1=2" splits into three parts
                    // and is skipped.
                    if (s.Length == 2)
                    {
                        // A repeated key overwrites the earlier value, so its last occurrence
                        // wins.
                        switch (s[0])
                        {
                            case "V":
                                version = Int32.Parse(s[1]);
                                break;
                            case "OP":
                                Logger.LogEvent(Logger.SeverityLevel.WARNING, "nhmws", "optimization_profile set to " + Int32.Parse(s[1]).ToString() );
                                optimization_profile = Int32.Parse(s[1]);
                                break;
                        }
                    }
                }
                Logger.LogEvent(Logger.SeverityLevel.WARNING, "nhmws", " version  " + version.ToString()
                    + " profile " + optimization_profile.ToString() );
                if (
                    version > 0
                    &&
                    optimization_profile >= 0)
                    {
                    valid = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
