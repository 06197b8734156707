/*
 * Unit tests for the window's logic: search ranking, clipboard formatting, history filing, update
 * state at start, folder walking and the conversion log. Each test builds its own input, calls one
 * component through its public members and asserts on the result or on counted events. The update
 * test changes shared settings, and the log test writes a store under a fresh temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObroTra.UIComponents;
using Xunit;

namespace ObroTraConverter.Tests
{
    /// <summary>
    /// The logic below the window (issues 5 and 11): the ranked search of SearchComboBox, the
    /// clipboard text of a history row, how the history window files a row, the update state at
    /// start, the folder walk behind added files and the conversion log behind the history window.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void SearchRanksExactThenPrefixThenWordThenAnywhere()
        {
            // Each name except Word contains pdf, so only Word is filtered out; My pdf and Adobe
            // PDF/A both match at a word start.
            var names = new List<string> { "Adobe PDF/A", "my pdf", "PDF", "PDF (image)", "Spdf", "Word" };
            Assert.Equal(new[] { "PDF", "PDF (image)", "Adobe PDF/A", "my pdf", "Spdf" }, SearchMatcher.FilterAndRank(names, n => n, "pdf"));
            // A query of only whitespace returns the list unchanged and in its input order.
            Assert.Equal(names, SearchMatcher.FilterAndRank(names, n => n, " "));
        }

        [Fact]
        public void ClipboardTextHoldsTheRowsParts()
        {
            var row = new HistoryRow(@"C:\in\a.docx", @"C:\out\a.pdf", "x");
            string text = ClipboardFormatter.Format(row);
            Assert.StartsWith(@"C:\in\a.docx" + Environment.NewLine + @"C:\out\a.pdf" + Environment.NewLine, text);
            // The timestamp is checked with the row's own When, so the test does not depend on the
            // clock.
            Assert.Contains(row.When.ToString("yyyy-MM-dd HH:mm:ss"), text);
        }

        [Fact]
        public void HistoryRowsAreFiledByTheirResult()
        {
            var clean = new HistoryRow("a.docx", "a.pdf", StringResources.Lookup(2038898500));
            // This row has the same status as the clean one, so setting FreeFailure alone moves it
            // to Changes.
            var warned = new HistoryRow("b.docx", "b.pdf", StringResources.Lookup(2038898500)) { FreeFailure = "x" };
            var skipped = new HistoryRow("c.docx", "c.pdf", StringResources.Lookup(2038897581));
            Assert.Equal(new[] { ConversionHistory.ConversionOutcome.History, ConversionHistory.ConversionOutcome.Changes, ConversionHistory.ConversionOutcome.Skips },
                new[] { clean.Action, warned.Action, skipped.Action });
        }

        [Fact]
        public void UpdateServiceReportsTheSavedStateAtStart()
        {
            // The saved setting is changed before Initialize, which is expected to raise
            // StateChanged exactly once.
            UpdateService.GetSettings().Enabled = false;
            int changes = 0;
            UpdateService.AddStateChanged((s, e) => changes++);
            UpdateService.Initialize();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ADriveRootIsWalked()
        {
            string found = null, root = Path.GetPathRoot(Path.GetTempPath());
            // The callback records the folder it is given, and the test expects that folder to
            // equal the drive root itself.
            FileCollector.CollectFiles(new[] { root }, true, (file, folder) => { found = folder; return false; }, System.Threading.CancellationToken.None);
            Assert.Equal(root, found);
        }

        [Fact]
        public void LogRecordsStatusPerSessionAndClears()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "history.db");
            var log = new ConversionLog(new HistoryStore(path));
            int changes = 0;
            log.AddChanged((s, e) => changes++);
            ConversionSession session = log.StartSession(ConversionSession.FromQuickConvert);
            log.RecordStatus("a.docx", "a.pdf", "one", session.Id);
            // A second status for the same input and output pair replaces the first one instead of
            // adding a row.
            log.RecordStatus("a.docx", "a.pdf", "two", session.Id);
            Assert.Single(log.GetRows());
            Assert.Equal("two", log.FindRow("a.docx", "a.pdf").Status);
            Assert.Same(session, log.FindSession(session.Id));
            log.GetHistoryStore().Flush();
            // A new log over the flushed file sees the row, so it was saved to disk.
            Assert.Single(new ConversionLog(new HistoryStore(path)).GetRows());
            log.ClearAll();
            Assert.Empty(log.GetRows());
            Assert.Empty(log.GetSessions());
            // The recordings and the clear together must raise Changed at least three times.
            Assert.True(changes >= 3);
        }
    }
}
