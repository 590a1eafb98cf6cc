/*
 * Tests the log viewer against a real log file written through the app's NLog setup. The fields
 * save the process-wide NLog configuration and Constants.REVIT_VERSION before the constructor sets
 * a unique version, so SetupLogger writes to a fresh folder. Each test writes records through
 * _logger and then has LogViewModel load the current log into its DataTable. Dispose finds the
 * file through the "file" target, puts back both saved values and deletes the folder.
 */
using brabedex.Services.Logging;
using brabedex.ViewModels;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace brabedex.Tests.Logs
{
    /// <summary>NLog's configuration and Constants.REVIT_VERSION are process-wide: run alone.</summary>
    [CollectionDefinition(nameof(LoggingCollection), DisableParallelization = true)]
    public class LoggingCollection { }

    /// <summary>
    /// The log viewer: records written through Utils.SetupLogger's configuration, read back by
    /// LoggerUtils and LogViewModel. A version of its own puts the log file in a folder of its own.
    /// </summary>
    [Collection(nameof(LoggingCollection))]
    public sealed class LogViewerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the values from before
        /// the test changed them.
        /// </summary>
        private readonly string _revitVersion = Constants.REVIT_VERSION;
        private readonly LoggingConfiguration _config = LogManager.Configuration;
        private readonly Logger _logger = LogManager.GetLogger(nameof(LogViewerTests));
        private readonly LogViewModel _vm = new();

        public LogViewerTests()
        {
            // The "N" format gives 32 hex digits without hyphens.
            Constants.REVIT_VERSION = "test-" + Guid.NewGuid().ToString("N");
            Utils.Utils.SetupLogger();
        }

        public void Dispose()
        {
            // The path is rendered while the test's configuration is still active, before it is
            // replaced below.
            var logFile = LogManager.Configuration.FindTargetByName<FileTarget>("file")
                .FileName.Render(LogEventInfo.CreateNullEvent());
            LogManager.Configuration = _config;
            Constants.REVIT_VERSION = _revitVersion;
            var logFolder = Path.GetDirectoryName(logFile);
            // The folder exists only if something was written to it.
            if (Directory.Exists(logFolder))
                Directory.Delete(logFolder, true);
        }

        /// <summary>
        /// Fails unless exactly one row carries the message.
        /// </summary>
        private DataRow Row(string message) =>
            Assert.Single(_vm.Data.Rows.Cast<DataRow>(), r => (string)r["Message"] == message);

        [Fact]
        public void CurrentLog_IsWrittenToTheFileAndShownWithDuplicatesMerged()
        {
            // Two warnings share a message but differ in properties, so the table should merge
            // them into one row.
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            _logger.WithProperty("cubsObjectId", first).WithProperty("type", "wall").Warn("No mapping");
            _logger.WithProperty("cubsObjectId", second).WithProperty("type", "slab").Warn("No mapping");
            _logger.Error(new InvalidOperationException("boom"), "DirectShape creation failed");

            _vm.LoadCurrentLog();

            // The label names the current log file, which holds the same records.
            Assert.True(File.Exists(_vm.SelectedFilePath));
            var fromFile = LoggerUtils.LoadLogFile(_vm.SelectedFilePath);
            // The file still holds each record on its own: two "No mapping" records against one
            // merged row.
            Assert.Equal(2, fromFile.Count(l => l.Message == "No mapping"));
            Assert.Equal("System.InvalidOperationException",
                Assert.Single(fromFile, l => l.Message == "DirectShape creation failed").Exception.Type);

            // One row per message, one column per property key, merged values one per line.
            var columns = _vm.Data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // The four fixed columns come first, then one column per property key.
            Assert.Equal(new[] { "Time", "Severity", "Message", "Exception", "cubsObjectId", "type" }, columns.Take(6));
            var merged = Row("No mapping");
            Assert.Equal("Warn", merged["Severity"]);
            Assert.Equal($"{first}\n{second}", merged["cubsObjectId"]);
            Assert.Equal("wall\nslab", merged["type"]);
            var failed = Row("DirectShape creation failed");
            Assert.StartsWith("System.InvalidOperationException: boom", (string)failed["Exception"]);
            // A record without a key shows an empty string in that column.
            Assert.Equal("", failed["type"]);
        }

        [Fact]
        public void LongMergedValues_AreCutAtTheThreshold_AndTheTableFollowsIt()
        {
            // Four records share one message and differ only in n.
            for (int i = 0; i < 4; i++)
                _logger.WithProperty("n", i).Info("Level created");
            _vm.LoadCurrentLog();

            // By default three values are shown and the rest folded: values 0 to 3 give
            // "0\n1\n2\n...4 rows".
            Assert.Equal("0\n1\n2\n...4 rows", Row("Level created")["n"]);

            _vm.DuplicateRowThreshold = 4;
            // With the threshold raised to 4 all four values show, and the table follows without
            // another LoadCurrentLog.
            Assert.Equal("0\n1\n2\n3", Row("Level created")["n"]);
        }

        [Fact]
        public void LoadLogFile_OneBadLineOrNoFile_GivesNoRecords()
        {
            // GetTempFileName creates an empty file and returns its path.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[] { "{ \"message\": \"fine\" }", "not json" });
                // A single bad line empties the whole result, the good record included.
                Assert.Empty(LoggerUtils.LoadLogFile(path));
            }
            finally
            {
                File.Delete(path);
            }
            // The file is gone by now, and a missing file also gives no records instead of
            // throwing.
            Assert.Empty(LoggerUtils.LoadLogFile(path));
        }
    }
}
