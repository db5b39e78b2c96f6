/*
 * Tests LicenseManager without a window: the hardware id format and its stability across calls, a
 * failed activation when nothing listens, and Logout removing the saved key file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BraraVio.Tests
{
    public class LicenseManagerTests
    {
        /// <summary>
        /// The saved key file ".license" beside the test binaries, shared with the licence form
        /// tests.
        /// </summary>
        internal static readonly string SavedKeyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".license");

        [Fact]
        public void HwidIs32HexCharactersAndStable()
        {
            string hwid = LicenseManager.GetHwid();
            Assert.Matches("^[0-9A-F]{32}$", hwid);
            Assert.Equal(hwid, LicenseManager.GetHwid());
        }

        [Fact]
        public async Task UnreachableServerFailsWithoutSavingTheKey()
        {
            // FreePort gives a port with nothing listening on it, so the activation request fails
            // to connect.
            Environment.SetEnvironmentVariable("GARDETEC_LICENSE_API_URL", $"http://127.0.0.1:{LicenseServer.FreePort()}/api-2.php");
            try
            {
                var manager = new LicenseManager();
                Assert.False(await manager.ActivateKeyAsync("ANY-KEY"));
                Assert.False(string.IsNullOrEmpty(manager.LastError));
                Assert.Null(manager.ActiveKey);
                Assert.False(File.Exists(SavedKeyPath));
            }
            finally
            {
                Environment.SetEnvironmentVariable("GARDETEC_LICENSE_API_URL", LicenseServer.Url + "api-2.php");
            }
        }

        [Fact]
        public void LogoutRemovesTheSavedKey()
        {
            File.WriteAllText(SavedKeyPath, "SAVED-KEY");
            new LicenseManager().Logout();
            Assert.False(File.Exists(SavedKeyPath));
        }
    }
}
