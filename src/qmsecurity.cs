using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace watchdog2
{
    /// <summary>
    /// One signature of a package: base64 of an RSA signature (PKCS#1, SHA-256) of the package's
    /// SHA-256 hash text, upper-case hex.
    /// </summary>
    [DataContract]
    public class signature_data
    {
        [DataMember]
        public string signature;
    }

    public class qmsecurity
    {
        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        /// <summary>
        /// True only when one of the signatures verifies against the trusted public key
        /// (NETDataUpdatePublicKey); no key, no signatures or only bad ones give false.
        /// </summary>
        public static bool CheckSignatures(signature_data[] sigs, string sha256, bool can_use_logger)
        {
            bool valid = false;
            string public_key = Properties.Settings.Default.NETDataUpdatePublicKey;
            if (sigs != null && !string.IsNullOrEmpty(public_key))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(public_key);
                    byte[] data = Encoding.ASCII.GetBytes(sha256);
                    foreach (signature_data sig in sigs)
                    {
                        try
                        {
                            valid = sig != null && rsa.VerifyData(data, Convert.FromBase64String(sig.signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                        }
                        catch (Exception)
                        {
                            valid = false;
                        }
                        if (valid)
                            break;
                    }
                }
            }
            if (can_use_logger)
                Logger.LogEvent(Logger.SeverityLevel.INFO, "qmsecurity", "Package signature " + (valid ? "valid" : "invalid or missing"));
            return valid;
        }
    }
}
