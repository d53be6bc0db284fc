using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace watchdog2
{
    /// <summary>
    /// The user's config file, nhqm.conf (JSON) in the working directory. Each call reads the
    /// file, so edits by hand take effect; no file means defaults; each Set writes the file.
    /// </summary>
    public static class config
    {
        private const string CONFIG_FILE = "nhqm.conf";
        private const string DEFAULT_LAUNCH_COMMAND_LINE = "-wp 18000 -c commands.json";
        private static readonly object _config_lock = new object();

        [DataContract]
        private class config_data
        {
            [DataMember]
            internal bool bUpdateRCVersion;
            [DataMember]
            internal bool bUpdateNoSignatures;
            [DataMember]
            internal bool FullSecurity;
            [DataMember]
            internal int ServiceLocation;
            [DataMember]
            internal string Language;
            [DataMember]
            internal string LaunchCommandLine;

            internal config_data()
            {
                set_defaults(default(StreamingContext));
            }

            // the serializer runs no constructor, so keys missing from the file get these values
            [OnDeserializing]
            private void set_defaults(StreamingContext context)
            {
                ServiceLocation = -1;
                LaunchCommandLine = DEFAULT_LAUNCH_COMMAND_LINE;
            }
        }

        private static config_data load()
        {
            if (!File.Exists(CONFIG_FILE))
                return new config_data();
            using (FileStream fs = File.OpenRead(CONFIG_FILE))
            {
                return new DataContractJsonSerializer(typeof(config_data)).ReadObject(fs) as config_data;
            }
        }

        private static config_data get()
        {
            lock (_config_lock) return load();
        }

        private delegate void delChange(config_data data);

        private static void change(delChange apply)
        {
            lock (_config_lock)
            {
                config_data data = load();
                apply(data);
                using (FileStream fs = File.Create(CONFIG_FILE))
                {
                    new DataContractJsonSerializer(typeof(config_data)).WriteObject(fs, data);
                }
            }
        }

        public static bool ConfigGet_bUpdateRCVersion()
        {
            return get().bUpdateRCVersion;
        }

        public static bool ConfigGet_bUpdateNoSignatures()
        {
            return get().bUpdateNoSignatures;
        }

        public static bool ConfigGet_FullSecurity()
        {
            return get().FullSecurity;
        }

        /// <summary>
        /// -1 picks the service location automatically.
        /// </summary>
        public static int ConfigGet_ServiceLocation()
        {
            return get().ServiceLocation;
        }

        public static void ConfigSet_ServiceLocation(int location)
        {
            change(data => data.ServiceLocation = location);
        }

        public static string ConfigGet_Language()
        {
            return get().Language;
        }

        public static void ConfigSet_Language(string lang)
        {
            change(data => data.Language = lang);
        }

        /// <summary>
        /// Puts Excavator's launch command line back to its default.
        /// </summary>
        public static void ConfigGet_ResetLaunchCommandLine()
        {
            change(data => data.LaunchCommandLine = DEFAULT_LAUNCH_COMMAND_LINE);
        }
    }
}
