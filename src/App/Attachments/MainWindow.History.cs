/*
 * Keeps the history list, its outcome radios and the session picker in step with the conversion
 * log, and renders run summaries and update state as rich inline text. SetupView wires a
 * live-filtered default view over the log rows plus change handlers. filterText (session) and
 * historyFilter (outcome) are the shared filter state: SelectSession and RefreshSessionChoices set
 * it, and UpdateCounts reads it. ToggleTracking snapshots the rows and a start time when enabled
 * and stores the elapsed span when disabled; UpdateStatusSummary later reports that span together
 * with pendingActions. FormatInlines turns localized templates with {n} placeholders into Run,
 * Span and icon inlines. The update half reads UpdateService state into the banner and version
 * text, and InstallUpdate opens a chosen installer and then exits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ObroTra.UIComponents;

namespace App.Attachments
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Hides the button whenever count is zero, unlike SetFilterVisibility, which keeps a
        /// checked radio visible; the badge is rebuilt on every call because CreateBadgeContent
        /// returns fresh elements.
        /// </summary>
        private void ShowCountButton(Button button, string brushKey, string formatKey, int count)
        {
            button.Content = CreateBadgeContent(brushKey, Localizer.FormatText(formatKey, new object[] { count }));
            button.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToggleTracking(bool enable)
        {
            // Turning tracking on acts only when it is off: it records the start time, snapshots
            // the current rows and empties pendingActions, so a second enable call in a row
            // changes nothing.
            if (enable && !isHistoryLoaded)
            {
                isHistoryLoaded = true;
                lastUpdated = DateTime.Now;
                selectedHistoryRows = new HashSet<HistoryRow>(conversionLog.GetRows());
                pendingActions.Clear();
                return;
            }

            // Turning tracking off stores the span since the last enable in cmd, which
            // UpdateStatusSummary passes to FormatDuration; disabling when already off keeps the
            // earlier span.
            if (!enable && isHistoryLoaded)
            {
                isHistoryLoaded = false;
                cmd = DateTime.Now - lastUpdated;
            }
        }

        /// <summary>
        /// BeginInvoke queues the work on the window's dispatcher and returns at once, so callers
        /// may be on a worker thread while pendingActions and the views are touched on the UI
        /// thread.
        /// </summary>
        private void QueueItemUpdate(Descriptor descriptor)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                pendingActions.Add(descriptor);
                RefreshHistoryCounts();
                ShowHistoryWindow();
            }));
        }

        /// <summary>
        /// Posts a count and view refresh to the dispatcher without touching pendingActions.
        /// </summary>
        private void QueueStateUpdate(ConversionRequest request)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshHistoryCounts();
                ShowHistoryWindow();
            }));
        }

        private HistoryRow FindRow(string sourceName, string outputName)
        {
            return conversionLog.FindRow(sourceName, outputName);
        }

        private void SetupView()
        {
            // GetDefaultView returns the one shared view for this collection, so the filter set
            // here applies to every control bound to the same rows.
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(conversionLog.GetRows());
            // Live filtering on Status makes the view re-test a row when its Status property
            // changes, without a full Refresh.
            view.IsLiveFiltering = true;
            view.LiveFilteringProperties.Add("Status");
            view.Filter = MatchesHistoryFilter;
            // The timer is created and its Tick handler attached here, but it is not started here.
            refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            refreshTimer.Tick += OnRefreshTimerTick;
            conversionLog.AddChanged(OnHistoryUpdated);
            conversionLog.GetSessions().CollectionChanged += OnSessionsCollectionChanged;
            GetSessionPicker().SelectionChanged += OnSessionChoiceChanged;

            // All five radios share one handler; FilterFromRadio maps the checked one back to an
            // outcome.
            foreach (RadioButton radio in new[] { GetAllRowsRadio(), GetSuccessRadio(), GetChangesRadio(), GetAttentionRadio(), GetSkippedRadio() })
            {
                radio.Checked += OnOutcomeFilterChanged;
            }

            // Fills the picker and the counts once at setup, so they are correct before the first
            // change event.
            RefreshSessionChoices();
            UpdateCounts();
        }

        /// <summary>
        /// The first radio, or any radio not listed, maps to null, meaning no outcome filter;
        /// RadioFromFilter is the inverse.
        /// </summary>
        private ConversionHistory.ConversionOutcome? FilterFromRadio(RadioButton radio)
        {
            if (radio == GetSuccessRadio())
            {
                return ConversionHistory.ConversionOutcome.History;
            }
            if (radio == GetChangesRadio())
            {
                return ConversionHistory.ConversionOutcome.Changes;
            }
            if (radio == GetAttentionRadio())
            {
                return ConversionHistory.ConversionOutcome.Attention;
            }
            if (radio == GetSkippedRadio())
            {
                return ConversionHistory.ConversionOutcome.Skips;
            }

            return null;
        }

        private RadioButton RadioFromFilter(ConversionHistory.ConversionOutcome? outcome)
        {
            // Null and any outcome without a case fall through to the first radio, the unfiltered
            // choice.
            if (outcome.HasValue)
            {
                switch (outcome.GetValueOrDefault())
                {
                    case ConversionHistory.ConversionOutcome.History: return GetSuccessRadio();
                    case ConversionHistory.ConversionOutcome.Changes: return GetChangesRadio();
                    case ConversionHistory.ConversionOutcome.Attention: return GetAttentionRadio();
                    case ConversionHistory.ConversionOutcome.Skips: return GetSkippedRadio();
                }
            }

            return GetAllRowsRadio();
        }

        private static string FormatSessionLabel(ConversionSession session)
        {
            // The translation key is the fixed prefix with Origin appended, so each Origin value
            // needs its own localized entry.
            string origin = Localizer.Translate("status.new_conversion" + session.Origin);
            // The date uses the fixed yyyy-MM-dd HH:mm pattern; the ':' is the culture's time
            // separator, while the dashes are literal. The session id and origin text follow as
            // the second and third arguments.
            return Localizer.FormatText("status.session_fmt", new object[] { session.Started.ToString("yyyy-MM-dd HH:mm", CultureInfo.CurrentCulture), session.Id, origin });
        }

        private void RefreshSessionChoices()
        {
            // A session filter that no longer exists in the log is dropped, so the picker falls
            // back to the all-conversions entry.
            if (filterText != null && conversionLog.FindSession(filterText) == null)
            {
                filterText = null;
            }

            // Only sessions that still own at least one row are offered; rows with a null or empty
            // session id are ignored.
            HashSet<string> knownSessionIds = new HashSet<string>(conversionLog.GetRows().Select(row => row.SessionId).Where(id => !string.IsNullOrEmpty(id)));
            List<HistorySessionChoice> choices = new List<HistorySessionChoice> { new HistorySessionChoice { Id = null, Text = Localizer.Translate("status.all_conversions") } };
            // Sessions keep the order GetSessions returns and are capped at 20 after the row
            // check. Entry 0 is always the null-id 'all' choice, so the list never comes out
            // empty.
            choices.AddRange(conversionLog.GetSessions().Where(session => knownSessionIds.Contains(session.Id)).Take(20).Select(session => new HistorySessionChoice { Id = session.Id, Text = FormatSessionLabel(session) }));
            // isFiltering is raised while ItemsSource and SelectedItem change, because both
            // changes raise SelectionChanged, which SetupView routes to OnSessionChoiceChanged.
            isFiltering = true;
            GetSessionPicker().ItemsSource = choices;
            // Ids match ignoring case; a null filterText matches the 'all' entry because
            // string.Equals with two nulls is true.
            GetSessionPicker().SelectedItem = choices.FirstOrDefault(choice => string.Equals(choice.Id, filterText, StringComparison.OrdinalIgnoreCase)) ?? choices[0];
            isFiltering = false;
        }

        /// <summary>
        /// Re-runs the view's filter over every row, then recounts the badges.
        /// </summary>
        private void RefreshRows()
        {
            CollectionViewSource.GetDefaultView(conversionLog.GetRows()).Refresh();
            UpdateCounts();
        }

        private void UpdateCounts()
        {
            // Counts follow the selected session but not the outcome filter, so each radio shows
            // how many rows it would reveal.
            List<HistoryRow> rows = filterText == null ? conversionLog.GetRows().ToList() : conversionLog.GetRows().Where(MatchesSelectedSession).ToList();
            // Success, changes and attention count only finished rows, while skips and the total
            // include unfinished ones. Example: 2 finished History rows, 1 unfinished History row,
            // 1 finished Changes row and 1 Skips row give all 5, success 2, changes 1, attention 0
            // and skipped 1.
            int successCount = rows.Count(row => row.Action == ConversionHistory.ConversionOutcome.History && row.IsDone);
            int changesCount = rows.Count(row => row.Action == ConversionHistory.ConversionOutcome.Changes && row.IsDone);
            int attentionCount = rows.Count(row => row.Action == ConversionHistory.ConversionOutcome.Attention && row.IsDone);
            int skippedCount = rows.Count(row => row.Action == ConversionHistory.ConversionOutcome.Skips);
            GetAllRowsRadio().Content = Localizer.FormatText("status.all_fmt", new object[] { rows.Count });
            GetSuccessRadio().Content = CreateBadgeContent("SuccessColor", Localizer.FormatText("status.success_fmt", new object[] { successCount }));
            GetChangesRadio().Content = CreateBadgeContent("WarningColor", Localizer.FormatText("status.changes_fmt", new object[] { changesCount }));
            GetAttentionRadio().Content = CreateBadgeContent("ErrorColor", Localizer.FormatText("status.attention_fmt", new object[] { attentionCount }));
            GetSkippedRadio().Content = CreateBadgeContent("Skipped", Localizer.FormatText("status.skipped_fmt", new object[] { skippedCount }));
            // The first radio is never hidden here; the others collapse at zero unless they are
            // checked.
            SetFilterVisibility(GetSuccessRadio(), successCount);
            SetFilterVisibility(GetChangesRadio(), changesCount);
            SetFilterVisibility(GetAttentionRadio(), attentionCount);
            SetFilterVisibility(GetSkippedRadio(), skippedCount);
            RefreshHistoryCounts();
        }

        private void SetFilterVisibility(RadioButton radio, int count)
        {
            // A checked radio stays visible at zero, so the active filter can still be seen and
            // changed.
            radio.Visibility = count > 0 || radio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private object CreateBadgeContent(string brushKey, string text)
        {
            // Builds new elements on every call because a WPF element can have only one parent;
            // FindResource throws if brushKey is not a resource.
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new System.Windows.Shapes.Ellipse
                    {
                        Width = 8,
                        Height = 8,
                        Fill = (Brush)FindResource(brushKey),
                        Margin = new Thickness(0, 0, 6, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = text,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            };
        }

        internal void SelectSession(string sessionId, ConversionHistory.ConversionOutcome? outcome)
        {
            // Sets both filters before the rows are refreshed, so the view is filtered once with
            // the final state.
            ShowHistoryWindow();
            // An unknown or null id clears the session filter instead of filtering down to
            // nothing.
            filterText = conversionLog.FindSession(sessionId) == null ? null : sessionId;
            historyFilter = outcome;
            RefreshSessionChoices();
            // Checking the radio raises Checked, which is wired to OnOutcomeFilterChanged;
            // isFiltering marks this change as programmatic.
            isFiltering = true;
            RadioFromFilter(outcome).IsChecked = true;
            isFiltering = false;
            RefreshRows();
            // Enumerating the default view yields only rows that pass the filter, so this scrolls
            // to the last visible row; an empty view skips scrolling.
            HistoryRow lastRow = CollectionViewSource.GetDefaultView(conversionLog.GetRows()).Cast<HistoryRow>().LastOrDefault();
            if (lastRow != null)
            {
                GetHistoryList().ScrollIntoView(lastRow);
            }
        }

        internal void SelectSessionsByIds(IList<string> sourceNames)
        {
            // Entries are matched against SourceName ignoring case, and duplicates collapse in the
            // set.
            HashSet<string> activeSources = new HashSet<string>(sourceNames, StringComparer.OrdinalIgnoreCase);
            // The last matching row in log order wins. With no match, SelectSession gets null and
            // shows all sessions without selecting a row.
            HistoryRow row = conversionLog.GetRows().LastOrDefault(candidate => activeSources.Contains(candidate.SourceName));
            SelectSession(row?.SessionId, null);
            if (row == null)
            {
                return;
            }

            GetHistoryList().SelectedItem = row;
            GetHistoryList().ScrollIntoView(row);
            GetHistoryList().Focus();
        }

        private bool IsPendingDone(Descriptor descriptor)
        {
            // Looks the descriptor up by its rule name and source column as source and output
            // names. It counts only when it is required and its row exists and is done.
            HistoryRow row = conversionLog.FindRow(descriptor.GetRuleName(), descriptor.GetSourceColumn());
            return descriptor.IsRequired() && row != null && row.IsDone;
        }

        private bool AppendPendingSummary()
        {
            // The filtered list is captured by the click handler below, so a click reopens exactly
            // these entries even if pendingActions changes later.
            List<Descriptor> runs = pendingActions.Where(IsPendingDone).ToList();
            if (runs.Count == 0)
            {
                return false;
            }

            // A separator is added only when earlier summary text exists.
            if (statusText.Inlines.Count > 0)
            {
                statusText.Inlines.Add(new Run(" · "));
            }

            Span span = new Span
            {
                Foreground = (Brush)FindResource("WarningColor"),
                Cursor = Cursors.Hand,
                ToolTip = Localizer.Translate("status.retry_matching_tip")
            };
            // A click passes the rule names to SelectSessionsByIds, which selects the latest row
            // whose source matches one of them.
            span.MouseLeftButtonUp += (sender, args) => SelectSessionsByIds(runs.Select(run => run.GetRuleName()).ToList());
            span.MouseEnter += (sender, args) => span.Background = (Brush)FindResource("SurfaceHoverBrush");
            span.MouseLeave += (sender, args) => span.Background = Brushes.Transparent;
            // A single action names its file with an icon; several show only the count in bold.
            span.Inlines.AddRange(runs.Count == 1 ? FormatInlines(Localizer.Translate("status.retry_file"), new object[] { CreateFileSpan(Path.GetFileName(runs[0].GetRuleName())) }) : FormatInlines(Localizer.Translate("status.retry_generic"), new object[] { CreateBoldRun(runs.Count.ToString(CultureInfo.CurrentCulture)) }));
            span.Inlines.Add(new Run(" │ "));
            span.Inlines.Add(new Run(Localizer.Translate("ImageResolution") + " →") { Foreground = (Brush)FindResource("AccentBrush") });
            statusText.Inlines.Add(span);
            // Returning true lets UpdateStatusSummary suppress the skipped-file hint.
            return true;
        }

        private void ShowFileName(string text, string fileName)
        {
            SummaryView.Visibility = Visibility.Visible;
            statusIcon.Visibility = Visibility.Collapsed;
            statusText.Foreground = (Brush)FindResource("TextBrush");
            statusText.Inlines.Clear();
            // The last ordinal occurrence is used, so the icon goes before the final mention of
            // the name. Example: text 'Saved to report.pdf' and name 'report.pdf' give index 9,
            // which yields 'Saved to ', then the pdf icon, then 'report.pdf'.
            int index = fileName == null ? -1 : text.LastIndexOf(fileName, StringComparison.Ordinal);
            // A null name, or a name not found in the text, leaves plain text without an icon.
            if (index < 0)
            {
                statusText.Inlines.Add(new Run(text));
                return;
            }

            statusText.Inlines.Add(new Run(text.Substring(0, index)));
            statusText.Inlines.Add(CreateIconContainer(FileIcons.GetIcon(Path.GetExtension(fileName))));
            statusText.Inlines.Add(new Run(text.Substring(index)));
        }

        private void UpdateStatusSummary()
        {
            // Switches from the file-name view back to the icon summary and rebuilds the text from
            // scratch.
            SummaryView.Visibility = Visibility.Collapsed;
            statusIcon.Visibility = Visibility.Visible;
            statusText.Inlines.Clear();
            // Without a tracking snapshot there are no new rows, which leads to the 'no new'
            // message.
            List<HistoryRow> newRows = selectedHistoryRows == null ? new List<HistoryRow>() : conversionLog.GetRows().Where(IsNotSelected).ToList();
            List<HistoryRow> changedRows = newRows.Where(row => row.Action == ConversionHistory.ConversionOutcome.Changes).ToList();
            int attentionCount = newRows.Count(row => row.Action == ConversionHistory.ConversionOutcome.Attention);
            // Only changed and attention rows count as news; successes and skips alone give the
            // muted 'no new' line.
            if (changedRows.Count == 0 && attentionCount == 0)
            {
                statusIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, (Brush)FindResource("TextMutedBrush"), true);
                statusText.Foreground = (Brush)FindResource("TextSubtleBrush");
                statusText.Inlines.Add(new Run(Localizer.Translate("status.no_new")));
                return;
            }

            statusText.Foreground = (Brush)FindResource("TextBrush");
            List<string> groupKeys;
            bool hasPending = pendingActions.Any(IsPendingDone);
            // The check icon needs no attention rows and no finished pending actions. Otherwise
            // the error icon is warning-coloured when there are changes and error-coloured when
            // only attention rows exist.
            statusIcon.Source = attentionCount == 0 && !hasPending ? IconFactory.Create(IconName.CheckmarkCircle, (Brush)FindResource("SuccessColor"), true) : IconFactory.Create(IconName.ErrorCircle, (Brush)FindResource(changedRows.Count > 0 ? "WarningColor" : "ErrorColor"), true);
            if (changedRows.Count > 0)
            {
                // Groups changed rows by session id, largest group first; OrderByDescending is
                // stable, so equal counts keep first-seen order. Example: groups A×4, B×2, C×1 and
                // D×1 show A, B, C, then an ellipsis.
                groupKeys = changedRows.GroupBy(row => row.SessionId).OrderByDescending(group => group.Count()).Select(group => group.Key).ToList();
                List<Inline> groupInlines = new List<Inline>();
                // At most three groups are listed, each as an icon plus its id, separated by
                // commas.
                foreach (string id in groupKeys.Take(3))
                {
                    if (groupInlines.Count > 0)
                    {
                        groupInlines.Add(new Run(", "));
                    }
                    groupInlines.Add(CreateIconContainer(FileIcons.GetIcon(id)));
                    groupInlines.Add(new Run(id));
                }

                if (groupKeys.Count > 3)
                {
                    groupInlines.Add(new Run("…"));
                }

                // cmd holds the span stored when tracking was last turned off.
                string duration = FormatDuration(cmd);
                // One change names its file, while several show the count. Both templates take the
                // file or count, the group list and the duration as {0}, {1} and {2}.
                if (changedRows.Count == 1)
                {
                    AppendInlines(FormatInlines(Localizer.Translate("status.completed_one"), new object[] { CreateFileSpan(changedRows[0].SourceName), groupInlines, CreateBoldRun(duration) }));
                }
                else
                {
                    AppendInlines(FormatInlines(Localizer.Translate("status.completed_many"), new object[] { CreateBoldRun(changedRows.Count.ToString(CultureInfo.CurrentCulture)), groupInlines, CreateBoldRun(duration) }));
                }
            }

            if (attentionCount > 0)
            {
                // After a changes sentence, attention is appended as a short red count; on its own
                // it uses a singular or plural sentence.
                if (changedRows.Count > 0)
                {
                    statusText.Inlines.Add(new Run(" · "));
                    statusText.Inlines.Add(new Run(Localizer.FormatText("status.attention_count", new object[] { attentionCount })) { Foreground = (Brush)FindResource("ErrorColor") });
                }
                else
                {
                    statusText.Inlines.Add(new Run(attentionCount == 1 ? Localizer.Translate("status.attention_one") : Localizer.FormatText("status.attention_many", new object[] { attentionCount })) { Foreground = (Brush)FindResource("ErrorColor") });
                }
            }

            bool pendingShown = AppendPendingSummary();
            // The skipped hint names the last skipped new row. It appears only with more than one
            // change and no pending summary.
            HistoryRow skippedRow = newRows.LastOrDefault(row => row.Action == ConversionHistory.ConversionOutcome.Skips);
            if (skippedRow != null && changedRows.Count > 1 && !pendingShown)
            {
                statusText.Inlines.Add(new Run(" · "));
                AppendInlines(FormatInlines(Localizer.Translate("status.faster_skipped"), new object[] { CreateFileSpan(skippedRow.OutputName) }));
            }
        }

        private void AppendInlines(IEnumerable<Inline> inlines)
        {
            foreach (Inline inline in inlines)
            {
                statusText.Inlines.Add(inline);
            }
        }

        /// <summary>
        /// Splits a template on {n} placeholders and keeps the literal pieces as Runs. Placeholders
        /// with a format or alignment such as {0:N} don't match the pattern and stay as text. Every
        /// index must exist in args, or the lookup throws.
        /// </summary>
        private static List<Inline> FormatInlines(string format, object[] args)
        {
            List<Inline> result = new List<Inline>();
            int position = 0;
            foreach (Match match in Regex.Matches(format, "\\{(\\d+)\\}"))
            {
                if (match.Index > position)
                {
                    result.Add(new Run(format.Substring(position, match.Index - position)));
                }

                object arg = args[int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)];
                // Inline args are inserted as they are, inline lists are spread in order, and
                // anything else becomes a Run of its current-culture text. Example: 'Done {0} in
                // {1}' with a file span and a bold run gives Run 'Done ', the span, Run ' in ',
                // then the bold run.
                if (arg is Inline inline)
                {
                    result.Add(inline);
                }
                else if (arg is IEnumerable<Inline> inlines)
                {
                    result.AddRange(inlines);
                }
                else
                {
                    result.Add(new Run(Convert.ToString(arg, CultureInfo.CurrentCulture)));
                }

                position = match.Index + match.Length;
            }

            // Text after the last placeholder, or the whole template when it has none, becomes a
            // final Run.
            if (position < format.Length)
            {
                result.Add(new Run(format.Substring(position)));
            }

            return result;
        }

        private static Inline CreateBoldRun(string text)
        {
            return new Run(text) { FontWeight = FontWeights.SemiBold };
        }

        private static Span CreateFileSpan(string fileName)
        {
            // Picks the icon by extension and follows it with the name in semibold; a new Span is
            // made each call, so each result can be placed once.
            return new Span { Inlines = { CreateIconContainer(FileIcons.GetIcon(Path.GetExtension(fileName))), new Run(fileName) { FontWeight = FontWeights.SemiBold } } };
        }

        private static InlineUIContainer CreateIconContainer(ImageSource source)
        {
            return new InlineUIContainer(new Image
            {
                Source = source,
                Width = 16,
                Height = 16,
                Margin = new Thickness(1, 0, 4, 0)
            })
            {
                // Center alignment lines the 16-pixel icon up with the middle of the text rather
                // than its baseline.
                BaselineAlignment = BaselineAlignment.Center
            };
        }

        private static string FormatDuration(TimeSpan duration)
        {
            return ConversionHistory.FormatDuration(duration);
        }

        private void InitializeUi()
        {
            // Icons are drawn with brushes from the window resources, so those resources must be
            // available before this runs.
            linksIcon.Source = IconFactory.Create(IconName.ArrowDown, (Brush)FindResource("TextMutedBrush"), true);
            restoreSkippedIcon.Source = IconFactory.Create(IconName.DocumentText, (Brush)FindResource("TextSecondaryBrush"), true);
            aboutButton.Click += ShowAbout;
            autoCheckCheckBox.Click += OnAutoCheckChanged;
            checkNowButton.Click += CheckForUpdates;
            installNowButton.Click += OnInstallNowClicked;
            whatsNewButton.Click += OnWhatsNewClicked;
            restoreSkippedButton.Click += OnRestoreSkippedClicked;
            updateActionButton.Click += OnUpdateActionClick;
            releaseNotesButton.Click += OnReleaseNotesClicked;
            // A lambda is used because InstallUpdate takes no event arguments.
            bannerInstallButton.Click += (sender, args) => InstallUpdate();
            dismissBannerButton.Click += OnDismissedUpdateClicked;
            // Passing null means the version text has no leading message.
            RefreshVersionInfo(null);
        }

        private void SubscribeUpdates()
        {
            // The handler is added before Initialize, so any state change raised during
            // initialization reaches it.
            UpdateService.AddStateChanged(OnUpdateStateChanged);
            UpdateService.Initialize();
        }

        private void RefreshUpdateBanner()
        {
            UpdateEntry pending = UpdateService.GetPendingUpdate();
            // A pending update takes precedence over the latest-known info for the banner.
            UpdateEntry latest = pending ?? UpdateService.GetLatestInfo();
            // Dismissal is remembered per endpoint string, so a different endpoint shows the
            // banner again.
            bool dismissed = latest != null && UpdateService.GetSettings().BannerDismissedFor == latest.GetVersion().ToString();
            // The banner and the dismiss button never show together; with no info, both are
            // hidden.
            bannerBorder.Visibility = latest != null && !dismissed ? Visibility.Visible : Visibility.Collapsed;
            dismissBannerButton.Visibility = latest != null && dismissed ? Visibility.Visible : Visibility.Collapsed;
            if (latest == null)
            {
                return;
            }

            SemanticVersion currentVersion = UpdateService.GetState().CurrentVersion;
            if (pending != null)
            {
                bannerTitleText.Text = Localizer.Translate("update.banner_new");
                bannerBodyText.Text = Localizer.FormatText("update.banner_fmt", new object[] { pending.FormatVersion(), currentVersion.FormatVersion() });
                updateActionButton.Content = Localizer.Translate("update.install");
                bannerDetailText.Text = Localizer.FormatText("update.changes_fmt", new object[] { pending.GetVersion().Major, pending.GetVersion().Minor });
            }
            else
            {
                // Without a pending update, the banner reports the latest major.minor and the
                // current major version.
                bannerTitleText.Text = Localizer.FormatText("update.up_to_date", new object[] { latest.GetVersion().Major.ToString() + "." + latest.GetVersion().Minor.ToString() });
                bannerBodyText.Text = Localizer.FormatText("update.up_to_date_fmt", new object[] { currentVersion.Major });
                updateActionButton.Content = Localizer.Translate("update.check_again");
                bannerDetailText.Text = Localizer.FormatText("update.changes_fmt", new object[] { latest.GetVersion().Major, latest.GetVersion().Minor });
            }

            // Shown only when the latest Path parses as an absolute http or https address.
            releaseNotesButton.Visibility = IsWebUrl(latest.Path) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RefreshVersionInfo(string message)
        {
            // The version is read from the assembly that holds UpdateService and formatted by
            // SemanticVersion.
            currentVersionText.Text = Localizer.FormatText("update.current_fmt", new object[] { SemanticVersion.FromAssembly(typeof(UpdateService).Assembly).FormatVersion() });
            autoCheckCheckBox.IsChecked = UpdateService.GetSettings().Enabled;
            autoCheckCheckBox.Content = Localizer.Translate(UpdateService.GetSettings().Enabled ? "update.auto_on" : "update.auto_off");
            DateTime? lastCheckUtc = UpdateService.GetSettings().LastCheckUtc;
            // LastCheckUtc is converted to local time and shown with a fixed pattern; when there
            // is no value, the 'never' text is shown.
            string lastCheck = lastCheckUtc.HasValue ? Localizer.FormatText("update.last_fmt", new object[] { lastCheckUtc.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm") }) : Localizer.Translate("update.last_never");
            UpdateEntry pending = UpdateService.GetPendingUpdate();
            UpdateEntry latest = UpdateService.GetLatestInfo();
            // Joins an optional message, the availability part and the last-check part, with '. '
            // after each of the first two. Example: message 'Check failed', no pending update,
            // known latest info and major version 3 give 'Check failed. ', then the up-to-date
            // text with 3 and '. ', then the last-check text.
            updateStatusText.Text = (message != null ? message + ". " : string.Empty) + (pending != null ? Localizer.FormatText("update.available_fmt", new object[] { pending.FormatVersion() }) + ". " : latest != null ? Localizer.FormatText("update.up_to_date_fmt", new object[] { UpdateService.GetState().CurrentVersion.Major }) + ". " : string.Empty) + lastCheck;
            // When update info exists, exactly one of these two buttons shows: the first for a
            // pending update, the second when there is only latest info.
            installNowButton.Visibility = pending != null ? Visibility.Visible : Visibility.Collapsed;
            whatsNewButton.Visibility = pending == null && latest != null ? Visibility.Visible : Visibility.Collapsed;
            string skippedVersion = UpdateService.GetSettings().SkippedVersion;
            // The button appears only when a skipped version is recorded.
            restoreSkippedButton.Visibility = skippedVersion != null ? Visibility.Visible : Visibility.Collapsed;
            restoreSkippedButton.Content = Localizer.FormatText("update.restore_skipped_fmt", new object[] { skippedVersion });
        }

        private static bool IsWebUrl(string address)
        {
            // Relative addresses, null, and schemes other than http and https return false.
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void InstallUpdate()
        {
            UpdateEntry pending = UpdateService.GetPendingUpdate();
            if (pending == null)
            {
                return;
            }

            // While isBusy is set, the install is refused with a message instead of running.
            if (isBusy)
            {
                ShowMessage(Localizer.Translate("update.in_progress"), Localizer.Translate("app.title"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            InstallPrompt prompt = new InstallPrompt(pending);
            // The dialog is owned by this window only while it is visible; cancelling, or getting
            // no installer path, stops here.
            if (!IconFactory.ShowDialog(prompt, IsVisible ? this : null) || prompt.GetInstallerPath() == null)
            {
                return;
            }

            try
            {
                // If opening fails, the error is shown and the app keeps running; exit happens
                // only after the installer has been opened.
                UpdateDownloader.OpenPath(prompt.GetInstallerPath());
            }
            catch (Exception ex)
            {
                ShowMessage(Localizer.FormatText("update.open_error", new object[] { ex.Message }), Localizer.Translate("app.title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ExitApplication();
        }
    }
}
