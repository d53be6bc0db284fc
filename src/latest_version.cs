using System.Runtime.Serialization;

namespace watchdog2
{
    /// <summary>
    /// The version record that the update server sends. The top level is the release candidate;
    /// stable holds the stable record.
    /// </summary>
    [DataContract]
    public class latest_version
    {
        /// <summary>
        /// a.b.c.d as a*1000000 + b*10000 + c*100 + d.
        /// </summary>
        [DataMember]
        public int version;
        [DataMember]
        public string version_str;
        [DataMember]
        public string package_sha256;
        /// <summary>
        /// Absent: the updater builds the package URL from the settings.
        /// </summary>
        [DataMember]
        public string package_url;
        [DataMember]
        public signature_data[] sigs;
        [DataMember]
        public latest_version stable;
    }
}
