using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace watchdog2.NET.data
{
    /// <summary>
    /// Interface languages from the language server: the list of languages on offer, and each
    /// language's file under its group, beside the list. A language file, downloaded or local, is
    /// {"version":N,"entries":{"TOKEN":"text",...}}.
    /// </summary>
    public class lang
    {
        [DataContract]
        public class language_data
        {
            [DataMember(Name = "short")]
            internal string _short;
            [DataMember]
            internal int version;
            [DataMember]
            internal string group;
        }

        [DataContract]
        private class language_file
        {
            [DataMember]
            internal int version;
            [DataMember]
            internal Dictionary<string, string> entries;
        }

        private static readonly DataContractJsonSerializerSettings JSON_SETTINGS = new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true };

        /// <summary>
        /// The languages on offer keyed by short name, or null when the list can't be had.
        /// </summary>
        public static Dictionary<string, language_data> GetAvailable(bool can_use_logger)
        {
            try
            {
                language_data[] list;
                using (Stream stream = http_get(new Uri(Properties.Settings.Default.NETDataLanguageURL), can_use_logger))
                {
                    list = new DataContractJsonSerializer(typeof(language_data[])).ReadObject(stream) as language_data[];
                }
                Dictionary<string, language_data> available = new Dictionary<string, language_data>();
                foreach (language_data data in list)
                    available[data._short] = data;
                return available;
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "NET.data.lang", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// With group null, source is a local file; otherwise source is a language's short name
        /// and its file is downloaded from the group's folder. Null, with version 0, on failure.
        /// </summary>
        public static Dictionary<string, string> GetLanguage(string source, string group, out int version, bool can_use_logger)
        {
            version = 0;
            try
            {
                language_file file;
                using (Stream stream = group == null ? File.OpenRead(source)
                    : http_get(new Uri(new Uri(Properties.Settings.Default.NETDataLanguageURL), group + "/" + source + ".json"), can_use_logger))
                {
                    file = new DataContractJsonSerializer(typeof(language_file), JSON_SETTINGS).ReadObject(stream) as language_file;
                }
                version = file.version;
                return file.entries;
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "NET.data.lang", ex.Message);
                return null;
            }
        }

        public static void SaveLanguageFile(string path, int version, Dictionary<string, string> entries, bool can_use_logger)
        {
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    new DataContractJsonSerializer(typeof(language_file), JSON_SETTINGS).WriteObject(fs, new language_file() { version = version, entries = entries });
                }
            }
            catch (Exception ex)
            {
                if (can_use_logger)
                    Logger.LogEvent(Logger.SeverityLevel.WARNING, "NET.data.lang", ex.Message);
            }
        }

        private static Stream http_get(Uri url, bool can_use_logger)
        {
            if (can_use_logger)
                Logger.LogEvent(Logger.SeverityLevel.DEBUG, "NET.data.lang", "HTTP API GET: " + url);
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Timeout = 30 * 1000;
            return request.GetResponse().GetResponseStream();
        }
    }
}
