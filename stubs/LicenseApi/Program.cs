// Stand-in for the licence server, for runs and tests on this machine. It serves the admin API
// (/api.php) that AdminForm calls and the activation API (/api-2.php) that LicenseManager calls,
// keeps its keys in memory only, and never activates a key: every activation is refused.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

namespace LicenseApi
{
    public static class Program
    {
        private const string KeyChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static readonly List<License> Licenses = new List<License>();
        private static readonly Random Random = new Random();
        private static int _nextId = 1;

        /// <summary>
        /// Listens on http://127.0.0.1:PORT/ (PORT from the first argument, 8077 by default) and
        /// answers one request at a time, each a form-encoded POST, with JSON.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = $"http://127.0.0.1:{(args.Length > 0 ? args[0] : "8077")}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Licence server stand-in on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                NameValueCollection form;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());

                object reply;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/api.php": reply = Admin(form); break;
                    case "/api-2.php": reply = form["action"] == "activate" ? Activate(form["key"]) : new { error = "Unknown action" }; break;
                    default: context.Response.StatusCode = 404; reply = new { error = "Not found" }; break;
                }

                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static object Activate(string key)
        {
            var license = Licenses.FirstOrDefault(l => l.Key == key);
            if (license == null)
                return new { success = false, error = "Key not found" };
            if (!license.Active)
                return new { success = false, error = "Key disabled" };
            return new { success = false };
        }

        private static object Admin(NameValueCollection form)
        {
            switch (form["action"])
            {
                case "list":
                    return new
                    {
                        success = true,
                        licenses = Licenses.Select(l => new
                        {
                            id = l.Id, license_key = l.Key, days = l.Days, created_at = l.CreatedAt,
                            expires_at = (string)null, hwid = (string)null,
                            is_active = l.Active ? "1" : "0", activated_at = (string)null
                        })
                    };
                case "generate":
                    if (!int.TryParse(form["days"], out int days) || days < 1 || days > 180)
                        return new { error = "days must be from 1 to 180" };
                    var license = new License
                    {
                        Id = _nextId++, Days = days, Active = true,
                        CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                        Key = string.Join("-", Enumerable.Range(0, 4).Select(_ =>
                            new string(Enumerable.Range(0, 4).Select(__ => KeyChars[Random.Next(KeyChars.Length)]).ToArray())))
                    };
                    Licenses.Add(license);
                    return new { success = true, key = license.Key };
                case "toggle":
                case "delete":
                    var found = Licenses.FirstOrDefault(l => l.Id.ToString() == form["id"]);
                    if (found == null)
                        return new { error = "License not found" };
                    if (form["action"] == "toggle")
                        found.Active = !found.Active;
                    else
                        Licenses.Remove(found);
                    return new { success = true };
                default:
                    return new { error = "Unknown action" };
            }
        }

        private sealed class License
        {
            public int Id;
            public string Key;
            public int Days;
            public string CreatedAt;
            public bool Active;
        }
    }
}
