/*
 * Plain data classes for the DataContract JSON serializer: each [DataMember] field, internal ones
 * included, maps to a JSON key of the same name, and the classes hold no logic.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace watchdog2
{
    [DataContract]
    class Profitability
    {
        [DataMember]
        internal double Average;
        [DataMember]
        internal double Sigma;
        [DataMember]
        internal double Evolution;
        [DataMember]
        internal List<double> Values;
    }

    [DataContract]
    class Avgspeed
    {
        [DataMember]
        internal int window;

        [DataMember]
        internal double speed;

        [DataMember]
        internal double sdeviation;

        [DataMember]
        internal long samples;
    	
    }

    /// <summary>
    /// reference_speed wraps a ref_speed array whose elements become RefSpeeds pairs of speed and
    /// sd.
    /// </summary>
    [DataContract]
    class reference_speed
    {
        [DataMember]
        internal List<RefSpeeds> ref_speed;

    }

	[DataContract]
	class RefSpeeds
	{
            [DataMember]
            internal double speed;

            [DataMember]
            internal double sd;
	}

    /// <summary>
    /// algorithm nests an avgspeed array, with one Avgspeed entry per window holding its speed,
    /// sdeviation and samples count.
    /// </summary>
    [DataContract]
    class algorithm
    {
        [DataMember]
        internal int id;

        [DataMember]
        internal string name;

        [DataMember]
        internal double speed;

        [DataMember]
        internal List<Avgspeed> avgspeed;
    }
}
