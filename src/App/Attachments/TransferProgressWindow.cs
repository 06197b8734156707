/*
 * Drives a small always-on-top progress window through one or more overlapping conversion
 * operations. Callers bracket work with BeginOperation and EndOperation, feed per-file status
 * strings through HandleFileStatus, and report each finished file through ReportItemResult. Those
 * calls fill shared dictionaries and lists keyed case-insensitively by source path.
 * RefreshProgress turns that state into headline, count, progress bar and taskbar values, and
 * ShowSummary builds the final view once the last operation ends. Button clicks are passed back to
 * the owner through three private events, and a shared CancellationTokenSource carries cancel
 * requests to the running work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shell;
using WinForms = System.Windows.Forms;

namespace App.Attachments
{
    public sealed partial class TransferProgressWindow : Window
    {
        /// <summary>
        /// Payload of ProgressChanged. Interim snapshots from RefreshProgress fill only Progress
        /// and TotalCount. The final one from ShowSummary also sets the remaining fields, with
        /// IsComplete true.
        /// </summary>
        public sealed class ProgressSnapshot
        {
            public double Progress { get; set; }
            public int TotalCount { get; set; }
            public int FailedCount { get; set; }
            public int RemainingCount { get; set; }
            public bool IsComplete { get; set; }
            public bool IsCancelled { get; set; }
        }

        /// <summary>
        /// Never replaced, so after one cancel request IsCancelled stays true for the rest of the
        /// window's life.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Last status string seen for each source path, kept so ReportItemResult can explain a
        /// failure when no reason is passed.
        /// </summary>
        private readonly Dictionary<string, string> _fileStatuses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Source path to output path for files whose status marked them done; presence here is
        /// what ReportItemResult treats as success.
        /// </summary>
        private readonly Dictionary<string, string> _completedOutputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _savedFiles = new List<string>();
        private readonly List<string> _failures = new List<string>();
        private readonly List<string> _warnings = new List<string>();
        private readonly List<string> _allFiles = new List<string>();
        private readonly List<string> _retryFiles = new List<string>();
        private readonly List<string> _failedFiles = new List<string>();
        /// <summary>
        /// Source paths flagged by MarkIgnoredFile; the summary links the ones that also completed.
        /// </summary>
        private readonly HashSet<string> _ignoredFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Files handed to FilesRequested when the link or the list button is clicked; replaced on
        /// every SetLink call.
        /// </summary>
        private List<string> _linkFiles = new List<string>();
        private event Action<IList<string>>? FilesRequested;
        private event Action<string, ConversionHistory.ConversionOutcome?>? ActionRequested;
        private string? _sessionId;
        private event Action<ProgressSnapshot>? ProgressChanged;
        /// <summary>
        /// Fractional progress of files still in flight, added on top of _processedCount; an entry
        /// is dropped when its file is reported.
        /// </summary>
        private readonly Dictionary<string, double> _partialProgress = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// _activeOperations counts nested Begin/End pairs; the other counters describe the current
        /// batch and are reset only when the first operation starts.
        /// </summary>
        private int _hiddenWarningCount = 0, _activeOperations = 0, _totalCount = 0, _processedCount = 0;
        private readonly DispatcherTimer _closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5.0) };
        private System.Drawing.Rectangle _workArea;
        private bool _paused;

        /// <summary>
        /// InitializeComponent must run before any named element is touched, and
        /// IconFactory.Initialize before icons are created.
        /// </summary>
        public TransferProgressWindow(System.Drawing.Icon appIcon)
        {
            IconFactory.Initialize();
            InitializeComponent();
            ThemeHelper.Apply(this);
            Icon = IconFactory.FromIcon(appIcon);
            StatusIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, GetBrush(StringResources.Lookup(2038907530)), true);
            FolderIcon.Source = IconFactory.Create(IconName.FolderOpen, GetBrush(StringResources.Lookup(2038907801)), true);
            CancelButton.Click += OnCancelClick;
            OpenButton.Click += OnOpenClick;
            _closeTimer.Tick += OnCloseTimerTick;
            LinkText.MouseLeftButtonUp += OnLinkClick;
            RetryButton.Click += OnRetryClick;
            SkipButton.Click += OnSkipClick;
            ContinueButton.Click += OnContinueClick;
            ShowListButton.Click += OnShowListClick;
            LinkText.MouseEnter += OnLinkMouseEnter;
            LinkText.MouseLeave += OnLinkMouseLeave;
            SizeChanged += OnSizeChanged;
            Closing += OnClosing;
            Closed += OnClosed;
        }

        /// <summary>
        /// The three AddActionRequestedHandler overloads reach different events; the delegate's
        /// signature picks which one.
        /// </summary>
        public void AddActionRequestedHandler(Action<IList<string>> value) => FilesRequested += value;
        public void RemoveActionRequestedHandler(Action<IList<string>> value) => FilesRequested -= value;
        public void AddActionRequestedHandler(Action<string, ConversionHistory.ConversionOutcome?> value) => ActionRequested += value;
        public void RemoveActionRequestedHandler(Action<string, ConversionHistory.ConversionOutcome?> value) => ActionRequested -= value;

        public string? GetSessionId() => _sessionId;

        public void SetSessionId(string? sessionId) => _sessionId = sessionId;

        public bool HasActiveOperations() => _activeOperations > 0;

        public void AddActionRequestedHandler(Action<ProgressSnapshot> value) => ProgressChanged += value;
        public void RemoveActionRequestedHandler(Action<ProgressSnapshot> value) => ProgressChanged -= value;

        /// <summary>
        /// Raises ActionRequested with no outcome, the same call the Continue button makes.
        /// </summary>
        public void InvokeDefaultAction() => ActionRequested?.Invoke(GetSessionId(), null);

        public CancellationToken GetCancellationToken() => _cancellation.Token;

        public bool IsCancelled() => _cancellation.IsCancellationRequested;

        public bool IsPaused() => _paused;

        private void SetPaused(bool paused) => _paused = paused;

        /// <summary>
        /// True only when nothing is running and no counted, failed or retryable files remain from
        /// the last batch.
        /// </summary>
        public bool IsFinished() => _activeOperations == 0 && _totalCount == 0 && _failures.Count == 0 && _retryFiles.Count == 0;

        /// <summary>
        /// The position is computed from the screen under the cursor before the window appears.
        /// </summary>
        public void ShowAtCursor() { UpdateWorkArea(); Show(); }

        /// <summary>
        /// Cancel stays disabled until BeginOperation enables it again.
        /// </summary>
        public void ShowPreparing()
        {
            HeadlineText.Text = Localizer.Translate(StringResources.Lookup(2038927644));
            DetailText.Text = string.Empty;
            CountText.Text = string.Empty;
            ProgressIndicator.IsIndeterminate = true;
            CancelButton.IsEnabled = false;
            SetTaskbarProgress(TaskbarItemProgressState.Indeterminate, 0.0, 0);
        }

        /// <summary>
        /// Cursor position and working area are in device pixels; PositionWindow converts them.
        /// </summary>
        public void UpdateWorkArea()
        {
            _workArea = WinForms.Screen.FromPoint(WinForms.Cursor.Position).WorkingArea;
            PositionWindow();
        }

        /// <summary>
        /// Pins the window to the bottom-right corner of the working area with a 12-unit margin.
        /// For example, a 1920×1040 working area at 150% scale becomes 1280×693.3; with width 420
        /// and the 150 height estimate, Left is 848 and Top is 531.3.
        /// </summary>
        private void PositionWindow()
        {
            var source = PresentationSource.FromVisual(this);
            Matrix matrix;
            // Before the window has a presentation source there is no composition target, so the
            // scale is built from the DPI instead.
            if (source?.CompositionTarget != null)
            {
                matrix = source.CompositionTarget.TransformFromDevice;
            }
            else
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                matrix = new Matrix(1.0 / dpi.DpiScaleX, 0.0, 0.0, 1.0 / dpi.DpiScaleY, 0.0, 0.0);
            }

            var point = matrix.Transform(new Point(_workArea.Right, _workArea.Bottom));
            double num = ((ActualWidth > 0.0) ? ActualWidth : Width);
            // ActualHeight is 0 before the first layout pass, so 150 is used as an estimate;
            // OnSizeChanged repositions once the real size is known.
            double num2 = ((ActualHeight > 0.0) ? ActualHeight : 150.0);
            Left = point.X - num - 12.0;
            Top = point.Y - num2 - 12.0;
        }

        /// <summary>
        /// Nested calls only increment the counter. The batch state and the summary widgets are
        /// cleared only when no operation is already running.
        /// </summary>
        public void BeginOperation()
        {
            if (_activeOperations == 0)
            {
                _closeTimer.Stop();
                _totalCount = (_processedCount = 0);
                _allFiles.Clear();
                _partialProgress.Clear();
                _retryFiles.Clear();
                _failedFiles.Clear();
                FrameworkElement[] array = new FrameworkElement[4] { FailureNote, RetryButton, SkipNote, SkipButton };
                for (int i = 0; i < array.Length; i++)
                {
                    array[i].Visibility = Visibility.Collapsed;
                }

                _warnings.Clear();
                _hiddenWarningCount = 0;
                _fileStatuses.Clear();
                _completedOutputs.Clear();
                _savedFiles.Clear();
                _failures.Clear();
                _ignoredFiles.Clear();
                ErrorDetailsBox.Visibility = Visibility.Collapsed;
                SetLink(null, Array.Empty<string>());
                StatusIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, GetBrush(StringResources.Lookup(2038907530)), true);
                ProgressIndicator.Foreground = GetBrush(StringResources.Lookup(2038906919));
                UpdateWorkArea();
            }

            _activeOperations++;
            CancelButton.Content = Localizer.Translate(StringResources.Lookup(2038927620));
            CancelButton.IsEnabled = true;
            OpenButton.Visibility = Visibility.Collapsed;
            CountText.Visibility = Visibility.Visible;
            RefreshProgress();
        }

        /// <summary>
        /// Only files added here count toward _totalCount; error files added elsewhere do not.
        /// </summary>
        public void AddPendingFiles(IList<string> files)
        {
            _totalCount += files.Count;
            _allFiles.AddRange(files);
            ContinueButton.Visibility = Visibility.Visible;
            RefreshProgress();
        }

        /// <summary>
        /// Shows a scanning count only while no files have been queued and nothing is cancelled;
        /// after that RefreshProgress owns the headline.
        /// </summary>
        public void ShowScanningCount(int count)
        {
            if (_totalCount <= 0 && !IsCancelled())
            {
                HeadlineText.Text = Localizer.FormatText(StringResources.Lookup(2038927662), count);
                CountText.Text = string.Empty;
                ProgressIndicator.IsIndeterminate = true;
            }
        }

        /// <summary>
        /// These files go straight to the retry list and warnings without being counted or
        /// processed. An empty list changes nothing.
        /// </summary>
        public void AddErrorFiles(IList<string> files, string targetType)
        {
            if (files.Count != 0)
            {
                _allFiles.AddRange(files);
                _retryFiles.AddRange(files);
                foreach (var file in files)
                {
                    // At most 200 warning lines are kept; further ones only raise
                    // _hiddenWarningCount, so the summary still counts them as warnings.
                    if (_warnings.Count < 200)
                    {
                        _warnings.Add(Localizer.FormatText(StringResources.Lookup(2038927698), Path.GetFileName(file), Localizer.FormatText(StringResources.Lookup(2038927741), targetType.ToUpperInvariant())));
                    }
                    else
                    {
                        _hiddenWarningCount++;
                    }
                }

                ContinueButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Exact-match branches are tested before prefix branches, and only a status matching none
        /// of them can carry percent progress.
        /// </summary>
        public void HandleFileStatus(string sourcePath, string outputPath, string status)
        {
            _fileStatuses[sourcePath] = status ?? string.Empty;
            if (status == StringResources.Lookup(2038896543))
            {
                DetailText.Text = Path.GetFileName(sourcePath) + StringResources.Lookup(2038927713) + Path.GetFileName(outputPath);
                SetLink(null, Array.Empty<string>());
            }
            else if (status != null && status.StartsWith(StringResources.Lookup(2038927758), StringComparison.Ordinal))
            {
                SetLink(ConversionHistory.Localize(status), sourcePath);
            }
            else if (status == StringResources.Lookup(2038897581) && _ignoredFiles.Contains(sourcePath))
            {
                SetLink(ConversionHistory.Localize(status), sourcePath);
            }
            else if (status != null && status.StartsWith(StringResources.Lookup(2038927801)))
            {
                // Recording the output here is what lets ReportItemResult count the file as saved.
                _completedOutputs[sourcePath] = outputPath;
            }
            else
            {
                var text = ConversionHistory.FormatProgress(status);
                if (text != null)
                {
                    DetailText.Text = text + StringResources.Lookup(2038927839) + Path.GetFileName(sourcePath) + StringResources.Lookup(2038927713) + Path.GetFileName(outputPath);
                    double? num = ConversionHistory.ParsePercent(status);
                    // A status that formats as progress but has no parsable percent updates the
                    // detail line without moving the bar.
                    if (num.HasValue)
                    {
                        _partialProgress[sourcePath] = num.Value;
                        RefreshProgress();
                    }
                }
            }
        }

        /// <summary>
        /// The file must already have a status and the descriptor must be required, so this has to
        /// follow HandleFileStatus for that file.
        /// </summary>
        public void MarkIgnoredFile(Descriptor descriptor)
        {
            if (_fileStatuses.ContainsKey(descriptor.GetRuleName()) && descriptor.IsRequired())
            {
                _ignoredFiles.Add(descriptor.GetRuleName());
            }
        }

        /// <summary>
        /// Capitalizes only the first character. Null or empty text collapses the link. The list
        /// button is always hidden here, and ShowSummary re-shows it after its own call.
        /// </summary>
        private void SetLink(string? text, params string[] files)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = char.ToUpper(text[0]) + text.Substring(1);
            }

            LinkText.Text = text ?? string.Empty;
            LinkText.Visibility = ((string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible));
            _linkFiles = files.ToList();
            ShowListButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Success depends only on _completedOutputs. Otherwise kind decides the bucket: Unsupported
        /// goes to the retry list and warnings, anything else to failed files and failures.
        /// </summary>
        public void ReportItemResult(string sourcePath, ArgumentKind kind, string? reason)
        {
            _processedCount++;
            // Drops the file's partial value so it is not counted again on top of the processed
            // count.
            _partialProgress.Remove(sourcePath);
            if (_completedOutputs.TryGetValue(sourcePath, out var value))
            {
                _savedFiles.Add(value);
            }
            else
            {
                if (reason == null)
                {
                    // With no explicit reason, the last recorded status is used; an empty or
                    // unrecognised one falls back to a generic message.
                    _fileStatuses.TryGetValue(sourcePath, out reason);
                }

                var text = ((string.IsNullOrEmpty(reason) || ConversionHistory.ParseSourceKind(reason) == ConversionHistory.SourceKind.Unknown) ? Localizer.Translate(StringResources.Lookup(2038927827)) : ConversionHistory.Localize(reason));
                (kind == ArgumentKind.Unsupported ? _retryFiles : _failedFiles).Add(sourcePath);
                (kind == ArgumentKind.Unsupported ? _warnings : _failures).Add(Localizer.FormatText(StringResources.Lookup(2038927698), Path.GetFileName(sourcePath), text));
            }

            RefreshProgress();
        }

        /// <summary>
        /// Must be paired with BeginOperation; the summary appears only when the last overlapping
        /// operation ends.
        /// </summary>
        public void EndOperation()
        {
            _activeOperations--;
            if (_activeOperations == 0)
            {
                ShowSummary();
            }
        }

        private void RefreshProgress()
        {
            if (IsCancelled())
            {
                HeadlineText.Text = Localizer.Translate(StringResources.Lookup(2038927863));
            }
            else
            {
                HeadlineText.Text = ((_totalCount == 0) ? Localizer.Translate(StringResources.Lookup(2038928956)) : Localizer.FormatText(StringResources.Lookup(2038928925), FormatFileCount(_totalCount)));
            }

            CountText.Text = ((_totalCount == 0) ? string.Empty : Localizer.FormatText(StringResources.Lookup(2038928930), _processedCount, _totalCount));
            // Adds partial progress and caps the result at the total. For example, 4 files with 2
            // processed and one in-flight entry of 0.5 give 2.5 of 4.
            double num = Math.Min(_totalCount, (double)_processedCount + _partialProgress.Values.Sum());
            // A single file with no partial value has nothing between 0 and 1 to show, so the bar
            // stays indeterminate.
            if (_totalCount > 1 || (_totalCount == 1 && _partialProgress.Count > 0))
            {
                ProgressIndicator.IsIndeterminate = false;
                ProgressIndicator.Maximum = _totalCount;
                ProgressIndicator.Value = num;
            }
            else
            {
                ProgressIndicator.IsIndeterminate = true;
            }

            if (IsCancelled())
            {
                // Cancellation shows the taskbar bar as paused at its current value.
                SetTaskbarProgress(TaskbarItemProgressState.Paused, num, _totalCount);
            }
            else if (ProgressIndicator.IsIndeterminate)
            {
                SetTaskbarProgress(TaskbarItemProgressState.Indeterminate, 0.0, 0);
            }
            else
            {
                SetTaskbarProgress(TaskbarItemProgressState.Normal, num, _totalCount);
            }

            ProgressChanged?.Invoke(new ProgressSnapshot
            {
                Progress = num,
                TotalCount = _totalCount
            });
        }

        private void ShowSummary()
        {
            ProgressIndicator.IsIndeterminate = false;
            // Maximum is at least 1 so an empty batch still gives a valid bar.
            ProgressIndicator.Maximum = Math.Max(_totalCount, 1);
            ProgressIndicator.Value = ((_totalCount == 0) ? 0.0 : Math.Min(_processedCount, _totalCount));
            var num = _savedFiles.Count;
            // Ignored files that still produced output; they drive the warning icon, the link and
            // a longer auto-close delay.
            var list = _ignoredFiles.Where(_completedOutputs.ContainsKey).ToList();

            if (IsCancelled())
            {
                HeadlineText.Text = Localizer.FormatText(StringResources.Lookup(2038928975), num, FormatFileCount(_totalCount));
                StatusIcon.Source = IconFactory.Create(IconName.ErrorCircle, GetBrush(StringResources.Lookup(2038929005)), false);
            }
            else if (_failures.Count == 0 && _warnings.Count + _hiddenWarningCount == 0)
            {
                HeadlineText.Text = Localizer.FormatText(StringResources.Lookup(2038929042), FormatFileCount(num));
                StatusIcon.Source = ((list.Count > 0) ? IconFactory.Create(IconName.ErrorCircle, GetBrush(StringResources.Lookup(2038929062)), true) : IconFactory.Create(IconName.CheckmarkCircle, GetBrush(StringResources.Lookup(2038929083)), true));
            }
            else
            {
                // The denominator counts every file: the queued ones and the error files, which
                // were never counted in _totalCount. Queued files sent to the retry list count once.
                HeadlineText.Text = Localizer.FormatText(StringResources.Lookup(2038929109), num, FormatFileCount(_allFiles.Count));
                StatusIcon.Source = IconFactory.Create(IconName.ErrorCircle, GetBrush((_failures.Count > 0) ? StringResources.Lookup(2038929142) : StringResources.Lookup(2038929062)), true);
            }

            ProgressIndicator.Foreground = ((_failures.Count > 0) ? GetBrush(StringResources.Lookup(2038929142)) : ((_warnings.Count + _hiddenWarningCount > 0) ? GetBrush(StringResources.Lookup(2038929062)) : GetBrush(StringResources.Lookup(2038906919))));
            // Distinct output folders, compared case-insensitively. They choose between naming one
            // file, naming one folder or giving a folder count.
            List<string> list2 = _savedFiles.Select(Path.GetDirectoryName!).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (num == 0)
            {
                DetailText.Text = string.Empty;
            }
            else if (num == 1)
            {
                // list2 has an entry here because _savedFiles is non-empty.
                DetailText.Text = Localizer.FormatText(StringResources.Lookup(2038929125), Path.GetFileName(_savedFiles[0]), GetFolderDisplayName(list2[0]));
            }
            else if (list2.Count == 1)
            {
                DetailText.Text = Localizer.FormatText(StringResources.Lookup(2038929161), GetFolderDisplayName(list2[0]));
            }
            else
            {
                DetailText.Text = Localizer.FormatText(StringResources.Lookup(2038929200), list2.Count);
            }

            var count = _retryFiles.Count;
            RetryButton.Content = Localizer.FormatText(StringResources.Lookup(2038929234), count);
            RetryButton.Visibility = ((count > 0) ? Visibility.Visible : Visibility.Collapsed);
            // Each separator dot shows only when something visible stands before it in the wrap
            // panel.
            FailureNote.Visibility = ((count > 0 && DetailText.Text.Length > 0) ? Visibility.Visible : Visibility.Collapsed);
            SkipButton.Content = Localizer.FormatText(StringResources.Lookup(2038929277), _failedFiles.Count);
            SkipButton.Visibility = ((_failedFiles.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
            SkipNote.Visibility = ((_failedFiles.Count > 0 && (count > 0 || DetailText.Text.Length > 0)) ? Visibility.Visible : Visibility.Collapsed);
            // One ignored file is named; several are given as a count.
            SetLink(((list.Count == 0) ? null : ((list.Count != 1) ? Localizer.FormatText(StringResources.Lookup(2038929255), list.Count) : Localizer.FormatText(StringResources.Lookup(2038929291), Path.GetFileName(list[0])))), list.ToArray());
            ShowListButton.Visibility = ((list.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
            CountText.Visibility = Visibility.Collapsed;
            OpenButton.Visibility = ((num > 0) ? Visibility.Visible : Visibility.Collapsed);
            // From here on the cancel button closes the window, because _activeOperations is 0.
            CancelButton.Content = Localizer.Translate(StringResources.Lookup(2038929326));
            CancelButton.IsEnabled = true;
            if (_failures.Count > 0 || _warnings.Count + _hiddenWarningCount > 0)
            {
                // Failures come first, then warnings; hidden warnings appear only in the counts.
                ErrorDetailsBox.Text = string.Join(Environment.NewLine, _failures.Concat(_warnings));
                ErrorDetailsBox.Visibility = Visibility.Visible;
            }
            else if (!IsCancelled())
            {
                // Auto-close only when nothing failed or warned and nothing was cancelled; the
                // delay is 10 seconds if an ignored-file link is showing, otherwise 5.
                _closeTimer.Interval = TimeSpan.FromSeconds((list.Count > 0) ? 10 : 5);
                _closeTimer.Start();
            }

            // A value of 1 of 1 fills the taskbar bar; the state shows an error only when there
            // were failures.
            SetTaskbarProgress(_failures.Count > 0 ? TaskbarItemProgressState.Error : TaskbarItemProgressState.None, 1.0, 1);
            _partialProgress.Clear();
            ProgressChanged?.Invoke(new ProgressSnapshot
            {
                Progress = _processedCount,
                TotalCount = _totalCount,
                FailedCount = _failedFiles.Count,
                RemainingCount = _failures.Count + _retryFiles.Count,
                IsComplete = true,
                IsCancelled = IsCancelled()
            });
        }

        /// <summary>
        /// Scales value into the 0–1 range the taskbar expects, for example 2.5 of 4 gives 0.625. A
        /// negative value becomes 0, and a maximum of 0 or less gives 0.
        /// </summary>
        private void SetTaskbarProgress(TaskbarItemProgressState state, double value, int maximum)
        {
            TaskbarInfo.ProgressState = state;
            TaskbarInfo.ProgressValue = ((maximum > 0) ? (Math.Max(value, 0.0) / maximum) : 0.0);
        }

        private Brush GetBrush(string key)
        {
            return (Brush)FindResource(key);
        }

        /// <summary>
        /// For a root path such as C:\, GetFileName returns an empty string, so the whole path is
        /// shown instead.
        /// </summary>
        private static string? GetFolderDisplayName(string path)
        {
            var fileName = Path.GetFileName(path);
            if (string.IsNullOrEmpty(fileName))
            {
                return path;
            }

            return fileName;
        }

        private static string FormatFileCount(int count)
        {
            return Localizer.FormatPlural(StringResources.Lookup(2038929371), count);
        }

        /// <summary>
        /// Window bounds are in device-independent units while Cursor.Position is in device pixels,
        /// so the bounds are converted first. The right and bottom edges are exclusive. Returns
        /// false before the window has a presentation source.
        /// </summary>
        private bool IsCursorOverWindow()
        {
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget == null)
            {
                return false;
            }

            var matrix = source.CompositionTarget.TransformToDevice;
            var point = matrix.Transform(new Point(Left, Top));
            var point2 = matrix.Transform(new Point(Left + ActualWidth, Top + ActualHeight));
            var position = WinForms.Cursor.Position;
            if (position.X >= point.X && position.X < point2.X && position.Y >= point.Y)
            {
                return position.Y < point2.Y;
            }

            return false;
        }

        /// <summary>
        /// While work runs this requests cancellation once and disables itself; otherwise it closes
        /// the window.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (_activeOperations > 0)
            {
                _cancellation.Cancel();
                CancelButton.IsEnabled = false;
                RefreshProgress();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Last() needs at least one saved file, which holds because the button is only shown when
        /// something was saved. Any exception from starting the process is ignored.
        /// </summary>
        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(StringResources.Lookup(2038899725), StringResources.Lookup(2038899768) + _savedFiles.Last() + StringResources.Lookup(2038899752));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// While the pointer rests on the window, closing is put off and checked again every
        /// second.
        /// </summary>
        private void OnCloseTimerTick(object sender, EventArgs e)
        {
            if (IsCursorOverWindow())
            {
                _closeTimer.Interval = TimeSpan.FromSeconds(1.0);
                return;
            }

            _closeTimer.Stop();
            Close();
        }

        private void OnLinkClick(object sender, MouseButtonEventArgs e)
        {
            if (_linkFiles.Count > 0)
            {
                FilesRequested?.Invoke(_linkFiles);
            }
        }

        /// <summary>
        /// Retry and Skip pass the target name with an outcome; Continue passes none.
        /// </summary>
        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            ActionRequested?.Invoke(GetSessionId(), ConversionHistory.ConversionOutcome.Retry);
        }

        private void OnSkipClick(object sender, RoutedEventArgs e)
        {
            ActionRequested?.Invoke(GetSessionId(), ConversionHistory.ConversionOutcome.Skip);
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            ActionRequested?.Invoke(GetSessionId(), null);
        }

        private void OnShowListClick(object sender, RoutedEventArgs e)
        {
            if (_linkFiles.Count > 0)
            {
                FilesRequested?.Invoke(_linkFiles);
            }
        }

        private void OnLinkMouseEnter(object sender, MouseEventArgs e)
        {
            LinkText.TextDecorations = TextDecorations.Underline;
        }

        private void OnLinkMouseLeave(object sender, MouseEventArgs e)
        {
            LinkText.TextDecorations = null;
        }

        /// <summary>
        /// Keeps the bottom-right anchoring as the height changes with SizeToContent.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PositionWindow();
        }

        /// <summary>
        /// Closing during work requests cancellation but does not stop the close.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_activeOperations > 0)
            {
                _cancellation.Cancel();
            }
        }

        /// <summary>
        /// Stopping the timer keeps a pending tick from calling Close on a closed window; IsPaused
        /// reports true afterwards.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            SetPaused(true);
            _closeTimer.Stop();
        }
    }
}
