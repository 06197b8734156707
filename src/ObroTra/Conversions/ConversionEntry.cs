/*
 * Describes one conversion (what to watch, which formats, where output goes) and runs it.
 * StartWatching attaches file system watchers whose events call TriggerConversion, and
 * TriggerConversionAsync walks every file of the source on a new thread. Both paths end in
 * ConvertOne, which picks the options for the run, computes the output path through SaveFolderFor
 * and drives a DocConversionAction. The thread static CurrentSession carries the entry's SessionId
 * into the conversion and is restored afterwards. A static counter shared by all entries tracks
 * running conversions and reports the total through the count callback.
 */
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Utils;

using log4net;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ObroTra.Conversions
{
    [Serializable]
    public class ConversionEntry
    {
        private readonly static ILog logger = LogManager.GetLogger(typeof(ConversionEntry));

        [NonSerialized]
        protected List<FileSystemWatcher> fileWatchers;

        public bool Enabled { get; set; } = true;

        // Keep the folder structure of files found in subdirectories inside the target.
        public bool PreserveFolders { get; set; } = true;

        [NonSerialized, JsonIgnore]
        public Dictionary<string, string> SourceRoots = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        [NonSerialized]
        private ConversionManager.ConversionUpdateHandler convUpdate;

        [NonSerialized]
        private ConversionManager.ConversionCountHandler convCountUpdate;

        // Unlicensed use: the options every conversion starts from.
        public static Func<ConversionDetail> FreeOptions;

        // Id of the conversion the current thread is working on, for session scoped files. A
        // thread local instead of a plain static, so parallel conversions keep their own.
        [ThreadStatic]
        internal static string CurrentSession;

        /// <summary>
        /// Read only by StopConverting, which skips aborting while this is false.
        /// </summary>
        private volatile bool runningOnce;

        [NonSerialized]
        private static int currentConversionCount = 0;

        /// <summary>
        /// Used when loading from JSON; this instance has no callbacks until the manager starts it.
        /// </summary>
        public ConversionEntry() 
        {
            ConversionDetail = new ConversionDetail();
        }

        public ConversionEntry(
            ConversionManager.ConversionUpdateHandler convUpdate,
            ConversionManager.ConversionCountHandler convCountUpdate) 
        {
            ConversionDetail = new ConversionDetail();
            this.convCountUpdate = convCountUpdate;
            this.convUpdate = convUpdate;
        }

        public string ConvertFromDir { get; set; }

        public string Name { get; set; }

        public ConversionSource ConversionSource { get; set; }

        public string ConvertToDir { get; set; }

        public bool TriggerOnCreation { get; set; }

        public bool TriggerOnModification { get; set; }

        public ConversionDetail ConversionDetail { get; set; }

        // The "keep copies" option: true saves under a name that does not exist yet instead
        // of replacing existing converted files.
        [JsonIgnore]
        public bool KeepExistingFiles { get; set; }

        // Put converted files next to their source files instead of in the fixed target
        // directory.
        public bool SaveBesideSource { get; set; }

        // The options for one run: a copy of the entry's options, or without a licence the
        // free options built for the entry's source and target types.
        private ConversionDetail OptionsForThisRun()
        {
            // With a licence, or with no free options set, the run gets a clone, so setting
            // SaveFilenameFormat later does not touch the stored options.
            if (FreeOptions == null || DocConversionAction.IsLiced())
                return ConversionDetail.Clone();

            // The factory builds options for the entry's source and target types on top of the
            // free options; if it returns null, the clone is used instead.
            ConversionDetail options =
                ConversionFactory.BuildDetail(ConversionDetail.ConvertFromType, ConversionDetail.ConvertToType, FreeOptions()) ?? ConversionDetail.Clone();
            // Forces the same after-converting value that ConvertOne compares against, and clears
            // its folder.
            options.AfterConverting = Constants.NoAction;
            options.AfterConvertingFolder = string.Empty;
            return options;
        }

        // Default name for a new conversion: source folder name plus the target format.
        public static string DefaultName(ConversionEntry entry)
        {
            // Example: C:\Docs\In\ trims to C:\Docs\In and gives the folder name In, so target
            // type pdf yields In and PDF as the format arguments. For C:\ the trimmed C: has no
            // file name, so C: itself is used. Sources that are not a folder watch give empty
            // text.
            string sourceDir = (entry.ConversionSource?.GetSingleDir() ?? string.Empty).TrimEnd('\\', '/');
            string folder = Path.GetFileName(sourceDir);
            if (string.IsNullOrEmpty(folder))
                folder = sourceDir;
            return Localizer.FormatText(
                StringResources.Lookup(2038909897),
                new object[] { folder, (entry.ConversionDetail?.ConvertToType ?? string.Empty).ToUpperInvariant() });
        }

        public void StopWatching()
        {
            if (fileWatchers != null)
            {
                foreach (FileSystemWatcher fileWatcher in fileWatchers)
                {
                    // The watchers are released, and StartWatching makes new ones.
                    fileWatcher.EnableRaisingEvents = false;
                    fileWatcher.Dispose();
                }
                fileWatchers = null;
            }
        }

        public void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Only the Changed change type converts, and only while TriggerOnModification is on.
            if (e.ChangeType != WatcherChangeTypes.Changed)
                return;

            if (TriggerOnModification)
                TriggerConversion(e.FullPath);
        }

        public void OnCreated(object sender, FileSystemEventArgs e)
        {
            if (TriggerOnCreation)
                TriggerConversion(e.FullPath);
        }

        public void OnRenamed(object sender, RenamedEventArgs e)
        {
            // A rename counts as a modification; FullPath is the new name.
            if (TriggerOnModification)
                TriggerConversion(e.FullPath);
        }

        // Id for session scoped files. Serialized, so a session spans restarts.
        public string SessionId { get; set; }

        public void TriggerConversionAsync(IConversionProgress progress = null)
        {
            // Cooperative: Cancel asks, the conversion watches the token and stops between files.
            var cts = new System.Threading.CancellationTokenSource();

            // Not a background thread, so it keeps the process alive until the loop ends. The
            // session is set once for the whole thread, and each TriggerConversion also sets and
            // restores it.
            var t = new Thread((ThreadStart)delegate
            {
                CurrentSession = SessionId;
                // A watched folder and its subfolders give their files.
                ConvertAll(ConversionSource.GetAllDirectoriesOrFiles().SelectMany(p => Directory.Exists(p) ? Directory.GetFiles(p) : new[] { p }).ToList(), cts.Token, progress, null);
            });

            // Wire Cancel before starting the thread, so an early cancel is not missed.
            progress?.Token.Register(cts.Cancel);
            t.Start();
        }

        /// <summary>
        /// Converts every file of the source once, on a thread of its own, and returns one result
        /// per file handled. A cancel stops the run between files; a file still converting after
        /// CancelGrace is aborted.
        /// </summary>
        public IEnumerable<OptionValue> RunOnce(IConversionProgress progress)
        {
            CancellationToken token = progress?.Token ?? CancellationToken.None;
            var results = new List<OptionValue>();
            var worker = new Thread(() => ConvertAll(ConversionSource.GetAllDirectoriesOrFiles(), token, progress, results));
            runningOnce = true;
            worker.Start();
            using (token.Register(() => StopConverting(worker)))
                worker.Join();
            runningOnce = false;
            return results;
        }

        /// <summary>
        /// Converts the files one by one until the token is cancelled, telling progress the files,
        /// each result and the end of the run; results, when given, collects the results.
        /// </summary>
        private void ConvertAll(IList<string> files, CancellationToken token, IConversionProgress progress, List<OptionValue> results)
        {
            progress?.ReportProgress(files);
            foreach (string file in files)
            {
                // Checked before each path; a path that has already started runs on until the
                // action itself notices the token.
                if (token.IsCancellationRequested)
                    break;
                OptionValue result = TriggerConversion(file, token);
                // A null result is a file stopped by the cancel: nothing to report.
                if (result == null)
                    continue;
                results?.Add(result);
                progress?.ReportProgress(result);
            }
            progress?.ReportCompleted();
        }

        internal static TimeSpan CancelGrace = TimeSpan.FromMilliseconds(500);

        // Gives a cancelled conversion the grace period to finish on its own, then aborts it.
        private void StopConverting(Thread thread)
        {
            // Returns when the thread ended within CancelGrace or when runningOnce is false; only
            // otherwise does it abort.
            if (thread.Join(CancelGrace) || !runningOnce)
                return;

            logger.Info("StopWatch");
            try
            {
                // On .NET Framework, Abort raises ThreadAbortException inside the thread, and
                // ConvertOne catches it when cancellation was requested.
                thread.Abort();
            }
            catch (Exception ex)
            {
                logger.Warn("Abort failed, the conversion stops at its next file", ex);
            }
        }

        private OptionValue TriggerConversion(string file, System.Threading.CancellationToken cancellation = default)
        {
            // Watcher events arrive on pool threads that may already carry another session; saving
            // and restoring the value leaves it intact after this file.
            string saved = CurrentSession;
            CurrentSession = SessionId;
            try
            {
                return ConvertOne(file, cancellation);
            }
            finally
            {
                CurrentSession = saved;
            }
        }

        /// <summary>
        /// Returns a false flag for files that are skipped or produce nothing, a true flag for
        /// files already in the target format, a list of the written files, the exception text on
        /// failure, or null when stopped by a cancel.
        /// </summary>
        private OptionValue ConvertOne(string file, System.Threading.CancellationToken cancellation)
        {
            // Files that FileUtil.IsRecent reports are skipped without converting.
            if (FileUtil.IsRecent(file))
                return OptionValue.CreateFlag(file, false);

            // "Convert everything" skips what is already in the target format and what cannot
            // be converted to it.
            if (ConversionDetail.ConvertFromType == DocConversionAction.ALL_KEY)
            {
                if (DocConversionAction.IsInFormat(file, ConversionDetail.ConvertToType))
                    return OptionValue.CreateFlag(file, true);
                if (!DocConversionAction.CanConvertTo(file, ConversionDetail.ConvertToType))
                    return OptionValue.CreateFlag(file, false);
            }

            // A private copy for this file, so the filename set below stays out of the stored
            // options.
            ConversionDetail detail = OptionsForThisRun();
            // With a step after converting, a source that no longer exists is not converted
            // again.
            if (NameLookup.FindName(detail.AfterConverting) != Constants.NoAction &&
                !File.Exists(file))
                return OptionValue.CreateFlag(file, false);

            var action = new DocConversionAction(convUpdate);
            action.Cancellation = cancellation;
            action.ConversionDetails = new List<ConversionDetail>();
            // Uses the stored target type even when the run's options came from the free options.
            // Example: C:\In\report.docx with target type pdf and target folder D:\Out, without
            // preserved folders, gives D:\Out\report.pdf.
            string saveTo = Path.Combine(SaveFolderFor(file), Path.GetFileNameWithoutExtension(file) + "." + ConversionDetail.ConvertToType);
            // KeepExistingFiles is not stored in JSON, so after loading it is false and existing
            // outputs are replaced.
            if (KeepExistingFiles)
                saveTo = FileHelper.GetAvailableFilename(FileHelper.MakeSaveable(saveTo, false));

            detail.SaveFilenameFormat = saveTo;
            action.ConversionDetails.Add(detail);

            try
            {
                // Incremented inside the try, so the finally always pairs it with a decrement,
                // also for runs that produce no files or fail. The callback gets the value this
                // change gave.
                convCountUpdate(Interlocked.Increment(ref currentConversionCount));
                
                action.executeDownloadAction(file, file, string.Empty, string.Empty);

                if (action.ConvertedFiles.Count == 0)
                    return OptionValue.CreateFlag(file, false);

                var result = OptionValue.CreateList(file, action.ConvertedFiles);
                // SourceFiles.Handle gets the run's options and the written files, and its out
                // text becomes the result's description.
                result.SetSource(SourceFiles.Handle(file, detail, action.ConvertedFiles, out string note));
                result.SetDescription(note);
                return result;
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                return null; // nothing to show, the conversion stopped on purpose
            }
            catch (ThreadAbortException) when (cancellation.IsCancellationRequested)
            {
                // Aborted after the grace period of a cancel; the thread itself goes on.
                Thread.ResetAbort();
                // The loop in TriggerConversionAsync then sees the cancelled token and ends.
                return null;
            }
            catch (Exception ex)
            {
                logger.Warn($"Error converting file {file}", ex);
                return OptionValue.CreateText(file, ex.Message);
            }
            finally
            {
                convCountUpdate(Interlocked.Decrement(ref currentConversionCount));
            }
        }

        // Where this run writes its files: beside the source, into the fixed target folder,
        // or, with preserved folders, mirrored under the watched roots' names.
        public string SaveFolderFor(string file)
        {
            // An empty ConvertToDir also means writing beside the source.
            if (SaveBesideSource || string.IsNullOrEmpty(ConvertToDir))
                return Path.GetDirectoryName(file);

            if (PreserveFolders && ConversionSource.Recurse)
            {
                // The root recorded for the file, otherwise the watched folder that holds it.
                string root = null;
                // A recorded root wins; otherwise, for folder watches only, the first watched
                // folder the file lies under. The separator appended to the trimmed root keeps
                // C:\In from matching C:\Inbox\x.docx.
                if (SourceRoots == null || !SourceRoots.TryGetValue(file, out root))
                    root = ConversionSource.SourceType == ConversionSourceType.DIRECTORY_WATCH
                        ? ConversionSource.SourcePaths.FirstOrDefault(r =>
                              file.StartsWith((r.TrimEnd('\\', '/')) + Path.DirectorySeparatorChar,
                                              StringComparison.OrdinalIgnoreCase))
                        : null;
                // A non-empty relative part goes under ConvertToDir; an empty one falls through to
                // ConvertToDir itself.
                string rel = PathUtil.GetRelativeSubdirectory(root, file);
                if (rel.Length > 0)
                    return Path.Combine(ConvertToDir, rel);
            }
            return ConvertToDir;
        }

        public void StartWatching()
        {
            // Old watchers are switched off first, so they stop raising events before the list is
            // replaced.
            StopWatching();
            fileWatchers = new List<FileSystemWatcher>();
            // Folder watches watch their folders directly; other sources watch each path that
            // GetAllDirectoriesOrFiles returns. A path that does not exist makes the
            // FileSystemWatcher constructor throw, and the exception goes to the caller.
            foreach (string fileName in ConversionSource.SourceType == ConversionSourceType.DIRECTORY_WATCH ? ConversionSource.SourcePaths : ConversionSource.GetAllDirectoriesOrFiles())
            {
                FileSystemWatcher fileWatcher = new FileSystemWatcher(fileName);
                // With this many filters, attribute, access and security changes also raise
                // Changed, which converts again while TriggerOnModification is on.
                fileWatcher.NotifyFilter =
                    NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size |
                    NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
                fileWatcher.Changed += OnChanged;
                fileWatcher.Created += OnCreated;
                fileWatcher.Renamed += OnRenamed;
                fileWatcher.Filter = "*";
                fileWatcher.IncludeSubdirectories = ConversionSource.Recurse;
                fileWatcher.EnableRaisingEvents = true;
                fileWatchers.Add(fileWatcher);
            }
        }

        internal void StartWatching(ConversionManager.ConversionUpdateHandler convUpdate, ConversionManager.ConversionCountHandler convCountUpdate)
        {
            // Sets the callbacks before starting, which is how entries built from JSON get them.
            this.convUpdate = convUpdate;
            this.convCountUpdate = convCountUpdate;
            StartWatching();            
        }

        /// <summary>
        /// Token is the token on which TriggerConversionAsync registers its cancel.
        /// </summary>
        public interface IConversionProgress
        {
            System.Threading.CancellationToken Token { get; }

            void ReportProgress(IList<string> files);

            void ReportProgress(OptionValue result);

            void ReportCompleted();
        }
    }
}
