/*
 * Keeps a single process-wide, in-memory buffer of log entries capped at 10,000, with filtered
 * queries, per-level counts, and export to text, JSON or CSV. Log builds an entry, appends it
 * under a lock, then raises OnNewLog outside the lock. For Error or Critical it also writes the
 * text export to a timestamped file in a logs folder under the application's base directory. The
 * readers GetLogs, GetRecentLogs and GetStatistics take the same lock and return separate results.
 * The export methods, which fall back to GetLogs, therefore work on their own list rather than the
 * live buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace BraraVio
{
    /// <summary>
    /// Расширенная система логирования с экспортом и уровнями
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Lazy with its default mode creates the instance once, even when several threads read
        /// Instance for the first time at the same moment.
        /// </summary>
        private static readonly Lazy<Logger> _instance = new Lazy<Logger>(() => new Logger());
        private readonly List<LogEntry> _logs = new List<LogEntry>();
        /// <summary>
        /// Guards _logs, and every method that reads or changes the list goes through this lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _logDirectory;
        /// <summary>
        /// Only decides whether Debug-level calls are stored, and switching it off leaves Debug
        /// entries already in the buffer in place.
        /// </summary>
        private bool _debugMode = false;

        public static Logger Instance => _instance.Value;
        public event Action<LogEntry> OnNewLog;

        public bool DebugMode
        {
            get => _debugMode;
            set => _debugMode = value;
        }

        /// <summary>
        /// Private, so the only instance is the one reached through Instance. CreateDirectory does
        /// nothing if the folder already exists, so later runs reuse it.
        /// </summary>
        private Logger()
        {
            _logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            Directory.CreateDirectory(_logDirectory);
        }

        public void Log(LogLevel level, string category, string message, string details = null, string botName = null)
        {
            // Пропускаем Debug если не в режиме отладки
            if (level == LogLevel.Debug && !_debugMode)
                return;

            var entry = new LogEntry
            {
                Timestamp = DateTime.Now,
                Level = level,
                Category = category,
                Message = message,
                Details = details,
                BotName = botName
            };

            lock (_lock)
            {
                _logs.Add(entry);
                // Trims after adding, so the buffer never holds more than 10,000 entries, and the
                // 10,001st entry evicts the oldest one at index 0.
                if (_logs.Count > 10000)
                    _logs.RemoveAt(0);
            }

            // Raised after the lock is released, so a slow handler does not block other threads
            // that log or read. Handlers run on the calling thread, and an exception from one
            // leaves Log before the file save.
            OnNewLog?.Invoke(entry);

            // Авто-сохранение критических ошибок
            if (level == LogLevel.Critical || level == LogLevel.Error)
            {
                // Every Error or Critical entry writes the whole buffer to a new file. Two such
                // entries within the same second write to the same file name, and the later write
                // overwrites the earlier one. Write failures are ignored here, so a failed save
                // does not propagate into Log.
                try
                {
                    SaveToFile();
                }
                catch { }
            }
        }

        public void Debug(string category, string message, string details = null, string botName = null) =>
            Log(LogLevel.Debug, category, message, details, botName);

        public void Info(string category, string message, string details = null, string botName = null) =>
            Log(LogLevel.Info, category, message, details, botName);

        public void Warning(string category, string message, string details = null, string botName = null) =>
            Log(LogLevel.Warning, category, message, details, botName);

        public void Error(string category, string message, string details = null, string botName = null) =>
            Log(LogLevel.Error, category, message, details, botName);

        public void Critical(string category, string message, string details = null, string botName = null) =>
            Log(LogLevel.Critical, category, message, details, botName);

        /// <summary>
        /// Получить логи с фильтрацией
        /// </summary>
        public List<LogEntry> GetLogs(LogLevel? minLevel = null, string category = null, string botName = null, DateTime? since = null)
        {
            lock (_lock)
            {
                // Filters combine with AND, and a null filter is skipped. minLevel compares the
                // numeric enum values, so Warning keeps Warning, Error and Critical. An entry
                // whose Timestamp equals since is kept.
                return _logs.Where(log =>
                {
                    if (minLevel.HasValue && log.Level < minLevel.Value) return false;
                    if (category != null && log.Category != category) return false;
                    if (botName != null && log.BotName != botName) return false;
                    if (since.HasValue && log.Timestamp < since.Value) return false;
                    return true;
                }).ToList();
            }
        }

        /// <summary>
        /// Получить последние N записей
        /// </summary>
        public List<LogEntry> GetRecentLogs(int count = 100)
        {
            lock (_lock)
            {
                // A count of zero or less gives an empty list, and a count above the buffer size
                // returns every entry.
                return _logs.TakeLast(count).ToList();
            }
        }

        /// <summary>
        /// Очистить все логи
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _logs.Clear();
            }
        }

        /// <summary>
        /// Экспорт логов в текстовый формат
        /// </summary>
        public string ExportToText(List<LogEntry> logs = null)
        {
            // Without an argument, every buffered entry is exported.
            logs ??= GetLogs();
            var sb = new StringBuilder();

            sb.AppendLine("═══════════════════════════════════════════════════════════════");
            sb.AppendLine($"  LOGS EXPORT — {DateTime.Now:dd.MM.yyyy HH:mm:ss}");
            sb.AppendLine("═══════════════════════════════════════════════════════════════");
            sb.AppendLine();

            foreach (var log in logs)
            {
                // Entries show only the time of day, so entries from different days look alike.
                // Only the header carries the date, and that is the export moment.
                sb.AppendLine($"[{log.Timestamp:HH:mm:ss}] [{log.Level}] {log.Category}");
                if (!string.IsNullOrEmpty(log.BotName))
                    sb.AppendLine($"  Bot: {log.BotName}");
                sb.AppendLine($"  {log.Message}");
                if (!string.IsNullOrEmpty(log.Details))
                    sb.AppendLine($"  Details: {log.Details}");
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Экспорт логов в JSON
        /// </summary>
        public string ExportToJson(List<LogEntry> logs = null)
        {
            logs ??= GetLogs();
            // System.Text.Json writes Level as its number by default, for example 3 for Error, not
            // as its name.
            return JsonSerializer.Serialize(logs, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }

        /// <summary>
        /// Экспорт логов в CSV
        /// </summary>
        public string ExportToCsv(List<LogEntry> logs = null)
        {
            logs ??= GetLogs();
            var sb = new StringBuilder();

            sb.AppendLine("Timestamp,Level,Category,BotName,Message,Details");
            foreach (var log in logs)
            {
                // Every field is quoted, and a null Category, BotName or Details becomes an empty
                // field.
                sb.AppendLine($"\"{log.Timestamp:yyyy-MM-dd HH:mm:ss}\",\"{log.Level}\",\"{EscapeCsv(log.Category ?? "")}\",\"{EscapeCsv(log.BotName ?? "")}\",\"{EscapeCsv(log.Message)}\",\"{EscapeCsv(log.Details ?? "")}\"");
            }

            return sb.ToString();
        }

        private string EscapeCsv(string value)
        {
            // Doubles quotes and flattens line breaks so each entry stays on one CSV row, for
            // example a"b\r\nc becomes a""b c.
            return value.Replace("\"", "\"\"").Replace("\n", " ").Replace("\r", "");
        }

        /// <summary>
        /// Сохранить логи в файл
        /// </summary>
        public void SaveToFile(string filename = null)
        {
            filename ??= $"log_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt";
            var path = Path.Combine(_logDirectory, filename);
            File.WriteAllText(path, ExportToText());
        }

        /// <summary>
        /// Получить статистику логов
        /// </summary>
        public Dictionary<string, int> GetStatistics()
        {
            lock (_lock)
            {
                // Every count is taken under one lock, so the numbers come from the same state of
                // the buffer.
                return new Dictionary<string, int>
                {
                    ["Total"] = _logs.Count,
                    ["Debug"] = _logs.Count(l => l.Level == LogLevel.Debug),
                    ["Info"] = _logs.Count(l => l.Level == LogLevel.Info),
                    ["Warning"] = _logs.Count(l => l.Level == LogLevel.Warning),
                    ["Error"] = _logs.Count(l => l.Level == LogLevel.Error),
                    ["Critical"] = _logs.Count(l => l.Level == LogLevel.Critical)
                };
            }
        }

        /// <summary>
        /// GetLogs relies on these numeric values when it filters by minLevel.
        /// </summary>
        public enum LogLevel
        {
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3,
            Critical = 4
        }

        public class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public LogLevel Level { get; set; }
            /// <summary>
            /// Category and Message start as empty strings, while Details and BotName stay null
            /// unless set. The exports treat a null or empty value as absent.
            /// </summary>
            public string Category { get; set; } = "";
            public string Message { get; set; } = "";
            public string Details { get; set; }
            public string BotName { get; set; }
        }
    }
}
