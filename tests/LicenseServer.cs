/*
 * Starts the licence server stub on a background thread once per process, the first time any
 * member is touched, and points the two API URL environment variables at it. Tests then create
 * keys through NewKey, which posts form fields to the admin endpoint and reads the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BraraVio.Tests
{
    /// <summary>
    /// The licence server stand-in of stubs/LicenseApi, started once in this process on a free port;
    /// the program's two API URL settings point at it.
    /// </summary>
    internal static class LicenseServer
    {
        private static readonly HttpClient Http = new HttpClient();
        public static readonly string Url = Start();

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the probe is stopped at once so
            // the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static string Start()
        {
            int port = FreePort();
            // Background, so the test process can exit while the server's endless request loop is
            // still running.
            new Thread(() => LicenseApi.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            // Polls up to 100 times, 50 ms apart (about 5 s), until the port accepts a connection;
            // if none does, it carries on regardless.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Dispose(); break; }
                catch (SocketException) { Thread.Sleep(50); }
            }
            string url = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("GARDETEC_LICENSE_API_URL", url + "api-2.php");
            Environment.SetEnvironmentVariable("GARDETEC_ADMIN_API_URL", url + "api.php");
            return url;
        }

        /// <summary>Asks the admin API for a new key, switched off when <paramref name="active"/> is false.</summary>
        public static async Task<string> NewKey(bool active = true)
        {
            // Ten days is inside the range of 1 to 180 that the generate action accepts.
            string key = (await Admin("generate", "days", "10")).GetProperty("key").GetString();
            if (!active)
            {
                // Toggle takes a numeric id, not the key, so the id is looked up in the list. One
                // toggle switches a new key, which starts active, to off.
                var licenses = (await Admin("list")).GetProperty("licenses").EnumerateArray();
                string id = licenses.First(l => l.GetProperty("license_key").GetString() == key).GetProperty("id").ToString();
                await Admin("toggle", "id", id);
            }
            return key;
        }

        private static async Task<JsonElement> Admin(string action, string name = null, string value = null)
        {
            var fields = new Dictionary<string, string> { ["action"] = action };
            if (name != null) fields[name] = value;
            var response = await Http.PostAsync(Url + "api.php", new FormUrlEncodedContent(fields));
            // Clone lets the element outlive the parsed JsonDocument it came from.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.Clone();
        }
    }
}
