using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The program's state is static and its files live in the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace watchdog2.Tests
{
    /// <summary>
    /// What the tests share: a local HTTP server standing in for the update and language servers,
    /// the settings pointed at it, a key pair that signs test packages, and a fresh working
    /// directory for each test.
    /// </summary>
    static class test_env
    {
        public static readonly ConcurrentDictionary<string, byte[]> served = new ConcurrentDictionary<string, byte[]>();
        public static readonly string server_url;
        private static readonly RSACryptoServiceProvider signing_key = new RSACryptoServiceProvider(2048);

        static test_env()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server_url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            start_server(server_url, path => served.TryGetValue(path, out byte[] body) ? body : null);

            // Mono's settings provider doesn't read a test assembly's config file.
            Properties.Settings settings = Properties.Settings.Default;
            settings["NETDataUpdateURLVersion"] = server_url + "version.json";
            settings["NETDataUpdateURLVersion2"] = server_url + "version2.json";
            settings["NETDataUpdateURLPackage"] = server_url + "packages/";
            settings["NETDataUpdateURLPackage2"] = server_url + "packages2/";
            settings["NETDataLanguageURL"] = server_url + "lang/languages.json";
            settings["NETDataUpdatePublicKey"] = signing_key.ToXmlString(false);

            // as Main does for every run but --test
            Program.CanUseLogger = true;
        }

        public static string enter_temp_dir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "privenia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            served.Clear();
            return dir;
        }

        public static void serve(string path, string text)
        {
            served[path] = Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Answers GET requests with respond(path); null gives 404.
        /// </summary>
        public static HttpListener start_server(string prefix, Func<string, byte[]> respond)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    byte[] body = respond(context.Request.Url.AbsolutePath);
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static signature_data[] sign(string hash_text)
        {
            byte[] signature = signing_key.SignData(Encoding.ASCII.GetBytes(hash_text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return new[] { new signature_data() { signature = Convert.ToBase64String(signature) } };
        }

        /// <summary>
        /// Runs Main as an admin command, with Enter for its closing Console.ReadLine; gives its output.
        /// </summary>
        public static string run_admin(params string[] args)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader("\n"));
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(args));
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        /// <summary>
        /// Makes a package with --makepackage from the given top-level files in a folder of its own;
        /// gives the package's path and SHA-256.
        /// </summary>
        public static string make_package(Dictionary<string, string> files, out string sha256)
        {
            string cwd = Directory.GetCurrentDirectory();
            string dir = Path.Combine(cwd, "package_source");
            foreach (string sub in new[] { "octune", "octune/assets", "licenses" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            foreach (KeyValuePair<string, string> file in files)
                File.WriteAllText(Path.Combine(dir, file.Key), file.Value);
            Directory.SetCurrentDirectory(dir);
            string output;
            try
            {
                output = run_admin("--makepackage");
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
            sha256 = output.Split('\n').Single(line => line.StartsWith("SHA256: ")).Substring(8).Trim();
            return Path.Combine(dir, output.Split('\n').Single(line => line.StartsWith("Package made: ")).Substring(14).Trim());
        }

        /// <summary>
        /// Answers every message box that opens, until finished() holds; gives their captions.
        /// </summary>
        public static List<string> answer_boxes(Func<bool> finished, DialogResult answer)
        {
            List<string> captions = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!finished())
            {
                Assert.True(DateTime.Now < deadline, "timed out; boxes answered: " + string.Join(", ", captions));
                Thread.Sleep(100);
                Form[] open;
                try
                {
                    open = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                foreach (Form box in open.Where(form => form.IsHandleCreated && answered.Add(form)))
                {
                    box.Invoke(new Action(() =>
                    {
                        captions.Add(box.Text);
                        box.DialogResult = answer;
                    }));
                }
            }
            return captions;
        }
    }
}
