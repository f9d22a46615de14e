/*
 * Starts the program from stubs/start under setsid in a fresh temp folder and waits until it
 * answers getVersion. Send posts to the program on port 8888 with "name: value" headers and
 * returns the parsed JSON. Token and MemberSale call the backend on port 27029. Through the
 * "program" collection, every test class shares this one instance, so state persists between
 * tests. Dispose signals the whole process group and then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calneria.Local.Tests
{
    // Starts the program as the README does (stubs/start) in a fresh working folder, with no key.txt.
    public class ProgramFixture : IDisposable
    {
        public const string Backend = "http://localhost:27029/";
        public const string KnownKey = "KIOSK-0001";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "calneria-" + Guid.NewGuid().ToString("N"));
        readonly Process start;

        public ProgramFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "start"))) root = Path.GetDirectoryName(root);
            Directory.CreateDirectory(Folder);
            // setsid starts bash in a new session whose process group id matches this pid, and
            // Dispose relies on that to reach every child.
            start = Process.Start(new ProcessStartInfo("setsid", "bash " + Path.Combine(root, "stubs", "start"))
            {
                UseShellExecute = false,
                WorkingDirectory = Folder
            });
            // Retries every 500 ms. The filter stops catching at i = 120, so after about 60 s the
            // WebException escapes and the fixture fails.
            for (int i = 0; ; i++)
            {
                try { Send("", "getVersion: 1"); return; }
                catch (WebException) when (i < 120) { Thread.Sleep(500); }
            }
        }

        public static JObject Send(string body, params string[] headers)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://localhost:8888/");
            request.Method = "POST";
            request.Timeout = 60000;
            foreach (var header in headers)
            {
                // Splits at the first colon only, so a value with its own colons stays whole.
                // Every header must contain a colon.
                var parts = header.Split(new[] { ':' }, 2);
                request.Headers.Add(parts[0], parts[1].Trim());
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                // An empty response gives null, so callers that index the answer need a body.
                return text == "" ? null : JObject.Parse(text);
            }
        }

        // What the front app does before a purchase: log in to the backend for the member's token.
        public static string Token()
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var answer = client.UploadString(Backend + "token", "grant_type=password&username=kiosk&password=kiosk123");
                return (string)JObject.Parse(answer)["access_token"];
            }
        }

        public static JObject MemberSale(string id)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token();
                return JObject.Parse(client.DownloadString(Backend + "member/sale/get?id=" + id));
            }
        }

        public void Dispose()
        {
            // The "-pid" after "--" sends TERM to the whole process group, not only to setsid's
            // process.
            Process.Start("kill", "-TERM -- -" + start.Id).WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
