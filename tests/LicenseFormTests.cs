/*
 * Shows the licence window with a real LicenseManager aimed at the in-process server and covers
 * three paths: an empty key, typed keys the server refuses, and a saved key checked when the form
 * is shown. Every test waits for the activate button to be enabled before acting or asserting,
 * since that marks the end of any check in flight.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BraraVio.Tests
{
    public class LicenseFormTests
    {
        [Fact]
        public Task EmptyKeyAsksForOneAndSendsNothing() => Ui.Run(async () =>
        {
            var manager = new LicenseManager();
            using var form = new LicenseForm(manager);
            form.Show();
            var button = Ui.Field<Button>(form, "_btnActivate");
            await Ui.Until(() => button.Enabled);

            button.PerformClick();

            Assert.Equal("Введите ключ", Ui.Field<Label>(form, "_lblStatus").Text);
            // LastError staying null shows the form stopped the empty key before any request was
            // sent.
            Assert.Null(manager.LastError);
            Assert.True(form.Visible);
        });

        [Fact]
        public Task TypedKeyIsRefusedWithTheServersReason() => Ui.Run(async () =>
        {
            string disabledKey = await LicenseServer.NewKey(active: false);
            using var form = new LicenseForm(new LicenseManager());
            form.Show();
            var box = Ui.Field<TextBox>(form, "_txtKey");
            var button = Ui.Field<Button>(form, "_btnActivate");
            var status = Ui.Field<Label>(form, "_lblStatus");

            // The label shows the form's own wording of each refusal, while LastError keeps the
            // server's English text (see the last test).
            foreach (var (key, reason) in new[] { ("NO-SUCH-KEY", "Ключ не найден"), (disabledKey, "Ключ отключён") })
            {
                await Ui.Until(() => button.Enabled);
                box.Text = key;
                button.PerformClick();
                await Ui.Until(() => status.Text == reason);
                // After a refusal the form stays open with input enabled, so another key can be
                // tried in the same window.
                Assert.True(box.Enabled && button.Enabled && form.Visible);
                Assert.False(form.IsLicenseValid);
            }
            // Refused keys are never written to the saved key file.
            Assert.False(File.Exists(LicenseManagerTests.SavedKeyPath));
        });

        [Fact]
        public Task SavedKeyIsCheckedWhenShown() => Ui.Run(async () =>
        {
            // The disabled key is written before the form exists so that the check run on showing
            // picks it up; the finally block removes the file for the other tests.
            File.WriteAllText(LicenseManagerTests.SavedKeyPath, await LicenseServer.NewKey(active: false));
            try
            {
                var manager = new LicenseManager();
                using var form = new LicenseForm(manager);
                form.Show();
                await Ui.Until(() => Ui.Field<Button>(form, "_btnActivate").Enabled);

                Assert.Equal("Key disabled", manager.LastError);
                Assert.True(Ui.Field<TextBox>(form, "_txtKey").Enabled && form.Visible);
            }
            finally { File.Delete(LicenseManagerTests.SavedKeyPath); }
        });
    }
}
