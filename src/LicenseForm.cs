/*
 * Shows a fixed-size dialog that takes a license key and reports the outcome through
 * IsLicenseValid and DialogResult. When the dialog appears, it first has LicenseManager retry the
 * saved key while input is locked. If that succeeds, it closes with OK; otherwise it unlocks
 * input. Pressing Enter or the button both run ActivateKey, which locks input during the server
 * call and turns known English server errors into Russian messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BraraVio
{
    public class LicenseForm : Form
    {
        private readonly LicenseManager _licenseManager;
        private TextBox _txtKey = null!;
        private Button _btnActivate = null!;
        private Label _lblStatus = null!;

        public bool IsLicenseValid { get; private set; } = false;

        public LicenseForm(LicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "GardeTec";
            Size = new Size(480, 300);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(10, 10, 14);
            ForeColor = Color.White;

            // Accent bar
            var accent = new Panel { Location = new Point(0, 0), Size = new Size(4, 300), BackColor = Color.FromArgb(0, 200, 120) };

            // Title
            var title = new Label
            {
                Text = "GardeTec",
                Font = new Font("Segoe UI", 18f, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 200, 120),
                Location = new Point(28, 30),
                AutoSize = true
            };

            var sub = new Label
            {
                Text = "RalreLor • Автоматизация миниигр",
                Font = new Font("Segoe UI", 9f),
                ForeColor = Color.FromArgb(80, 80, 100),
                Location = new Point(30, 65),
                AutoSize = true
            };

            // Input label
            var lblKey = new Label
            {
                Text = "КЛЮЧ АКТИВАЦИИ",
                Font = new Font("Segoe UI", 7f, FontStyle.Bold),
                ForeColor = Color.FromArgb(60, 60, 80),
                Location = new Point(30, 110),
                AutoSize = true
            };

            _txtKey = new TextBox
            {
                Location = new Point(30, 128),
                Size = new Size(400, 28),
                Font = new Font("Consolas", 11f),
                BackColor = Color.FromArgb(18, 18, 26),
                ForeColor = Color.FromArgb(200, 200, 220),
                BorderStyle = BorderStyle.FixedSingle,
                MaxLength = 64
            };
            _txtKey.KeyDown += (_, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; ActivateKey(); } };

            _btnActivate = new Button
            {
                Text = "ВОЙТИ",
                Location = new Point(30, 172),
                Size = new Size(400, 42),
                BackColor = Color.FromArgb(0, 200, 120),
                ForeColor = Color.FromArgb(5, 5, 10),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnActivate.FlatAppearance.BorderSize = 0;
            _btnActivate.Click += (_, _) => ActivateKey();

            // Status
            _lblStatus = new Label
            {
                Text = "",
                Location = new Point(30, 222),
                Size = new Size(400, 22),
                Font = new Font("Segoe UI", 8.5f),
                ForeColor = Color.FromArgb(220, 80, 80)
            };

            Controls.AddRange(new Control[] { accent, title, sub, lblKey, _txtKey, _btnActivate, _lblStatus });
        }

        /// <summary>
        /// This is async void because it overrides an event hook. After the await, the code resumes
        /// on the UI thread, so it can still update the controls directly.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _lblStatus.ForeColor = Color.FromArgb(0, 180, 100);
            _lblStatus.Text = "Проверка сохранённого ключа...";
            // Input stays disabled so the user cannot start a second activation while the
            // saved-key check is running.
            _btnActivate.Enabled = false;
            _txtKey.Enabled = false;

            if (await _licenseManager.TryAutoLoginAsync())
            {
                IsLicenseValid = true;
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            _lblStatus.Text = "";
            _btnActivate.Enabled = true;
            _txtKey.Enabled = true;
            _txtKey.Focus();
        }

        private async void ActivateKey()
        {
            // The key is trimmed first, so whitespace-only input counts as empty and is rejected
            // without calling the server.
            string key = _txtKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                _lblStatus.ForeColor = Color.FromArgb(220, 80, 80);
                _lblStatus.Text = "Введите ключ";
                return;
            }

            _btnActivate.Enabled = false;
            _txtKey.Enabled = false;
            _lblStatus.ForeColor = Color.FromArgb(0, 180, 100);
            _lblStatus.Text = "Проверка...";

            if (await _licenseManager.ActivateKeyAsync(key))
            {
                IsLicenseValid = true;
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            _lblStatus.ForeColor = Color.FromArgb(220, 80, 80);
            string err = _licenseManager.LastError ?? "Ключ недействителен";
            // Only exact matches are translated. Any other text, including LicenseManager's own
            // Russian messages, is shown unchanged.
            if (err == "Key not found") err = "Ключ не найден";
            else if (err == "Key expired") err = "Срок действия истёк";
            else if (err == "Key bound to another PC") err = "Ключ привязан к другому ПК";
            else if (err == "Key disabled") err = "Ключ отключён";
            _lblStatus.Text = err;
            _btnActivate.Enabled = true;
            _txtKey.Enabled = true;
            _txtKey.Focus();
        }
    }
}
