/*
 * Reads a local miner's HTTP JSON summary to get the CPU hashrate. get_current_hashrate fetches
 * the text through http_get_response and deserializes it into http_result2 and hashrate_data. It
 * returns null on success, or the exception message on failure with the hashrate set to 0.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using watchdog2.Properties;
using watchdog2.UI.lang;

namespace watchdog2
{
    [DataContract()]
    internal class hashrate_data
    {
        /// <summary>
        /// Typed as object[] so that numeric and null JSON entries both deserialize; only index 0
        /// is read.
        /// </summary>
        [DataMember()]
        internal object[] total;
        [DataMember()]
        internal object highest;
    }

    /// <summary>
    /// Only id and hashrate are mapped; other members of the summary JSON are ignored by the
    /// serializer.
    /// </summary>
    [DataContract()]
    internal class http_result2
    {
        [DataMember()]
        internal string id;
        [DataMember()]
        internal hashrate_data hashrate;
    }

    public class xmrig
    {
        private static readonly String SUMMARY_QURL = "http://localhost:18001/2/summary";

        // serves only for hashrate measurement
        public static string get_current_hashrate(out double hashrate)
        {
            try
            {
                // get hashrates only via json api
                string http_string = http_get_response(SUMMARY_QURL);

                // deserialize based on structure above
                http_result2 obj = new http_result2();
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(http_string));
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                obj = serializer.ReadObject(ms) as http_result2;
                ms.Close();

                // A null or empty total, or a null first entry, gives 0. For example, total
                // [1234.5, null] yields 1234.5.
                if ((obj.hashrate.total != null) && (obj.hashrate.total.Length > 0) && (obj.hashrate.total[0] != null))
                    hashrate = Convert.ToDouble(obj.hashrate.total[0]);
                else
                    hashrate = 0;

                Logger.LogEvent(Logger.SeverityLevel.DEBUG, "xmrig", "CPU speed: " + hashrate.ToString("F2") + " H/s");

                return null;
            }
            catch(Exception e)
            {
                hashrate = 0;
                Logger.LogEvent(Logger.SeverityLevel.TRACE, "xmrig", e.Message);

                return e.Message;
            }
        }

        static private string http_get_response(string purl)
        {
            Logger.LogEvent(Logger.SeverityLevel.TRACE, "xmrig", "HTTP API GET: " + purl);

            HttpWebRequest webRequest = WebRequest.Create(purl) as HttpWebRequest;
            webRequest.Accept = "text/html, application/xhtml+xml, */*";
            // The timeout is 2000 ms; a timeout throws, so the caller returns its message and
            // reports 0.
            webRequest.Timeout = 2000;
            using (var reader = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

    }

}
