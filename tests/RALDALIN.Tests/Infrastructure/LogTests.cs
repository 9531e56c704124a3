using System;
using System.IO;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Log;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    public class LogTests
    {
        public LogTests()
        {
            // Logging reads the settings file, so it must exist before the first logger is
            // created.
            BaseInfoFile.Ensure();
        }

        private static string LogFile(string name)
        {
            // Relative trace paths resolve under a Log folder beside the test binaries.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", name);
        }

        [Fact]
        public void WriteLog_AppendsTheEntryToTheFileOfItsType()
        {
            // Log files are appended to across runs, so a unique marker keeps old entries from
            // matching.
            string marker = Guid.NewGuid().ToString("N");
            ILog log = LogHelper.GetLogger();
            log.Caption = "caption " + marker;
            log.Content.AppendNewLine("content {0}", marker);
            // A program's own name for an error type is written as Error, to the error file.
            log.WriteLog(LogType.Exceptions);

            string text = File.ReadAllText(LogFile("Error.txt"));
            Assert.Contains("Error >> caption " + marker, text);
            Assert.Contains("content " + marker, text);
        }

        [Fact]
        public void WriteLog_SkipsTypesAboveTheWritersTraceLevel()
        {
            string marker = Guid.NewGuid().ToString("N");
            ILog log = LogHelper.GetLogger();
            log.Caption = marker;
            // Debug is above the Information trace level configured for the writer, so nothing may
            // be written.
            log.WriteLog(LogType.Debug);

            string path = LogFile("Log.txt");
            // A log file that does not exist also counts as skipped.
            Assert.False(File.Exists(path) && File.ReadAllText(path).Contains(marker));
        }

        [Fact]
        public void TextWriter_MovesAFullFileToBackupAndStartsANewOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), "h004a-log-" + Guid.NewGuid().ToString("N"));
            // MaxSize 0 makes any existing file count as full, so the second write rotates the
            // first out. IsRelative false keeps the path as given.
            var trace = new TraceConfig { FilePath = Path.Combine(dir, "req.txt"), IsRelative = false, MaxSize = 0 };
            var writer = new RALDALIN.Client.Infrastructure.Log.TextWriter();

            writer.Write(new LogParams { Caption = "first" }, trace);
            writer.Write(new LogParams { Caption = "second" }, trace);

            // The backup goes to a Backup subfolder, named stem + yyyyMMdd + "_1", for example
            // "req" + yyyyMMdd + "_1.txt".
            string backup = Path.Combine(dir, "Backup", "req" + DateTime.Now.ToString("yyyyMMdd") + "_1.txt");
            Assert.Contains("first", File.ReadAllText(backup));
            string current = File.ReadAllText(trace.FilePath);
            Assert.Contains("second", current);
            Assert.DoesNotContain("first", current);
            Directory.Delete(dir, true);
        }
    }
}
