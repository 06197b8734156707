/*
 * Exercises the services behind the window through their own classes: named conversion settings,
 * watched folders and the conversion manager, moving sources after conversion with undo, the
 * history store, progress status parsing, Explorer menu registration, support bundle archives,
 * licensing, engine settings with the LibreOffice installer, quick-convert profiles and the UI
 * language. Several facts touch per-user state such as the registry, application data folders and
 * static settings, and then set values back or remove what they added. NewFolder is also used by
 * UpdateTests to get a fresh temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.Conversions.Engines;
using ObroTra.Diagnostics;
using ObroTra.ShellIntegration;
using ObroTra.UIComponents;
using Xunit;

namespace ObroTraConverter.Tests
{
    /// <summary>
    /// The services behind the window (jobs V1-V4, V6-V10), called through their own classes as
    /// the window calls them. home.runsettings gives the test host a temporary home folder, so the
    /// registry store and the special folders are not the machine's.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// Done is used as a finished row status and MoveAction as the AfterConverting choice that
        /// moves the source. Both are looked up by id.
        /// </summary>
        private static readonly string Done = StringResources.Lookup(2038898500);
        private static readonly string MoveAction = StringResources.Lookup(2038906608);

        /// <summary>
        /// Each call makes a new random folder under the temp path and does not delete it. The
        /// caller keeps it.
        /// </summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void NamedSettingsAreSavedListedLoadedAndDeleted()
        {
            var store = new ConversionSettingsStore(Path.Combine(NewFolder(), "settings.json"));
            var options = new ConversionDetail { ConvertToType = "docx", ImageResolution = 150, PdfSecurity = new SecurityInfo { EncryptUserPassword = "secret" } };

            // The name is saved with surrounding spaces. The assertions show it is listed trimmed
            // and that Get and Delete find it regardless of case.
            store.Save(" Scans ", options);
            store.SaveDefault(new ConversionDetail { ImageResolution = 300 });

            // GetNames lists only the named entry, not the default saved just before it.
            Assert.Equal(new[] { "Scans" }, store.GetNames());
            Assert.Equal(150, store.Get("scans").ImageResolution);
            // ConvertToType comes back null even though docx was saved, so a named setting does
            // not keep the target type. The password does come back, yet the file text does not
            // contain it, so it is not stored as plain text.
            Assert.Null(store.Get("scans").ConvertToType);
            Assert.Equal("secret", store.Get("scans").PdfSecurity.EncryptUserPassword);
            Assert.DoesNotContain("secret", File.ReadAllText(store.FilePath));
            // The default is readable both through Get with DefaultName and through GetDefault,
            // and ResetDefault removes it.
            Assert.Equal(300, store.Get(ConversionSettingsStore.DefaultName).ImageResolution);
            store.ResetDefault();
            Assert.Null(store.GetDefault());
            Assert.True(store.Delete("SCANS"));
            Assert.Empty(store.GetNames());

            // A file that can't be read is not overwritten by the next change.
            File.WriteAllText(store.FilePath, "{ broken");
            Assert.ThrowsAny<Exception>(() => store.Save("Scans", options));
            Assert.Equal("{ broken", File.ReadAllText(store.FilePath));
        }

        [Fact]
        public void WatchedFolderConvertsANewFileAndConvertNowWalksTheFolderFiles()
        {
            string watched = NewFolder();
            // started counts calls with a positive count, and finished is released on every other
            // call, so the test can wait for a run to end without polling.
            int started = 0;
            var finished = new SemaphoreSlim(0);
            var manager = new ConversionManager(delegate { }, count => { if (count > 0) Interlocked.Increment(ref started); else finished.Release(); });
            ConversionEntry entry = manager.CreateNewEntry();
            entry.ConversionSource = new ConversionSource { SourceType = ConversionSourceType.DIRECTORY_WATCH, SourcePaths = new List<string> { watched } };
            // A directory-watch source returns the folder itself for a file pattern, not the files
            // inside it.
            Assert.Equal(new[] { watched }, entry.ConversionSource.GetAllDirectoriesOrFiles("*.pdf"));
            entry.ConvertToDir = NewFolder();
            // TriggerOnCreation makes a new file in the watched folder start a run once the entry
            // is added to the manager.
            entry.TriggerOnCreation = true;
            // With a step after converting, ConvertOne passes over a path that is not a file.
            entry.ConversionDetail = new ConversionDetail { ConvertFromType = DocConversionAction.PDF_KEY, ConvertToType = "docx", AfterConverting = MoveAction, AfterConvertingFolder = NewFolder() };
            manager.AddConversion(entry);
            var rows = new WatchList();
            rows.AddRow(entry);
            // WatchList maps the entry to a row and back through the manager, and the same
            // instance must come back.
            Assert.Same(entry, rows.FindConversion(rows.FindRow(entry), manager));

            // Writing a .pdf into the watched folder is the creation event. Its content is only a
            // header line.
            File.WriteAllText(Path.Combine(watched, "a.pdf"), "%PDF-1.4");
            // The hidden body answers, nothing is written, and the run ends.
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));

            // A second manager loading from storage sees the entry, so AddConversion stored it.
            // Both managers then remove it, which is why the later LoadEntries finds none.
            var reloaded = new ConversionManager(delegate { }, delegate { });
            reloaded.LoadEntries();
            Assert.Equal(watched, reloaded.GetConversions().Single().ConversionSource.GetSingleDir());
            reloaded.RemoveConversion(reloaded.GetConversions()[0]);
            manager.RemoveConversion(entry);

            var progress = new RecordingProgress();
            // The removed entry can still be run by hand. It reports once, and the manager's
            // callback sees a second start, bringing started to 2.
            entry.TriggerConversionAsync(progress);
            Assert.True(progress.Completed.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(2, started);
            Assert.Single(progress.Reported);
            manager.LoadEntries();
            Assert.Empty(manager.GetConversions());
            // A stored JSON null, as an interrupted write leaves it, reads as no entries.
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.Lookup(2038909646), StringResources.Lookup(2038909665)), "null");
            manager.LoadEntries();
            Assert.Empty(manager.GetConversions());

            // An edited entry that replaces a watched one stops the old one's watching.
            var replaced = new WatchProbe { ConversionSource = entry.ConversionSource };
            manager.AddConversion(replaced);
            manager.ReplaceConversion(entry, 0);
            Assert.False(replaced.Watching);
            manager.RemoveConversion(entry);
        }

        [Fact]
        public void MovingTheSourceAfterConvertingIsShownAndUndoneOnce()
        {
            string folder = NewFolder(), source = Path.Combine(folder, "a.docx"), output = Path.Combine(folder, "a.pdf");
            File.WriteAllText(source, "a");
            File.WriteAllText(output, "b");
            var options = new ConversionDetail { AfterConverting = MoveAction, AfterConvertingFolder = Path.Combine(folder, "originals") };

            // Handle applies the after-converting step, here a move into originals, and returns an
            // undo record. The note it gives is shown if the first assertion fails.
            UndoRecord undo = SourceFiles.Handle(source, options, new[] { output }, out string note);
            var row = new HistoryRow(source, output, Done);
            row.SetUndo(undo);

            Assert.True(File.Exists(Path.Combine(folder, "originals", "a.docx")) && !File.Exists(source), note);
            Assert.True(row.CanUndo);
            // The first Undo returns null and puts the source back. A second call returns non-null
            // because the move was already undone, so undo works once.
            Assert.Null(undo.Undo());
            Assert.True(File.Exists(source));
            Assert.NotNull(undo.Undo());
        }

        [Fact]
        public void HistoryIsRecordedReloadedPrunedAndCleared()
        {
            string path = Path.Combine(NewFolder(), "history.db");
            var store = new HistoryStore(path);
            var session = new ConversionSession("s1", DateTime.Now, ConversionSession.FromConvertFiles);
            // An old conversion whose output a recent one converted on, and an old one alone.
            var old = new HistoryRow("r1", "s1", "a.docx", "a.pdf", Done, DateTime.Now.AddDays(-2));
            var recent = new HistoryRow("r2", "s1", "a.pdf", "a.png", Done, DateTime.Now.AddHours(-1));
            var alone = new HistoryRow("r3", "s1", "b.docx", "b.pdf", StringResources.Lookup(2038897581), DateTime.Now.AddDays(-2));
            var today = new HistoryRow("r4", "s1", "c.docx", "c.pdf", Done, DateTime.Now.AddHours(-20));
            store.Save(session);
            foreach (HistoryRow row in new[] { old, recent, alone, today })
                store.Save(row);
            // Flush makes the saved session and rows reach the file before a separate store reads
            // it.
            store.Flush();

            SessionHistory history = new HistoryStore(path).Load();

            Assert.Equal("s1", history.GetSessions().Single().Id);
            // Rows come back oldest first. r1 stays though two days old, because r2 later
            // converted its output a.pdf. r3, two days old with an error status and nothing after
            // it, is not loaded.
            Assert.Equal(new[] { "r1", "r4", "r2" }, history.GetHistoryRows().Select(r => r.Id));
            Assert.True(history.GetHistoryRows()[2].IsDone);
            // The status given to r3 is classified as an error outcome.
            Assert.Equal(ConversionHistory.ConversionOutcome.Error, alone.Outcome);
            store.Clear();
            Assert.Empty(new HistoryStore(path).Load().GetHistoryRows());

            // A timed append that fails keeps its line, and the next save writes both.
            Directory.CreateDirectory(path);
            store.Save(today);
            Thread.Sleep(2500);
            Directory.Delete(path);
            store.Save(recent);
            Thread.Sleep(2500);
            Assert.Equal(2, new HistoryStore(path).Load().GetHistoryRows().Count);
        }

        [Fact]
        public void ProgressStatusesAreReadAndARetryResetsAFinishedRow()
        {
            var row = new HistoryRow("a.docx", "a.pdf", StringResources.Lookup(2038896543)) { Took = TimeSpan.FromSeconds(3) };
            // Page 3 of 4 reads as the current source with 3 / 4 = 0.75. The percent status with
            // 40 reads as 0.4.
            row.Status = string.Format(DocConversionAction.ConvertingPageStatus, 3, 4);

            Assert.Equal(ConversionHistory.SourceKind.Current, ConversionHistory.ParseSourceKind(row.Status));
            Assert.Equal(0.75, ConversionHistory.ParsePercent(row.Status));
            Assert.Equal(0.4, ConversionHistory.ParsePercent(string.Format(DocConversionAction.ConvertingPercentStatus, 40)));
            // A finished status gives no progress text.
            Assert.Null(ConversionHistory.FormatProgress(Done));
            row.Status = DocConversionAction.CancelledStatus;
            Assert.True(row.IsFailed);
            // A retry status puts the row back to converting and clears the three seconds set in
            // Took when it was created.
            row.Status = string.Format(DocConversionAction.ConvertingAgainStatus, 1, 3);
            Assert.True(row.IsConverting);
            Assert.Null(row.Took);
        }

        [Fact]
        public void ExplorerMenuSettingsAreKeptAndTheMenuIsRewrittenOnlyWhenChanged()
        {
            var settings = ExplorerMenuSettings.Load();
            settings.Preset = "Scans";
            settings.Save();
            // A fresh Load reads back the preset saved here.
            Assert.Equal("Scans", ExplorerMenuSettings.Load().Preset);

            const string exe = "/opt/app/ObroTraConverter.exe";
            // The first call writes the menu and a stamp built from the exe path and the version.
            ExplorerContextMenu.RegisterIfChanged(exe, "1.0", settings, true);
            // A menu key that a write clears first: with nothing changed, nothing is written.
            string menu = @"Software\Classes\SystemFileAssociations\Convert to " + ExplorerContextMenu.Slug(DocConversionAction.GetAllTypes()[0]);
            Registry.CurrentUser.CreateSubKey(menu).Close();
            // With the same exe, version and settings, the key created by hand survives, so
            // nothing was rewritten.
            ExplorerContextMenu.RegisterIfChanged(exe, "1.0", settings, true);
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(menu));

            settings.Enabled = false;
            // Turning the menu off changes the settings, so this call rewrites them: the menu key
            // is gone, and the stamp begins with the exe path and version joined by a bar.
            ExplorerContextMenu.RegisterIfChanged(exe, "1.0", settings, true);
            Assert.Null(Registry.CurrentUser.OpenSubKey(menu));
            using (RegistryKey written = Registry.CurrentUser.OpenSubKey(@"Software\AlriNor\ZendaZa"))
                Assert.StartsWith(exe + "|1.0", written.GetValue("ExplorerMenuStamp") as string);

            // Removing the menu, as the unregister switch does, drops the stamp too.
            ExplorerContextMenu.Unregister();
            using (RegistryKey written = Registry.CurrentUser.OpenSubKey(@"Software\AlriNor\ZendaZa"))
                Assert.Null(written.GetValue("ExplorerMenuStamp"));
        }

        [Fact]
        public void BugReportArchiveHoldsItsPartsAndWithoutMapiTheSendIsUnavailable()
        {
            string folder = NewFolder(), document = Path.Combine(folder, "a.docx");
            File.WriteAllText(document, "a");
            // The options carry a fresh report id as key name, a salt, raw bytes, one round, the
            // enabled flag and the file list. The document in that list goes into the archive
            // beside the generated parts.
            var options = new CipherOptions();
            options.SetKeyName(SupportBundle.CreateReportId());
            options.SetSalt("someone@example.com");
            options.SetRawBytes(new byte[] { 1, 2 });
            options.SetRounds(1);
            options.SetEnabled(true);
            options.GetEntries().Add(document);

            string archive = SupportBundle.CreateReportArchive(options, folder, options.GetEntries(), SupportBundle.BuildSupportReport());

            using (ZipArchive zip = ZipFile.OpenRead(archive))
                Assert.Equal(new[] { "user_data.json", "大文件/转换文档.log", "大文件/a.docx", "运行环境与转换器设置.txt", "支持包说明.txt" }, zip.Entries.Select(e => e.FullName));
            // A local path in a JSON value is replaced by a fixed placeholder, keeping the key and
            // quoting.
            Assert.Equal("{\"sourcePath\": \"<本机路径已隐藏>\"}", SupportBundle.ScrubSensitiveText("{\"sourcePath\": \"/home/someone/a.docx\"}"));
            // With MAPI unavailable on the test host, SendAsync completes with Unavailable rather
            // than throwing. .Result waits for it.
            Assert.Equal(MailResult.Unavailable, MapiMail.SendAsync("support", "subject", SupportBundle.BuildReadme(options), new[] { archive }).Result);
        }

        [Fact]
        public void LicenceIsLockedAndNothingPassesTheCheck()
        {
            var manager = LicenseManager.CreateDefault();

            Assert.Equal(ActionKind.Locked, manager.GetLicense().GetStatus());
            // A made-up token is refused, and TryActivate gives an error message.
            Assert.False(manager.TryActivate("eyJhbGciOiJFUzI1NiJ9.e30.AAAA", out string error));
            Assert.NotNull(error);
            // Even after the token is passed straight to the store's bnf, the status is not
            // Unlocked.
            manager.GetStore().bnf("eyJhbGciOiJFUzI1NiJ9.e30.AAAA", DateTime.UtcNow);
            Assert.NotEqual(ActionKind.Unlocked, manager.GetLicense().GetStatus());
            // ConvertFile with a token and this machine's id gives an inactive result.
            Assert.False(new ResourceFactory().ConvertFile("token", LicenseTokens.GetMachineId()).IsActive);
            manager.ReleaseLicense();
            Assert.Null(manager.GetStore().eya().bng);
            Assert.False(DocConversionAction.IsLiced());
        }

        [Fact]
        public void EngineSettingsAreKeptAndTheLibreOfficeInstallerFailsFindsAndRemoves()
        {
            // These settings are static and kept for the user, so the test sets them, checks them,
            // and then sets known values again below.
            ConversionSettings.SetEdition(LicenseKind.Custom);
            ConversionSettings.SetEngineChoice(ComboKey.Pdf, EngineChoice.Internal);
            ConversionSettings.SetMaxThreads(9);
            ConversionSettings.SetCustomPath(" /nowhere/soffice ");
            Assert.Equal(EngineChoice.Internal, ConversionSettings.ResolveEngine(ComboKey.Pdf));
            // Only Pdf was set to Internal, and Words resolves to Free.
            Assert.Equal(EngineChoice.Free, ConversionSettings.ResolveEngine(ComboKey.Words));
            // Nine threads read back as five, so the count is capped at five.
            Assert.Equal(5, ConversionSettings.GetMaxThreads());
            // The custom path comes back trimmed.
            Assert.Equal("/nowhere/soffice", ConversionSettings.GetCustomPath());
            ConversionSettings.SetEdition(LicenseKind.Internal);
            ConversionSettings.SetEngineChoice(ComboKey.Pdf, EngineChoice.Free);
            ConversionSettings.SetMaxThreads(3);
            ConversionSettings.SetCustomPath(string.Empty);

            var events = new List<LibreOfficeInstaller.InstallEventKind>();
            // SyncProgress records each event on the calling thread, so events is complete once
            // the task has ended. The install ends with a WebException wrapped in an
            // AggregateException, after a single Started event.
            Task<string> install = LibreOfficeInstaller.InstallAsync(new SyncProgress(p => events.Add(p.GetKind())), CancellationToken.None, null);
            Assert.IsType<System.Net.WebException>(Assert.Throws<AggregateException>(() => install.Wait()).InnerException);
            Assert.Equal(LibreOfficeInstaller.InstallEventKind.Started, Assert.Single(events));

            // A file at this path under local application data is found both by the installer and
            // by LibreOffice.Find. Remove deletes it, after which InstalledSoffice gives null.
            string soffice = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringResources.Lookup(2038909646), "LibreOffice", "program", "soffice");
            Directory.CreateDirectory(Path.GetDirectoryName(soffice));
            File.WriteAllText(soffice, "#!/bin/sh");
            Assert.Equal(soffice, LibreOfficeInstaller.InstalledSoffice());
            Assert.Equal(soffice, LibreOffice.Find());
            LibreOfficeInstaller.Remove();
            Assert.Null(LibreOfficeInstaller.InstalledSoffice());
        }

        [Fact]
        public void QuickConvertProfilesAreAddedEditedRemovedAndKept()
        {
            // changes counts Changed events. Setting Enabled, Add, Save and Remove make four in
            // all.
            int changes = 0;
            EventHandler changed = (s, e) => changes++;
            QuickConverts.Changed += changed;
            QuickConverts.Enabled = true;
            // Add takes a function from a number to a display name.
            QuickConvertProfile profile = QuickConverts.Add(n => "Profile " + n);
            // Copy gives an independent profile: adding png to the copy leaves the original with
            // one format. Save stores the copy under the same Id.
            QuickConvertProfile edited = profile.Copy();
            edited.Formats.Add("png");
            edited.PreserveFolders = true;
            QuickConverts.Save(edited);

            QuickConvertProfile kept = QuickConverts.All.Single(p => p.Id == profile.Id);
            Assert.True(QuickConverts.Enabled);
            // A new profile starts with one format, the looked-up type string, and the saved copy
            // has png after it.
            Assert.Equal(new[] { StringResources.Lookup(2038895520), "png" }, kept.Formats);
            Assert.Single(profile.Formats);
            Assert.True(kept.PreserveFolders && kept.Enabled);
            // The new profile's colour is one of those in Colours.
            Assert.Contains(kept.Colour, QuickConverts.Colours);
            QuickConverts.Remove(profile.Id);
            QuickConverts.Changed -= changed;
            Assert.DoesNotContain(QuickConverts.All, p => p.Id == profile.Id);
            Assert.Equal(4, changes);
        }

        [Fact]
        public void LanguageIsListedSavedAndAppliedAtStart()
        {
            Assert.Contains(Localizer.languages, l => l.Code == "en");
            // An unknown code is saved as given, but applying it leaves English as the current
            // language.
            Localizer.SaveLanguage("xx");
            Assert.Equal("xx", Localizer.GetSavedLanguage());
            Localizer.SetLanguage(Localizer.GetSavedLanguage());
            Assert.Equal("en", Localizer.GetCurrentLanguage().Code);
            // The saved choice is set back to empty for other tests.
            Localizer.SaveLanguage(string.Empty);
        }

        /// <summary>
        /// Reads the fileWatchers of ConversionEntry. Watching is true only if at least one watcher
        /// still raises events, and false when the list is null.
        /// </summary>
        private sealed class WatchProbe : ConversionEntry
        {
            public bool Watching => fileWatchers?.Any(w => w.EnableRaisingEvents) == true;
        }

        /// <summary>Reports on the caller's thread, unlike Progress, which posts.</summary>
        private sealed class SyncProgress : IProgress<LibreOfficeInstaller.InstallProgress>
        {
            private readonly Action<LibreOfficeInstaller.InstallProgress> report;

            public SyncProgress(Action<LibreOfficeInstaller.InstallProgress> report)
            {
                this.report = report;
            }

            public void Report(LibreOfficeInstaller.InstallProgress value) => report(value);
        }
    }
}
