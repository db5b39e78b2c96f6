/*
 * Drives the admin window on the shared UI thread against the in-process licence server. Each test
 * first makes a key through the server's admin API, then opens the form and waits for its first
 * load. It finds grid rows by their "key" cell, selects one, and clicks buttons found by caption.
 * The delete test also answers a confirmation window with a timer that polls the open forms.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BraraVio.Tests
{
    public class AdminFormTests
    {
        private static async Task<AdminForm> Open()
        {
            var form = new AdminForm();
            form.Show();
            // A status starting with "Загружено" is taken as the end of the list load; without
            // this wait, Row could search a grid that is still empty.
            await Ui.Until(() => Status(form).Text.StartsWith("Загружено"));
            return form;
        }

        private static Label Status(AdminForm form) => Ui.Field<Label>(form, "_lblStatus");

        private static void Click(AdminForm form, string text) =>
            form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

        /// <summary>
        /// Gives null when no row's "key" cell equals the key, which the delete test waits for.
        /// </summary>
        private static DataGridViewRow Row(AdminForm form, string key) =>
            Ui.Field<DataGridView>(form, "_grid").Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["key"].Value == key);

        private static void Select(AdminForm form, string key)
        {
            // Clearing the selection first leaves only the chosen row selected, so the button acts
            // on that key alone.
            Ui.Field<DataGridView>(form, "_grid").ClearSelection();
            Row(form, key).Selected = true;
        }

        [Fact]
        public Task ListsTheServersKeysAndGeneratesOne() => Ui.Run(async () =>
        {
            string held = await LicenseServer.NewKey();
            using var form = await Open();
            Assert.NotNull(Row(form, held));

            Ui.Field<TrackBar>(form, "_sliderDays").Value = 45;
            Click(form, "Сгенерировать ключ");
            var label = Ui.Field<Label>(form, "_lblGeneratedKey");
            // Waits for both the label and the refreshed grid, since the new key reaches the label
            // before the list is reloaded with it.
            await Ui.Until(() => label.Text != "" && Row(form, label.Text) != null);

            Assert.Equal(label.Text, Clipboard.GetText());
            var row = Row(form, label.Text);
            Assert.Equal(45, row.Cells["days"].Value);
            // A freshly generated key shows the status "Ожидает" in the grid.
            Assert.Equal("Ожидает", row.Cells["status"].Value);
        });

        [Fact]
        public Task TogglesAndDeletesTheSelectedKey() => Ui.Run(async () =>
        {
            string key = await LicenseServer.NewKey();
            using var form = await Open();

            Select(form, key);
            Click(form, "Вкл/Выкл");
            await Ui.Until(() => (string)Row(form, key)?.Cells["status"].Value == "Выкл");

            Select(form, key);
            // The click blocks while the confirmation is open, so this timer runs inside that
            // window's message loop. It finds the window titled "Подтверждение" among the open
            // forms and answers Yes, stopping itself first so it answers only once.
            var confirm = new Timer { Interval = 50 };
            confirm.Tick += (_, _) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Подтверждение");
                if (box == null) return;
                confirm.Stop();
                box.DialogResult = DialogResult.Yes;
            };
            confirm.Start();
            Click(form, "Удалить");
            // Waits for the row to vanish and the status to read as loaded again, i.e. the list
            // was reloaded after the delete.
            await Ui.Until(() => Row(form, key) == null && Status(form).Text.StartsWith("Загружено"));
        });

        [Fact]
        public Task CopiesTheSelectedKey() => Ui.Run(async () =>
        {
            string key = await LicenseServer.NewKey();
            using var form = await Open();

            Select(form, key);
            Click(form, "Копировать ключ");

            Assert.Equal(key, Clipboard.GetText());
        });
    }
}
