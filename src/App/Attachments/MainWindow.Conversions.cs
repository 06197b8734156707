/*
 * Starts conversions and manages watched folders and conversion history for the main window. Files
 * that are dropped, picked or queued are collected in pendingItems and handled on an idle-timer
 * tick. Each grouped request then takes one of three paths: it opens the settings dialog, runs at
 * once with a shared progress window, or falls back to the quick-convert dialog. Background runs
 * from watched folders go through QueueConversion and are tracked in activeRuns. Their counts
 * drive the status text, the progress bar and the taskbar progress in UpdateStatusDisplay. The
 * watch list rows in favoriteStore are kept at the same indexes as the conversion manager's
 * entries.
 */
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.UIComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shell;

namespace App.Attachments
{
    public sealed partial class MainWindow : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Idle-timer handler that processes every queued conversion request. The timer is stopped
        /// first so that each batch gets only one tick. The isDrainingQueue flag makes a nested
        /// tick return at once instead of processing the same items twice.
        /// </summary>
        private void DrainPendingConversions(object sender, EventArgs args)
        {
            idleTimer.Stop();
            if (isDrainingQueue)
                return;
            isDrainingQueue = true;
            try
            {
                // The modal dialogs opened below run a nested message loop, so new items can
                // arrive while a batch is being handled. The outer loop repeats until a pass ends
                // with nothing left to process.
                while (pendingItems.Count > 0)
                {
                    ConversionTupleFactory f = new ConversionTupleFactory();
                    // Takes a snapshot and then clears the list. Items added during processing
                    // land in the next pass instead of changing the collection being enumerated.
                    List<ConversionOptions> items = pendingItems.ToList<ConversionOptions>();
                    pendingItems.Clear();
                    f.defaultSaveFolder = GetActivePresetName();
                    // Each item is expanded into entries, and the entries are grouped by the
                    // factory's key, which also carries defaultSaveFolder. Each group becomes one
                    // request, and the requests are sorted. ToList materialises the whole sequence
                    // before any dialog opens.
                    foreach (TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>> request in items
                        .SelectMany(DelegateCache.Instance.SelectEntries)
                        .GroupBy(f.CreateTuple)
                        .Select(DelegateCache.Instance.GroupToTuple)
                        .OrderBy(DelegateCache.Instance.SortKey)
                        .ToList())
                    {
                        // When item 1 is set, the user picks the target settings in ConvertDialog
                        // instead of the request running directly.
                        if (request.GetItem1())
                        {
                            ConvertFiles(request.GetItem8(), request.ToType);
                        }
                        else
                        {
                            // Resolves the settings in order. An explicit detail (item 4) wins;
                            // otherwise the named settings (item 3) are used when that name is
                            // non-empty; otherwise the result is null. A null result later falls
                            // back to the manager's default settings.
                            ConversionDetail detail = request.GetItem4() ?? (request.GetItem3().Length > 0 ? conversionManager.Settings.Get(request.GetItem3()) : null);
                            // A direct run happens only when item 0 is set and EnqueueConversion
                            // can build a detail for the file type. Item 7 picks which origin
                            // marker names the history session. In every other case control
                            // reaches the quick-convert dialog below, with the progress window
                            // shown.
                            if (request.GetItem0() && EnqueueConversion(request.GetItem8(), request.ToType, detail ?? conversionManager.Settings.GetDefault(), request.SaveIn, request.GetItem6(), request.GetItem9(), request.FromType ? StringResources.Lookup(2038935299) : StringResources.Lookup(2038935312)))
                                continue;
                            StartQuickConvert(request.GetItem8(), request.ToType, true, null, null);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when starting a conversion throws, so the guard and pendingFiles never
                // stay set. It iterates over a copy because removing from deferredJobs while
                // enumerating it directly would throw.
                isDrainingQueue = false;
                pendingFiles = null;
                foreach (TransferProgressWindow job in deferredJobs.ToList<TransferProgressWindow>())
                {
                    deferredJobs.Remove(job);
                    job.EndOperation();
                }
            }

            // Closes the shared progress window once all of its work has finished, then lets
            // CloseIfIdle decide whether the main window can close.
            if (activeProgressWindow != null && activeProgressWindow.IsFinished())
                activeProgressWindow.Close();
            CloseIfIdle();
        }

        /// <summary>
        /// Starts a run with a progress window and returns true. It returns false without starting
        /// anything when no conversion detail can be built for the first file and the target type.
        /// Only files[0] is consulted, so files must hold at least one path, and all of the files
        /// are converted with that first file's detail.
        /// </summary>
        private bool EnqueueConversion(
          string[] files,
          string toType,
          ConversionDetail baseDetail,
          string saveIn,
          bool preserveFolders,
          Dictionary<string, string> sourceRoots,
          string originMarker)
        {
            ConversionDetail detail = ConversionFactory.BuildFromFilename(files[0], toType, baseDetail);
            if (detail == null)
            {
                log.Warn(StringResources.Lookup(2038935351) + files[0] + StringResources.Lookup(2038896016) + toType + StringResources.Lookup(2038935329));
                return false;
            }
            // An empty saveIn writes output into the first file's folder and sets
            // SaveBesideSource. Null source roots become an empty case-insensitive map.
            // KeepExistingFiles is always true for these runs.
            StartConversionWithProgress(new ConversionEntry()
            {
                ConversionSource = new ConversionSource()
                {
                    SourceType = ConversionSourceType.ONE_TIME_RUN,
                    SourcePaths = new List<string>(files)
                },
                ConvertToDir = string.IsNullOrEmpty(saveIn) ? Path.GetDirectoryName(files[0]) : saveIn,
                SaveBesideSource = string.IsNullOrEmpty(saveIn),
                PreserveFolders = preserveFolders,
                SourceRoots = sourceRoots ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                ConversionDetail = detail,
                KeepExistingFiles = true
            }, originMarker);
            return true;
        }

        /// <summary>
        /// Combines several source-root maps into one case-insensitive map, skipping null and empty
        /// maps. On duplicate keys the later map wins. For example, {C:\A → x} followed by {c:\a →
        /// y} yields a single entry with the value y.
        /// </summary>
        private static Dictionary<string, string> MergeSourceRoots(IEnumerable<Dictionary<string, string>> source)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Dictionary<string, string> keyValuePairs in source.Where(roots => roots != null && roots.Count > 0))
            {
                foreach (KeyValuePair<string, string> keyValuePair in keyValuePairs)
                    dictionary[keyValuePair.Key] = keyValuePair.Value;
            }

            return dictionary;
        }

        /// <summary>
        /// Shows the settings dialog, owned by this window only while it is visible. Cancelling the
        /// dialog does nothing.
        /// </summary>
        private void ConvertFiles(string[] files, string toType)
        {
            ConvertDialog dialog = new ConvertDialog(conversionManager.Settings, files, DocConversionAction.IsLiced(), !string.IsNullOrEmpty(toType) ? toType : null);
            if (!IconFactory.ShowDialog(dialog, this.IsVisible ? this : null))
                return;
            // Each source folder becomes its own run, so every output lands beside its own
            // sources. For example, a\1.doc, a\2.doc and b\3.doc give two runs. When a folder's
            // files can't be enqueued directly, they go to the quick-convert dialog instead.
            foreach (IGrouping<string, string> igrouping in files.GroupBy(file => Path.GetDirectoryName(file)))
            {
                string[] array = igrouping.ToArray<string>();
                if (!EnqueueConversion(array, dialog.ToType, dialog.GetConversionDetail(), string.Empty, true, null, StringResources.Lookup(2038935312)))
                    StartQuickConvert(array, dialog.ToType, true, null, null);
            }
        }

        /// <summary>
        /// Copies the entry's settings into a new entry built with the update and count callbacks,
        /// which this code supplies only through that constructor. The run is tagged with the
        /// progress window's session id, which AssignSession must set first.
        /// </summary>
        private void StartConversionWithProgress(ConversionEntry entry, string sessionName)
        {
            ConversionLaunchState launch = new ConversionLaunchState();
            launch.owner = this;
            TransferProgressWindow progressWindow = EnsureProgressWindow();
            AssignSession(progressWindow, sessionName);
            launch.progress = new ConversionCompletionHandler(this, progressWindow);
            ConversionEntry run = new ConversionEntry(new ConversionManager.ConversionUpdateHandler(launch.RunFileOperation), new ConversionManager.ConversionCountHandler(ShowPendingCount));
            run.ConversionSource = entry.ConversionSource;
            run.ConvertToDir = entry.ConvertToDir;
            run.SaveBesideSource = entry.SaveBesideSource;
            run.PreserveFolders = entry.PreserveFolders;
            run.SourceRoots = entry.SourceRoots;
            run.ConversionDetail = entry.ConversionDetail;
            run.KeepExistingFiles = entry.KeepExistingFiles;
            run.SessionId = progressWindow.GetSessionId();
            // The pending count is incremented and the window's operation opened before the
            // asynchronous start. This way the first progress callback always finds the operation
            // registered.
            pendingCount++;
            progressWindow.BeginOperation();
            ProcessPendingFiles(progressWindow);
            run.TriggerConversionAsync(launch.progress);
        }

        /// <summary>
        /// Reuses one progress window across runs. A cancelled window is dropped, and a new one is
        /// created, wired to the history-selection handlers and shown at the cursor.
        /// context.OnClosed is notified when the window closes.
        /// </summary>
        private TransferProgressWindow EnsureProgressWindow()
        {
            ProgressWindowContext context = new ProgressWindowContext();
            context.owner = this;
            if (activeProgressWindow != null && activeProgressWindow.IsCancelled())
                activeProgressWindow = null;
            if (activeProgressWindow == null)
            {
                context.progressWindow = new TransferProgressWindow(IconFactory.CreateAppIcon());
                context.progressWindow.AddActionRequestedHandler(new Action<IList<string>>(SelectSessionsByIds));
                context.progressWindow.AddActionRequestedHandler(new Action<string, ConversionHistory.ConversionOutcome?>(SelectSession));
                context.progressWindow.AddActionRequestedHandler(new Action<TransferProgressWindow.ProgressSnapshot>(ApplyJobStateToWindows));
                context.progressWindow.Closed += new EventHandler(context.OnClosed);
                context.progressWindow.ShowAtCursor();
                activeProgressWindow = context.progressWindow;
            }
            return activeProgressWindow;
        }

        /// <summary>
        /// Captures the output folder, format, profile key and the current
        /// ConversionEntry.CurrentSession at call time. It then runs ProfileSaver.Save on the UI
        /// thread.
        /// </summary>
        private void ReportConversionStatus(string outputFolder, string outputFormat, string profileKey)
        {
            ProfileSaver saver = new ProfileSaver();
            saver.profileKey = profileKey;
            saver.owner = this;
            saver.outputFolder = outputFolder;
            saver.outputFormat = outputFormat;
            saver.profileName = ConversionEntry.CurrentSession;
            DispatcherExtensions.InvokeOnUi(this, new Action(saver.Save));
        }

        /// <summary>
        /// Returns the cached session id. A new log session is started when none exists yet or when
        /// the log no longer contains the cached one.
        /// </summary>
        private string GetOrCreateSessionId()
        {
            if (conversionSession == null || conversionLog.FindSession(conversionSession.Id) == null)
                conversionSession = conversionLog.StartSession(StringResources.Lookup(2038935397));
            return conversionSession.Id;
        }

        /// <summary>
        /// Keeps the window's session while the window still has running operations and that
        /// session is still in the log. As a result, runs started into a busy window share one
        /// history session. Otherwise a new session named sessionName is started.
        /// </summary>
        private void AssignSession(TransferProgressWindow progressWindow, string sessionName)
        {
            if (!progressWindow.HasActiveOperations() || progressWindow.GetSessionId() == null || conversionLog.FindSession(progressWindow.GetSessionId()) == null)
                progressWindow.SetSessionId(conversionLog.StartSession(sessionName).Id);
        }

        /// <summary>
        /// Hands the count to the UI thread through PendingCountUpdate.Apply, because the
        /// conversion callbacks invoke this method.
        /// </summary>
        private void ShowPendingCount(int count)
        {
            PendingCountUpdate update = new PendingCountUpdate();
            update.owner = this;
            update.count = count;
            DispatcherExtensions.InvokeOnUi(this, new Action(update.Apply));
        }

        /// <summary>
        /// Starts a background run with no progress window, and each call opens its own log
        /// session. The handler is added to activeRuns and the status refreshed before the
        /// asynchronous start, so the status bar counts the run from its first update.
        /// </summary>
        private void QueueConversion(ConversionEntry entry)
        {
            entry.SessionId = conversionLog.StartSession(StringResources.Lookup(2038935447)).Id;
            ConversionEntryHandler handler = new ConversionEntryHandler(this);
            handler.SetSessionId(entry.SessionId);
            activeRuns.Add(handler);
            UpdateStatusDisplay();
            entry.TriggerConversionAsync(handler);
        }

        /// <summary>
        /// Only requests cancellation from every tracked run. The runs stay in activeRuns here, and
        /// the refreshed status reflects whatever state they report.
        /// </summary>
        private void StopAllSessions()
        {
            foreach (ConversionEntryHandler handler in activeRuns)
                handler.RequestCancel();
            UpdateStatusDisplay();
        }

        /// <summary>
        /// Sets the status text, the progress bar and the taskbar progress from the current state.
        /// The checks run in priority order: the auto-select message, then active runs, then
        /// pending retries, then the idle summary. isBusy is true while any run or retry remains.
        /// </summary>
        private void UpdateStatusDisplay()
        {
            isBusy = retryCount > 0 || activeRuns.Count > 0;
            string fileName = null;
            bool showProgress = true;
            bool allReady = false;
            int done = 0;
            int total = 0;
            string text;
            if (isAutoSelecting)
            {
                text = Localizer.Translate(StringResources.Lookup(2038935426));
            }
            else if (activeRuns.Count > 0)
            {
                // Totals are summed only over runs that pass IsIncluded. The current file name is
                // taken from the first active run's output path at that run's progress index.
                List<ConversionEntryHandler> tracked = activeRuns.Where<ConversionEntryHandler>(DelegateCache.Instance.IsIncluded).ToList<ConversionEntryHandler>();
                total = tracked.Sum<ConversionEntryHandler>(DelegateCache.Instance.TotalCount);
                done = tracked.Sum<ConversionEntryHandler>(DelegateCache.Instance.DoneCount);
                ConversionEntryHandler current = tracked.FirstOrDefault<ConversionEntryHandler>(DelegateCache.Instance.IsActive);
                string currentName = current == null ? null : Path.GetFileName(current.OutputPaths()[current.Progress()]);
                fileName = currentName;
                allReady = activeRuns.All<ConversionEntryHandler>(DelegateCache.Instance.IsReady);
                if (allReady)
                    text = Localizer.Translate(StringResources.Lookup(2038935465));
                else if (total == 0)
                    text = Localizer.Translate(StringResources.Lookup(2038935507));
                else
                    text = currentName == null
                        ? Localizer.FormatText(StringResources.Lookup(2038934559), new object[] { Math.Min(done + 1, total), total })
                        : Localizer.FormatText(StringResources.Lookup(2038935547), new object[] { Math.Min(done + 1, total), total, currentName });
            }
            else if (retryCount > 0)
            {
                // A single retry with a known path names that file; otherwise the message shows
                // how many retries remain.
                text = retryCount == 1 && lastStatusText != null
                    ? Localizer.FormatText(StringResources.Lookup(2038934570), new object[] { Path.GetFileName(lastStatusText) })
                    : Localizer.FormatText(StringResources.Lookup(2038934535), new object[] { retryCount });
                if (retryCount == 1)
                    fileName = Path.GetFileName(lastStatusText);
            }
            else
            {
                text = Localizer.Translate(StringResources.Lookup(2038934608));
                showProgress = false;
            }

            bool hasTotal = total > 0;
            ToggleTracking(showProgress && !isAutoSelecting);
            if (showProgress)
                ShowFileName(text, fileName);
            else
                UpdateStatusSummary();
            // Integer percentage, for example done=1 and total=3 gives 33. The hasTotal check
            // prevents a division by zero, and the text is blank once every run is ready.
            progressText.Text = hasTotal && !allReady ? Localizer.FormatText(StringResources.Lookup(2038934650), new object[] { done * 100 / total }) : string.Empty;
            stopButton.Visibility = activeRuns.Count > 0 && !allReady ? Visibility.Visible : Visibility.Collapsed;
            progressBar.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
            // The bar is indeterminate while progress is shown but no total is known yet.
            progressBar.IsIndeterminate = showProgress && !hasTotal;
            if (hasTotal)
            {
                progressBar.Maximum = total;
                progressBar.Value = done;
            }

            // The taskbar shows no progress when idle or auto-selecting, paused when all runs are
            // ready, normal when there is a total, and indeterminate otherwise.
            TaskbarInfo.ProgressState = !showProgress || isAutoSelecting ? TaskbarItemProgressState.None : (allReady ? TaskbarItemProgressState.Paused : (hasTotal ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.Indeterminate));
            TaskbarInfo.ProgressValue = hasTotal ? (double)done / total : 0.0;
        }

        private WatchRow[] GetSelectedWatchRows() => filesList.SelectedItems.Cast<WatchRow>().ToArray<WatchRow>();

        /// <summary>
        /// When an equal watch already exists, the user is offered an edit of that row instead of a
        /// duplicate being added. A new watch is registered with the manager and the store, and it
        /// runs at once when IsIncludeSubfolders is set. The finally block clears the selection
        /// even if a dialog throws.
        /// </summary>
        private void AddNewWatch()
        {
            try
            {
                ConversionDialog dialog = new ConversionDialog(conversionManager);
                if (IconFactory.ShowDialog(dialog, this))
                {
                    ConversionEntry entry = dialog.BuildEntry();
                    WatchRow watchRow = favoriteStore.FindRow(entry);
                    if (watchRow != null)
                    {
                        if (ShowMessage(Localizer.Translate(StringResources.Lookup(2038934633)), Localizer.Translate(StringResources.Lookup(2038934666)), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ConversionEntry conversionEntry = favoriteStore.FindConversion(watchRow, conversionManager);
                            EditWatch(conversionEntry, favoriteStore.GetRows().IndexOf(watchRow));
                        }
                    }
                    else
                    {
                        conversionManager.AddConversion(entry);
                        favoriteStore.AddRow(entry);
                        if (dialog.IsIncludeSubfolders())
                            QueueConversion(entry);
                    }
                }
            }
            finally
            {
                filesList.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Asks for confirmation, naming the folder for a single row or giving the count for
        /// several rows. An empty selection only shows a notice.
        /// </summary>
        private void RemoveSelectedWatches()
        {
            WatchRow[] watchRowArray = GetSelectedWatchRows();
            if (watchRowArray.Length != 0)
            {
                string text = watchRowArray.Length == 1 ? Localizer.FormatText(StringResources.Lookup(2038934733), new object[] { watchRowArray[0].FromDir }) : Localizer.FormatText(StringResources.Lookup(2038934700), new object[] { watchRowArray.Length });
                if (ShowMessage(text, Localizer.Translate(StringResources.Lookup(2038934764)), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    favoriteStore.ProcessRows(watchRowArray, conversionManager);
            }
            else
                ShowMessage(Localizer.Translate(StringResources.Lookup(2038934800)), Localizer.Translate(StringResources.Lookup(2038934764)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            filesList.SelectedItems.Clear();
        }

        private void EditSelectedWatch()
        {
            WatchRow[] watchRowArray = GetSelectedWatchRows();
            if (watchRowArray.Length != 0)
            {
                WatchRow watchRow = watchRowArray[0];
                ConversionEntry conversionEntry = favoriteStore.FindConversion(watchRow, conversionManager);
                if (conversionEntry != null)
                    EditWatch(conversionEntry, favoriteStore.GetRows().IndexOf(watchRow));
            }
            else
                ShowMessage(Localizer.Translate(StringResources.Lookup(2038934835)), Localizer.Translate(StringResources.Lookup(2038934868)), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            filesList.SelectedItems.Clear();
        }

        /// <summary>
        /// Replaces the entry at the same index in both the manager and the store, so rows and
        /// entries stay aligned. The Enabled flag is carried over, and the old entry stops watching
        /// before the new one starts. The edited watch runs at once only when IsIncludeSubfolders
        /// is set.
        /// </summary>
        private void EditWatch(ConversionEntry entry, int index)
        {
            ConversionDialog dialog = new ConversionDialog(conversionManager, entry);
            if (!IconFactory.ShowDialog(dialog, this))
                return;
            ConversionEntry conversionEntry = dialog.BuildEntry();
            conversionEntry.Enabled = entry.Enabled;
            entry.StopWatching();
            conversionManager.ReplaceConversion(conversionEntry, index);
            favoriteStore.SetRow(conversionEntry, index);
            conversionManager.Watch(conversionEntry);
            if (!dialog.IsIncludeSubfolders())
                return;
            QueueConversion(conversionEntry);
        }

        /// <summary>
        /// Returns null after showing a notice when nothing is selected. Otherwise only the first
        /// selected row is used.
        /// </summary>
        private ConversionEntry GetFirstSelectedEntry()
        {
            WatchRow[] watchRowArray = GetSelectedWatchRows();
            if (watchRowArray.Length == 0)
            {
                ShowMessage(Localizer.Translate(StringResources.Lookup(2038934906)), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }
            return favoriteStore.FindConversion(watchRowArray[0], conversionManager);
        }

        /// <summary>
        /// Opens either the watch's single source folder or its output folder. A folder that
        /// doesn't exist is ignored, and launch failures are swallowed.
        /// </summary>
        private void OpenSelectedFolder(bool openSource)
        {
            ConversionEntry conversionEntry = GetFirstSelectedEntry();
            if (conversionEntry != null)
            {
                string args = openSource ? conversionEntry.ConversionSource.GetSingleDir() : conversionEntry.ConvertToDir;
                if (Directory.Exists(args))
                {
                    try
                    {
                        Process.Start(StringResources.Lookup(2038899725), args);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            filesList.SelectedItems.Clear();
        }

        private void RunSelectedConversion()
        {
            ConversionEntry conversionEntry = GetFirstSelectedEntry();
            if (conversionEntry != null)
                QueueConversion(conversionEntry);
            filesList.SelectedItems.Clear();
        }

        /// <summary>
        /// Runs every selected watch's settings once on the same picked files. A dialog is built
        /// but never shown, only to clone the entry, and then closed. The source is replaced with a
        /// one-time run that keeps the watch's recursion flag.
        /// </summary>
        private void RunWithSelectedFiles()
        {
            WatchRow[] selectedRows = GetSelectedWatchRows();
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Title = Localizer.Translate(StringResources.Lookup(2038934942))
            };
            if (!fileDialog.ShowDialog(this).GetValueOrDefault())
                return;
            foreach (WatchRow watchRow in selectedRows)
            {
                ConversionEntry source = favoriteStore.FindConversion(watchRow, conversionManager);
                if (source != null)
                {
                    ConversionDialog dialog = new ConversionDialog(conversionManager, source);
                    ConversionEntry entry = dialog.BuildEntry();
                    dialog.Close();
                    entry.ConversionSource = new ConversionSource();
                    entry.ConversionSource.Recurse = source.ConversionSource.Recurse;
                    entry.ConversionSource.SourceType = ConversionSourceType.ONE_TIME_RUN;
                    entry.ConversionSource.SourcePaths = new List<string>(fileDialog.FileNames);
                    QueueConversion(entry);
                }
            }
        }

        /// <summary>
        /// Sorts the list by the clicked column. Only columns bound through a Binding as
        /// DisplayMemberBinding can be sorted.
        /// </summary>
        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            Binding binding = (e.OriginalSource as GridViewColumnHeader)?.Column?.DisplayMemberBinding as Binding;
            if (binding == null)
                return;
            string path = binding.Path.Path;
            ICollectionView defaultView = CollectionViewSource.GetDefaultView(filesList.ItemsSource);
            ListSortDirection direction;
            // Clicking the column that is already sorted ascending switches it to descending.
            // Any other click sorts ascending. The new sort replaces any earlier one.
            if (defaultView.SortDescriptions.Count <= 0 || !(defaultView.SortDescriptions[0].PropertyName == path) || defaultView.SortDescriptions[0].Direction != ListSortDirection.Ascending)
                direction = ListSortDirection.Ascending;
            else
                direction = ListSortDirection.Descending;
            defaultView.SortDescriptions.Clear();
            defaultView.SortDescriptions.Add(new SortDescription(path, direction));
        }

        private void AddFilesAndConvert()
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Title = Localizer.Translate(StringResources.Lookup(2038934915))
            };
            if (!fileDialog.ShowDialog(this).GetValueOrDefault())
                return;
            StartQuickConvert(fileDialog.FileNames, null, false, null, null);
        }

        /// <summary>
        /// Shows the conversion dialog prefilled with the files. A profile presets the save folder,
        /// falling back to the first file's folder when the profile has none. The profile's options
        /// are applied only when it has options and IsLiced is true; otherwise its settings are
        /// applied by name.
        /// </summary>
        private void StartQuickConvert(
          string[] files,
          string toType,
          bool showWindow,
          QuickConvertProfile profile,
          Dictionary<string, string> sourceRoots)
        {
            ConversionDialog dialog = new ConversionDialog(conversionManager, new ConversionSource()
            {
                SourceType = ConversionSourceType.ONE_TIME_RUN,
                SourcePaths = new List<string>(files)
            }, toType);
            if (profile != null)
            {
                dialog.ApplyBasicOptions(!string.IsNullOrEmpty(profile.SaveIn) ? profile.SaveIn : Path.GetDirectoryName(files[0]), profile.Recurse, profile.PreserveFolders, string.IsNullOrEmpty(profile.SaveIn));
                if (profile.Options != null && DocConversionAction.IsLiced())
                    dialog.ApplyDetail(profile.Options);
                else
                    dialog.ApplySettingsName(profile.SettingsName);
            }
            if (!IconFactory.ShowDialog(dialog, this.IsVisible ? this : null))
                return;
            ConversionEntry entry = dialog.BuildEntry();
            // Profile runs always keep existing files and use the caller's source roots when these
            // are given.
            if (profile != null)
            {
                entry.KeepExistingFiles = true;
                if (sourceRoots != null)
                    entry.SourceRoots = sourceRoots;
            }

            // showWindow chooses between a run in the shared progress window and a background
            // queued run.
            if (showWindow)
                StartConversionWithProgress(entry, profile != null ? StringResources.Lookup(2038935299) : StringResources.Lookup(2038935312));
            else
                QueueConversion(entry);
        }

        /// <summary>
        /// Returns null unless the drag data carries a file list.
        /// </summary>
        private static string[] GetDroppedPaths(System.Windows.DragEventArgs args) => !args.Data.GetDataPresent(DataFormats.FileDrop) ? null : args.Data.GetData(DataFormats.FileDrop) as string[];

        /// <summary>
        /// Switches to the convert tab only while the tabs are enabled, then highlights the drop
        /// zone.
        /// </summary>
        private void OnDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (GetDroppedPaths(e) == null)
                return;
            if (mainTabs.IsEnabled)
                mainTabs.SelectedItem = convertTab;
            SetDropHighlight(true);
        }

        private void OnDragOver(object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = GetDroppedPaths(e) != null ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The dialog is started through BeginInvoke so the drop handler returns and the drag
        /// operation completes before the modal dialog opens.
        /// </summary>
        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            SetDropHighlight(false);
            string[] array = GetDroppedPaths(e);
            if (array == null || array.Length == 0)
                return;
            DispatcherExtensions.BeginInvokeOnUi(this, () => StartQuickConvert(array, null, true, null, null));
        }

        /// <summary>
        /// Swaps the drop zone's background and outline brushes between their highlighted and
        /// normal resources.
        /// </summary>
        private void SetDropHighlight(bool highlighted)
        {
            convertBorder.Background = (Brush)this.FindResource(highlighted ? StringResources.Lookup(2038934990) : StringResources.Lookup(2038934947));
            dropZoneOutline.Stroke = (Brush)this.FindResource(highlighted ? StringResources.Lookup(2038906919) : StringResources.Lookup(2038935032));
        }

        private HistoryRow GetSelectedHistoryRow()
            => GetHistoryList().SelectedItem as HistoryRow;

        /// <summary>
        /// Runs EngineHolder.Execute with the given record on the UI thread.
        /// </summary>
        private void OnHistoryRowAction(UndoRecord record)
        {
            EngineHolder holder = new EngineHolder();
            holder.owner = this;
            holder.record = record;
            DispatcherExtensions.InvokeOnUi(this, new Action(holder.Execute));
        }

        /// <summary>
        /// Undo returns null on success and a message otherwise. The row's state is refreshed in
        /// both cases, and only the message is shown to the user.
        /// </summary>
        private void UndoHistoryRow(HistoryRow row)
        {
            if (row == null || !row.CanUndo)
                return;
            string message = row.Undo.Undo();
            row.UndoChanged();
            if (message == null)
                return;
            ShowMessage(message, this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Opens the selected history row's source or output path, prefixed for the launched
        /// process. Launch failures are ignored.
        /// </summary>
        private void OpenHistoryOutput(bool source)
        {
            HistoryRow row = GetSelectedHistoryRow();
            if (row == null)
                return;
            try
            {
                Process.Start(StringResources.Lookup(2038899725), StringResources.Lookup(2038935011) + (source ? row.Source : row.Output));
            }
            catch (Exception)
            {
            }
        }

        private void OpenTempFolder()
        {
            try
            {
                Process.Start(StringResources.Lookup(2038899725), Path.Combine(Path.GetTempPath(), StringResources.Lookup(2038928466)));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the path through the shell, and any failure is shown to the user with the
        /// exception's message.
        /// </summary>
        internal void OpenPath(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                ShowMessage(Localizer.FormatText(StringResources.Lookup(2038936083), new object[] { ex.Message }), this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Uses this window as the owner only while it is visible, so messages still appear while
        /// the window is hidden.
        /// </summary>
        internal MessageBoxResult ShowMessage(
          string text,
          string caption,
          MessageBoxButton buttons,
          MessageBoxImage image)
            => !this.IsVisible ? MessageBox.Show(text, caption, buttons, image) : MessageBox.Show(this, text, caption, buttons, image);

        private ListView GetHistoryList() => this.historyView.historyList;

        private ComboBox GetSessionPicker() => this.historyView.filterComboBox;

        private RadioButton GetAllRowsRadio() => this.historyView.allRowsRadio;

        private RadioButton GetSuccessRadio() => this.historyView.successRadio;

        private RadioButton GetChangesRadio() => this.historyView.changesRadio;

        private RadioButton GetAttentionRadio() => this.historyView.attentionRadio;

        private RadioButton GetSkippedRadio() => this.historyView.skippedRadio;

        private Button GetClearButton() => this.historyView.clearButton;

        private TextBlock GetStatusText() => this.historyView.statusText;

        /// <summary>
        /// Sets the history header icon and hooks the header's click and hover handlers and the
        /// four count buttons.
        /// </summary>
        private void WireEvents()
        {
            this.headerImage.Source = IconFactory.Create(IconName.History, (Brush)this.FindResource(StringResources.Lookup(2038907693)), true);
            this.historyButton.Click += new RoutedEventHandler(OnHistoryButtonClick);
            this.headerBorder.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnHeaderMouseUp);
            this.headerBorder.MouseEnter += new MouseEventHandler(this.OnHeaderMouseEnter);
            this.headerBorder.MouseLeave += new MouseEventHandler(this.OnHeaderMouseLeave);
            this.headerBorder.ToolTip = Localizer.Translate(StringResources.Lookup(2038935087));
            this.doneCountButton.Click += new RoutedEventHandler(OnFilterDoneClicked);
            this.inProgressCountButton.Click += new RoutedEventHandler(OnFilterInProgressClicked);
            this.errorCountButton.Click += new RoutedEventHandler(OnFilterErrorClicked);
            this.initialCountButton.Click += new RoutedEventHandler(OnFilterInitialClicked);
        }

        private void ShowHistoryWindow() => historyView.ShowAndActivate();

        /// <summary>
        /// Uses the first session the log returns and stores its id in countsSessionId. It counts that
        /// session's rows in four categories, one count per button. With no session every count is
        /// zero.
        /// </summary>
        private void RefreshHistoryCounts()
        {
            SessionHolder holder = new SessionHolder();
            holder.session = conversionLog.GetSessions().FirstOrDefault<ConversionSession>();
            this.countsSessionId = holder.session?.Id;
            List<HistoryRow> list = holder.session == null ? new List<HistoryRow>() : conversionLog.GetRows().Where<HistoryRow>(new Func<HistoryRow, bool>(holder.IsInSession)).ToList<HistoryRow>();
            this.ShowCountButton(this.doneCountButton, StringResources.Lookup(2038929083), StringResources.Lookup(2038936119), list.Count<HistoryRow>(DelegateCache.Instance.IsDoneRow));
            this.ShowCountButton(this.inProgressCountButton, StringResources.Lookup(2038929062), StringResources.Lookup(2038936159), list.Count<HistoryRow>(DelegateCache.Instance.IsSelectableRow));
            this.ShowCountButton(this.errorCountButton, StringResources.Lookup(2038929142), StringResources.Lookup(2038936137), list.Count<HistoryRow>(DelegateCache.Instance.IsFailedRow));
            this.ShowCountButton(this.initialCountButton, StringResources.Lookup(2038930696), StringResources.Lookup(2038936178), list.Count<HistoryRow>(DelegateCache.Instance.IsVisibleRow));
        }
    }
}
