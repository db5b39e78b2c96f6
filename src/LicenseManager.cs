/*
 * Activates license keys by posting them to an HTTP endpoint together with a hashed machine
 * identifier. The last accepted key is saved in a ".license" file beside the executable.
 * ActivateKeyAsync does not throw on failure: on a JSON success it sets ActiveKey and ExpiresAt
 * and saves the key, and on failure it leaves a message in LastError. TryAutoLoginAsync reruns
 * that path with the saved key, and Logout clears the state and the file. All instances share one
 * static HttpClient.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO;
using System.Management;
using System.Collections.Generic;

namespace BraraVio
{
    public class LicenseManager
    {
        /// <summary>
        /// The environment variable is read on every access, so a change to it applies to the next
        /// request.
        /// </summary>
        private static string ApiUrl => Environment.GetEnvironmentVariable("GARDETEC_LICENSE_API_URL") ?? "https://licensing.example/api-2.php";
        /// <summary>
        /// A request that exceeds the 15-second timeout throws, and that exception is handled in
        /// ActivateKeyAsync's catch block.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private readonly string _localKeyPath;

        public string? ActiveKey { get; private set; }
        public DateTime? ExpiresAt { get; private set; }

        public LicenseManager()
        {
            _localKeyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".license");
        }

        /// <summary>
        /// Joins the registry MachineGuid with the first processor's ProcessorId. If both are
        /// empty, it uses machine name plus user name instead. The SHA-256 hash becomes 64
        /// uppercase hex characters, of which the first 32 are kept. Any other exception returns
        /// "UNKNOWN".
        /// </summary>
        public static string GetHwid()
        {
            try
            {
                string cpu = "";
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (key != null)
                        cpu += key.GetValue("MachineGuid")?.ToString();
                }
                // Add CPU info
                try
                {
                    using (var mos = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                    {
                        foreach (ManagementObject mo in mos.Get())
                        {
                            cpu += mo["ProcessorId"]?.ToString();
                            // Only the first processor is used, so the value does not depend on
                            // how many sockets the machine has.
                            break;
                        }
                    }
                }
                catch { }

                if (string.IsNullOrEmpty(cpu))
                    cpu = Environment.MachineName + Environment.UserName;

                using var sha = SHA256.Create();
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(cpu));
                return Convert.ToHexString(hash)[..32];
            }
            catch
            {
                return "UNKNOWN";
            }
        }

        public async Task<bool> TryAutoLoginAsync()
        {
            // A missing file returns false without setting LastError, so the form shows no
            // message.
            if (!File.Exists(_localKeyPath))
                return false;

            try
            {
                string savedKey = (await File.ReadAllTextAsync(_localKeyPath)).Trim();
                if (string.IsNullOrEmpty(savedKey))
                    return false;
                // A successful reactivation writes the same key back to the file.
                return await ActivateKeyAsync(savedKey);
            }
            catch
            {
                return false;
            }
        }

        public string? LastError { get; private set; }

        public async Task<bool> ActivateKeyAsync(string licenseKey)
        {
            // The key is trimmed here as well, so callers other than the form get the same
            // handling.
            licenseKey = licenseKey.Trim();
            LastError = null;

            try
            {
                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["action"] = "activate",
                    ["key"] = licenseKey,
                    ["hwid"] = GetHwid()
                });

                var resp = await Http.PostAsync(ApiUrl, content);
                string json = await resp.Content.ReadAsStringAsync();

                // The HTTP status code is not checked. A body that is empty or does not start with
                // "{", such as an HTML error page, is reported as no response.
                if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith("{"))
                {
                    LastError = "Сервер не вернул ответ. Проверьте интернет.";
                    return false;
                }

                using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions
                {
                    CommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                });
                var root = doc.RootElement;
                // "success" must be present and true. If it is not a boolean, GetBoolean throws,
                // and the catch reports a generic error.
                if (root.TryGetProperty("success", out var success) && success.GetBoolean())
                {
                    ActiveKey = licenseKey;
                    if (root.TryGetProperty("expires_at", out var exp))
                    {
                        string? expStr = exp.GetString();
                        // Явно помечаем как UTC, чтобы сравнения с DateTime.UtcNow были корректными.
                        if (!string.IsNullOrEmpty(expStr) &&
                            DateTime.TryParse(expStr, null,
                                System.Globalization.DateTimeStyles.RoundtripKind, out var dtRaw))
                        {
                            // A value with no offset is treated as already UTC. A value ending in
                            // "Z" stays UTC. A value with "+03:00" is converted, which moves it
                            // three hours back.
                            ExpiresAt = dtRaw.Kind == DateTimeKind.Unspecified
                                ? DateTime.SpecifyKind(dtRaw, DateTimeKind.Utc)
                                : dtRaw.ToUniversalTime();
                        }
                        else if (!string.IsNullOrEmpty(expStr) && DateTime.TryParse(expStr, out var dtLocal))
                        {
                            // This fallback keeps the parsed value without marking it as UTC.
                            ExpiresAt = dtLocal;
                        }
                    }
                    await File.WriteAllTextAsync(_localKeyPath, licenseKey);
                    return true;
                }

                // If "error" is missing or empty, the default message below is used.
                if (root.TryGetProperty("error", out var errEl))
                    LastError = errEl.GetString();
                if (string.IsNullOrEmpty(LastError))
                    LastError = "Ключ недействителен или истёк срок.";
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are classified only by message text: a message containing "Http"
                // (case-sensitive) or "network" (any case) gives the connectivity hint.
                LastError = ex.Message.Contains("Http") || ex.Message.Contains("network", StringComparison.OrdinalIgnoreCase)
                    ? "Нет связи с сервером. Проверьте интернет."
                    : "Ошибка при проверке ключа.";
                return false;
            }
        }

        /// <summary>
        /// Whole days are truncated and floored at zero. For example, 2.9 days left gives 2, and a
        /// past or missing expiry gives 0.
        /// </summary>
        public int DaysRemaining => ExpiresAt.HasValue
            ? Math.Max(0, (int)(ExpiresAt.Value - DateTime.UtcNow).TotalDays)
            : 0;

        /// <summary>
        /// LastError is left as it is. Only the key, the expiry and the saved file are cleared.
        /// </summary>
        public void Logout()
        {
            ActiveKey = null;
            ExpiresAt = null;
            if (File.Exists(_localKeyPath))
                File.Delete(_localKeyPath);
        }
    }
}
