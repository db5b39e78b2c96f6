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
            Assert.Null(manager.LastError);
            Assert.True(form.Visible);
        });
    }
}
