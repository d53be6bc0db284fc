/*
 * Data contracts for service messages. Most derive from nhmwsmsg, inheriting its method and id
 * members, and add one payload field each. nhmwsmsg_sma, nhmwsmsg_markets and nhmwsmsg_bye stand
 * alone with their own method field. Only members marked DataMember are serialized, under their
 * field names unless renamed.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace watchdog2
{
    #region NHMWS messages

    /// <summary>
    /// Base contract whose method and id members are inherited by every derived message.
    /// </summary>
    [DataContract]
    class nhmwsmsg
    {
        [DataMember]
        internal string method;

        [DataMember]
        internal int id;

    }

    [DataContract]
    class nhmwsmsg_set_worker : nhmwsmsg
    {
        [DataMember]
        internal string worker;
    }

    [DataContract]
    class nhmwsmsg_set_group : nhmwsmsg
    {
        [DataMember]
        internal string group;
    }

    [DataContract]

    class nhmwsmsg_set_username : nhmwsmsg
    {
        [DataMember]
        internal string username;
    }

    [DataContract]

    class nhmwsmsg_device : nhmwsmsg
    {
        [DataMember]
        internal string device;
    }

    /// <summary>
    /// Inherits device, method and id, so power_mode always travels with a device identifier.
    /// </summary>
    [DataContract]

    class nhmwsmsg_powermode : nhmwsmsg_device
    {
        [DataMember]
        internal int power_mode;
    }

    [DataContract]

    class nhmwsmsg_newurls : nhmwsmsg
    {
        [DataMember]
        internal string url_update_data;
    }


    [DataContract]
    class nhmwsmsg_sma
    {
        [DataMember]
        internal string method;

        /// <summary>
        /// Each inner list is a row of untyped values; this contract fixes no element types.
        /// </summary>
        [DataMember]
        internal List<List<object>> data;

        [DataMember]
        internal string stable;
    }

    [DataContract]

    class nhmwsmsg_burn : nhmwsmsg 
    {
        [DataMember]
        internal string version;
    }

    [DataContract]
    class nhmwsmsg_markets
    {
        [DataMember]
        internal string method;

        [DataMember]
        internal string[] data;
    }


    [DataContract]
    class nhmwsmsg_bye
    {
        [DataMember]
        internal string method;

        /// <summary>
        /// The field is named parameters, but its contract name is params, which is a C# keyword.
        /// </summary>
        [DataMember(Name = "params")]
        internal object[] parameters;
    }


    /// <summary>
    /// Adds an nhqm string to the inherited device, method and id members.
    /// </summary>
    [DataContract]
    class nhmwsmsg_nhqmset : nhmwsmsg_device
    {
        [DataMember]
        internal string nhqm;
    }
    #endregion
}
