/*
 * Exercises the shared Logger singleton: entries at each level, filtering by level, category, bot
 * name and time, statistics, the text, JSON and CSV exports, and saving to files when an error is
 * logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;
using static BraraVio.Logger;

namespace BraraVio.Tests
{
    public class LoggerTests
    {
        private readonly Logger _log = Logger.Instance;

        /// <summary>
        /// xUnit builds a new instance for every test, so the singleton's buffer is cleared before
        /// each one.
        /// </summary>
        public LoggerTests() => _log.Clear();

        [Fact]
        public void RecordsEntriesAndFiltersThem()
        {
            int raised = 0;
            Action<LogEntry> handler = _ => raised++;
            _log.OnNewLog += handler;
            try
            {
                _log.DebugMode = false;
                // With DebugMode off the Debug entry is dropped and raises no event; the count of
                // 3 below confirms it.
                _log.Debug("Core", "dropped");
                _log.DebugMode = true;
                _log.Debug("Core", "kept");
                _log.DebugMode = false;
                _log.Info("Net", "info", botName: "bot1");
                // The pause gives the warning a later timestamp than the info entry. The "since"
                // filter below then matches only the warning, taking the boundary entry itself as
                // included.
                Thread.Sleep(20);
                _log.Warning("Core", "warning", botName: "bot2");
            }
            finally { _log.OnNewLog -= handler; }

            Assert.Equal(3, raised);
            Assert.Equal(new[] { "kept", "info", "warning" }, _log.GetLogs().Select(l => l.Message));
            // A level filter keeps that level and higher ones: Info gives the info and warning
            // entries but not the debug one.
            Assert.Equal(new[] { "info", "warning" }, _log.GetLogs(LogLevel.Info).Select(l => l.Message));
            Assert.Equal(new[] { "kept", "warning" }, _log.GetLogs(category: "Core").Select(l => l.Message));
            Assert.Equal("info", Assert.Single(_log.GetLogs(botName: "bot1")).Message);
            Assert.Equal("warning", Assert.Single(_log.GetLogs(since: _log.GetLogs().Last().Timestamp)).Message);
            // GetRecentLogs(2) gives the last two entries, oldest first.
            Assert.Equal(new[] { "info", "warning" }, _log.GetRecentLogs(2).Select(l => l.Message));

            var stats = _log.GetStatistics();
            Assert.Equal((3, 1, 1, 1, 0), (stats["Total"], stats["Debug"], stats["Info"], stats["Warning"], stats["Error"]));

            _log.Clear();
            Assert.Empty(_log.GetLogs());
        }

        [Fact]
        public void ExportsTextJsonAndCsv()
        {
            // Quotes and a line break test the escaping in each export format.
            _log.Warning("Core", "say \"hi\"\r\nagain", "the details", "bot1");

            string text = _log.ExportToText();
            Assert.Contains("[Warning] Core", text);
            Assert.Contains("  Bot: bot1", text);
            Assert.Contains("  Details: the details", text);

            var json = JsonDocument.Parse(_log.ExportToJson()).RootElement[0];
            Assert.Equal("say \"hi\"\r\nagain", json.GetProperty("Message").GetString());
            Assert.Equal("bot1", json.GetProperty("BotName").GetString());

            var csv = _log.ExportToCsv().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, csv.Length);
            // Fields are quoted with inner quotes doubled, and the CRLF becomes a space. "say
            // "hi"\r\nagain" therefore turns into "say ""hi"" again", leaving a header plus one
            // row.
            Assert.EndsWith("\"Warning\",\"Core\",\"bot1\",\"say \"\"hi\"\" again\",\"the details\"", csv[1]);
        }

        [Fact]
        public void ErrorEntrySavesTheBufferToLogs()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            string message = "failure " + Guid.NewGuid();

            // Logging an Error writes the buffer to a log_*.txt file under the logs folder in the
            // base directory.
            _log.Error("Core", message);

            Assert.Contains(Directory.GetFiles(dir, "log_*.txt"), f => File.ReadAllText(f).Contains(message));
            // A named save goes into that same logs folder.
            _log.SaveToFile("named.txt");
            Assert.Contains(message, File.ReadAllText(Path.Combine(dir, "named.txt")));
        }
    }
}
