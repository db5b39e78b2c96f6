/*
 * A WinForms admin window that manages license keys through a remote HTTP endpoint. Every request
 * goes through ApiPostAsync, which posts form-encoded fields holding an action name and the admin
 * secret, then returns the parsed JSON root. The actions sent are generate, list, toggle and
 * delete. The constructor builds the controls before it starts the first list load, because
 * LoadLicensesAsync writes to _grid and _lblStatus. After a successful generate, toggle or delete,
 * the grid is reloaded from the server rather than edited locally, and all progress and error text
 * goes to one label through SetStatus.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace BraraVio;

public class AdminForm : Form
{
    /// <summary>
    /// Expression-bodied, so the environment variable is read again on every request and the
    /// built-in default is used only while it is unset.
    /// </summary>
    private static string ApiUrl => Environment.GetEnvironmentVariable("GARDETEC_ADMIN_API_URL") ?? "https://license-api.example/api.php";
    private const string AdminSecret = "ADMIN_SECRET_PLACEHOLDER";

    /// <summary>
    /// One client is shared by every request. A request that exceeds 15 seconds fails with an
    /// exception, which the calling action's catch block turns into a status message.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromSeconds(15)
    };

    // UI controls
    private TrackBar _sliderDays = null!;
    private Label _lblDaysValue = null!;
    private Label _lblGeneratedKey = null!;
    private DataGridView _grid = null!;
    private Label _lblStatus = null!;

    public AdminForm()
    {
        InitializeComponent();
        // A constructor cannot await, so the task is discarded. LoadLicensesAsync catches its own
        // exceptions and reports them in the status label.
        _ = LoadLicensesAsync();
    }

    /// <summary>
    /// The slider's ValueChanged handler refers to _lblDaysValue, which is created a few statements
    /// later. This works because the handler only runs after both exist. Grid columns get names so
    /// later code can read cells by "id", "key" and "status".
    /// </summary>
    private void InitializeComponent()
    {
        Text = "GardeTec — Админ-панель";
        Size = new Size(820, 630);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(26, 26, 46);
        ForeColor = Color.White;

        var lblTitle = new Label
        {
            Text = "GardeTec — Админ-панель",
            Font = new Font("Segoe UI", 14, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 165, 0),
            Location = new Point(20, 15), AutoSize = true
        };

        var lblGen = new Label
        {
            Text = "Генерация ключа",
            Font = new Font("Segoe UI", 11, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 165, 0),
            Location = new Point(20, 55), AutoSize = true
        };

        var lblDaysLabel = new Label
        {
            Text = "Срок подписки:",
            Font = new Font("Segoe UI", 9),
            ForeColor = Color.Silver,
            Location = new Point(20, 85), AutoSize = true
        };

        _sliderDays = new TrackBar
        {
            Location = new Point(140, 80), Size = new Size(400, 30),
            Minimum = 1, Maximum = 180, Value = 30,
            TickFrequency = 10, SmallChange = 1, LargeChange = 10,
            BackColor = Color.FromArgb(26, 26, 46)
        };
        _sliderDays.ValueChanged += (_, _) =>
            _lblDaysValue.Text = $"{_sliderDays.Value} дней";

        _lblDaysValue = new Label
        {
            Text = "30 дней",
            Font = new Font("Segoe UI", 10, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 165, 0),
            Location = new Point(550, 83), AutoSize = true
        };

        var btnGenerate = new Button
        {
            Text = "Сгенерировать ключ",
            Location = new Point(20, 115), Size = new Size(200, 38),
            BackColor = Color.FromArgb(255, 165, 0),
            ForeColor = Color.FromArgb(26, 26, 46),
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 10, FontStyle.Bold),
            Cursor = Cursors.Hand
        };
        btnGenerate.FlatAppearance.BorderSize = 0;
        btnGenerate.Click += async (_, _) => await GenerateKeyAsync();

        _lblGeneratedKey = new Label
        {
            Text = "",
            Font = new Font("Consolas", 12, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 165, 0),
            Location = new Point(230, 122), AutoSize = true,
            Cursor = Cursors.Hand
        };
        _lblGeneratedKey.Click += (_, _) =>
        {
            if (!string.IsNullOrEmpty(_lblGeneratedKey.Text))
            {
                Clipboard.SetText(_lblGeneratedKey.Text);
                SetStatus("Ключ скопирован!", Color.LimeGreen);
            }
        };

        // Buttons row
        Button MakeBtn(string text, int x, Color bg) => new()
        {
            Text = text, Location = new Point(x, 515), Size = new Size(120, 32),
            BackColor = bg, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 9),
            Cursor = Cursors.Hand,
            FlatAppearance = { BorderSize = 0 }
        };

        var lblLicTitle = new Label
        {
            Text = "Активные ключи",
            Font = new Font("Segoe UI", 11, FontStyle.Bold),
            ForeColor = Color.FromArgb(255, 165, 0),
            Location = new Point(20, 165), AutoSize = true
        };

        _grid = new DataGridView
        {
            Location = new Point(20, 195), Size = new Size(760, 310),
            BackgroundColor = Color.FromArgb(22, 33, 62), ForeColor = Color.White,
            GridColor = Color.FromArgb(15, 52, 96), BorderStyle = BorderStyle.None,
            RowHeadersVisible = false, AllowUserToAddRows = false,
            AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
            ReadOnly = true, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal,
            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            Font = new Font("Segoe UI", 9)
        };
        _grid.DefaultCellStyle.BackColor = Color.FromArgb(22, 33, 62);
        _grid.DefaultCellStyle.ForeColor = Color.White;
        _grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(15, 52, 96);
        _grid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(255, 165, 0);
        _grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(15, 52, 96);
        _grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(255, 165, 0);
        _grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9, FontStyle.Bold);
        _grid.EnableHeadersVisualStyles = false;
        _grid.Columns.Add("id", "ID");
        _grid.Columns.Add("key", "Ключ");
        _grid.Columns.Add("days", "Дни");
        _grid.Columns.Add("created", "Создан");
        _grid.Columns.Add("expires", "Истекает");
        _grid.Columns.Add("hwid", "HWID");
        _grid.Columns.Add("status", "Статус");
        _grid.Columns["id"].Width = 40;
        _grid.Columns["id"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        _grid.Columns["days"].Width = 45;
        _grid.Columns["days"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        _grid.Columns["status"].Width = 70;
        _grid.Columns["status"].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

        var btnRefresh = MakeBtn("Обновить", 20, Color.FromArgb(15, 52, 96));
        btnRefresh.Click += async (_, _) => await LoadLicensesAsync();

        var btnToggle = MakeBtn("Вкл/Выкл", 150, Color.FromArgb(39, 174, 96));
        btnToggle.Click += async (_, _) => await ActionOnSelectedAsync("toggle");

        var btnDelete = MakeBtn("Удалить", 280, Color.FromArgb(192, 57, 43));
        btnDelete.Click += async (_, _) => await DeleteSelectedAsync();

        var btnCopy = MakeBtn("Копировать ключ", 410, Color.FromArgb(15, 52, 96));
        btnCopy.Size = new Size(140, 32);
        btnCopy.Click += (_, _) => CopySelectedKey();

        _lblStatus = new Label
        {
            Text = "",
            Font = new Font("Segoe UI", 8),
            ForeColor = Color.LimeGreen,
            Location = new Point(20, 555), AutoSize = true,
            MaximumSize = new Size(760, 0)
        };

        Controls.AddRange([
            lblTitle, lblGen, lblDaysLabel, _sliderDays, _lblDaysValue, btnGenerate, _lblGeneratedKey,
            lblLicTitle, _grid,
            btnRefresh, btnToggle, btnDelete, btnCopy,
            _lblStatus
        ]);
    }

    private void SetStatus(string msg, Color color)
    {
        _lblStatus.ForeColor = color;
        _lblStatus.Text = msg;
    }

    // =================== API ===================

    private async Task<JsonElement?> ApiPostAsync(string action, Dictionary<string, string>? extra = null)
    {
        // Action and secret are set first, then the extra entries are copied in with the indexer,
        // so an extra key named "action" or "secret" replaces the built-in value.
        var data = new Dictionary<string, string>
        {
            ["action"] = action,
            ["secret"] = AdminSecret,
        };
        if (extra != null)
            foreach (var kv in extra)
                data[kv.Key] = kv.Value;

        var content = new FormUrlEncodedContent(data);
        var response = await Http.PostAsync(ApiUrl, content);
        // The body is read whatever the HTTP status. An error response whose body is JSON is still
        // parsed and handed back to the caller.
        var text = await response.Content.ReadAsStringAsync();

        if (string.IsNullOrWhiteSpace(text))
            throw new Exception($"Сервер вернул пустой ответ (HTTP {(int)response.StatusCode})");

        text = text.Trim();
        // Only bodies starting with { or [ after trimming are parsed. Anything else throws and
        // shows at most its first 200 characters: a 50-character HTML page appears in full, while
        // a 1000-character one is cut to 200.
        if (!text.StartsWith("{") && !text.StartsWith("["))
            throw new Exception("Сервер вернул не JSON: " + text[..Math.Min(200, text.Length)]);

        using var doc = JsonDocument.Parse(text);
        // Clone gives an element that outlives the JsonDocument, which the using declaration
        // disposes when the method returns.
        return doc.RootElement.Clone();
    }

    // =================== Actions ===================

    private async Task GenerateKeyAsync()
    {
        try
        {
            SetStatus("Генерация...", Color.Yellow);
            var result = await ApiPostAsync("generate",
                new Dictionary<string, string> { ["days"] = _sliderDays.Value.ToString() });

            if (result == null)
            {
                SetStatus("Ошибка: пустой ответ", Color.Red);
                return;
            }

            var root = result.Value;

            // An "error" property wins over "success". GetString throws if its value is not a JSON
            // string or null, which ends in the catch below.
            if (root.TryGetProperty("error", out var err))
            {
                SetStatus("Ошибка сервера: " + err.GetString(), Color.Red);
                return;
            }

            // Only the JSON literal true counts as success. A string such as "true" falls through
            // to the else branch, which prints the raw response.
            if (root.TryGetProperty("success", out var success) && success.ValueKind == JsonValueKind.True)
            {
                var key = root.TryGetProperty("key", out var k) ? k.GetString() ?? "" : "";
                _lblGeneratedKey.Text = key;
                // Clipboard.SetText rejects an empty string, so copying is skipped when the
                // response had no key.
                if (!string.IsNullOrEmpty(key))
                    Clipboard.SetText(key);
                SetStatus($"Ключ на {_sliderDays.Value} дн. создан и скопирован!", Color.LimeGreen);
                await LoadLicensesAsync();
            }
            else
            {
                SetStatus("Ошибка: неожиданный ответ — " + root.ToString(), Color.Red);
            }
        }
        catch (Exception ex)
        {
            // The message is the exception type name plus the inner exception's message when there
            // is one, otherwise the exception's own message.
            var message = ex.InnerException != null
                ? ex.GetType().Name + ": " + ex.InnerException.Message
                : ex.GetType().Name + ": " + ex.Message;
            SetStatus(message, Color.Red);
        }
    }

    private async Task LoadLicensesAsync()
    {
        try
        {
            SetStatus("Загрузка...", Color.Yellow);
            var result = await ApiPostAsync("list");

            // Rows are cleared once the request returns but before success is checked, so a failed
            // response leaves the grid empty.
            _grid.Rows.Clear();

            // GetProperty throws when "success" is missing and GetBoolean throws when it is not a
            // boolean. Both cases are reported by the catch.
            if (result == null || !result.Value.GetProperty("success").GetBoolean())
            {
                SetStatus("Ошибка загрузки", Color.Red);
                return;
            }

            foreach (var l in result.Value.GetProperty("licenses").EnumerateArray())
            {
                // Parsing through ToString accepts a JSON number or a numeric string, so 7 and "7"
                // both give 7.
                var id = int.Parse(l.GetProperty("id").ToString());
                var key = l.GetProperty("license_key").GetString() ?? "";
                var days = int.Parse(l.GetProperty("days").ToString());
                var created = l.GetProperty("created_at").GetString() ?? "—";
                // Parsing follows the current culture. A date that fails to parse is shown as the
                // raw server text.
                if (DateTime.TryParse(created, out var cd))
                    created = cd.ToString("dd.MM.yyyy");

                var expRaw = l.GetProperty("expires_at").ValueKind != JsonValueKind.Null
                    ? l.GetProperty("expires_at").GetString()
                    : null;
                var exp = expRaw is not null && DateTime.TryParse(expRaw, out var ed)
                    ? ed.ToString("dd.MM.yyyy") : "—";

                var hwid = l.GetProperty("hwid").ValueKind != JsonValueKind.Null
                    ? l.GetProperty("hwid").GetString()
                    : null;
                // The ellipsis is added even to short values: "ABC" becomes "ABC...".
                var hwidShort = hwid != null ? hwid[..Math.Min(12, hwid.Length)] + "..." : "—";

                // is_active must be a JSON string. A JSON number makes GetString throw, and the
                // whole load ends in the catch.
                var isActive = l.GetProperty("is_active").GetString() == "1";
                var expired = expRaw is not null &&
                              DateTime.TryParse(expRaw, out var dd) && dd < DateTime.UtcNow;
                var activated = l.GetProperty("activated_at").ValueKind != JsonValueKind.Null;
                // Precedence is disabled, then expired, then activated, then waiting: an inactive
                // key that has also expired shows "Выкл".
                var status = !isActive ? "Выкл" : expired ? "Истёк" : activated ? "Активен" : "Ожидает";

                var idx = _grid.Rows.Add(id, key, days, created, exp, hwidShort, status);
                _grid.Rows[idx].Cells["status"].Style.ForeColor =
                    status switch { "Активен" => Color.LimeGreen, "Выкл" => Color.Red, "Истёк" => Color.OrangeRed, _ => Color.Yellow };
            }

            SetStatus($"Загружено: {_grid.Rows.Count} ключей", Color.LimeGreen);
        }
        catch (Exception ex)
        {
            var message = ex.InnerException != null
                ? ex.GetType().Name + ": " + ex.InnerException.Message
                : ex.GetType().Name + ": " + ex.Message;
            SetStatus(message, Color.Red);
        }
    }

    private async Task ActionOnSelectedAsync(string action)
    {
        // Only the first selected row is used. With nothing selected the click does nothing and
        // shows no message.
        if (_grid.SelectedRows.Count == 0) return;
        var id = _grid.SelectedRows[0].Cells["id"].Value?.ToString() ?? "";
        try
        {
            // The response body is ignored. The reload that follows is what shows whether the
            // action took effect.
            await ApiPostAsync(action, new Dictionary<string, string> { ["id"] = id });
            await LoadLicensesAsync();
        }
        catch (Exception ex) { SetStatus("Ошибка: " + ex.Message, Color.Red); }
    }

    private async Task DeleteSelectedAsync()
    {
        if (_grid.SelectedRows.Count == 0) return;
        var id = _grid.SelectedRows[0].Cells["id"].Value?.ToString() ?? "";
        if (MessageBox.Show("Удалить ключ #" + id + "?", "Подтверждение",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        try
        {
            await ApiPostAsync("delete", new Dictionary<string, string> { ["id"] = id });
            await LoadLicensesAsync();
        }
        catch (Exception ex) { SetStatus("Ошибка: " + ex.Message, Color.Red); }
    }

    private void CopySelectedKey()
    {
        if (_grid.SelectedRows.Count == 0) return;
        var key = _grid.SelectedRows[0].Cells["key"].Value?.ToString();
        if (!string.IsNullOrEmpty(key))
        {
            Clipboard.SetText(key);
            SetStatus("Ключ скопирован!", Color.LimeGreen);
        }
    }
}
