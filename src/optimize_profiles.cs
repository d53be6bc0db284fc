/*
 * Data contracts for an optimization profile document: a root object holds version and iteration
 * counters, profile names with ids, and algo profiles that each list the names they are valid for
 * and their devices.
 */
using System.Runtime.Serialization;

namespace watchdog2
{
    [DataContract]
    class pp_profile_name
    {
        /// <summary>
        /// With no explicit Name, this member is serialized under its field name, id.
        /// </summary>
        [DataMember]
        internal int id;

        [DataMember(Name = "name")]
         internal string name;
    }

    [DataContract]
    class pp_algo_valid
    {
        [DataMember(Name = "name")]
        internal string name;
    }

    /// <summary>
    /// A device entry of an algo profile; nothing reads its members yet.
    /// </summary>
    [DataContract]
    class pp_device
    {
    }

    [DataContract]
    class pp_algo_profiles
    {
        [DataMember(Name = "validfor")]
        internal pp_algo_valid[] validfor;

        [DataMember(Name = "devices")]
        internal pp_device[] devices;
    }

    [DataContract]
    class optimize_profiles_data
    {
        /// <summary>
        /// Like id, these two counters are serialized under their field names.
        /// </summary>
        [DataMember] 
        internal int data_version;
        [DataMember]
        internal int iteration;

        [DataMember(Name = "op_names")]
        internal pp_profile_name[] op_names;

        [DataMember(Name = "algo_profiles")]
        internal pp_algo_profiles[] algo_profiles;
    }
}
