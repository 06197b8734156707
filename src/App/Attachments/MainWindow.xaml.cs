using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.ShellIntegration;
using ObroTra.UIComponents;
using Microsoft.Win32;

namespace App.Attachments
{
    public partial class MainWindow : Window
    {
        private void WireUpControls()
        {
            Func<IconName, string, ImageSource> icon = GetIcon;
            ContextMenuIcon.Source = icon(IconName.Open, StringResources.Lookup(2038907530));
            SaveIcon.Source = icon(IconName.Save, StringResources.Lookup(2038907714));
            SettingsIcon.Source = icon(IconName.Settings, StringResources.Lookup(2038907714));
            DocumentIcon.Source = icon(IconName.Document, StringResources.Lookup(2038907574));
            OpenIcon.Source = icon(IconName.Open, StringResources.Lookup(2038907530));

            explorerMenuSettings = ExplorerMenuSettings.Load();
            ContextMenuToggle.Click += OnExplorerMenuToggled;
            PresetComboBox.SelectionChanged += HandleSelectionEvent;
            AskPresetToggle.Click += OnAskPresetToggled;
            AddPresetButton.Click += OnAddPresetButtonClick;
            RefreshMenuState();
        }

        private void RefreshMenuState()
        {
            isExplorerMenuDirty = true;
            try
            {
                bool licenced = DocConversionAction.IsLiced();

                ContextMenuToggle.IsChecked = explorerMenuSettings.Enabled;
                ContextMenuToggle.Content = Localizer.Translate(explorerMenuSettings.Enabled ? StringResources.Lookup(2038933115) : StringResources.Lookup(2038933071));
                ContextMenuPanel.IsEnabled = explorerMenuSettings.Enabled;

                PresetComboBox.Items.Clear();
                PresetComboBox.Items.Add(new ComboBoxItem
                {
                    Content = StringResources.Lookup(2038905167),
                    Tag = string.Empty
                });
                if (licenced)
                    foreach (string name in conversionManager.Settings.GetNames())
                        PresetComboBox.Items.Add(new ComboBoxItem { Content = name, Tag = name });
                PresetComboBox.SelectedItem = PresetComboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(IsCurrentPreset) ?? PresetComboBox.Items[0];
                PresetComboBox.IsEnabled = licenced;
                PresetHintText.Text = Localizer.Translate(licenced ? StringResources.Lookup(2038936029) : StringResources.Lookup(2038935999));
                PresetBorder.Visibility = licenced ? Visibility.Visible : Visibility.Collapsed;

                AskPresetToggle.IsChecked = explorerMenuSettings.AskPreset;
                AskPresetToggle.Content = Localizer.Translate(explorerMenuSettings.AskPreset ? StringResources.Lookup(2038933115) : StringResources.Lookup(2038933071));

                RebuildFormatList();

                StatusText.Text = Localizer.Translate(explorerMenuSettings.Enabled ? StringResources.Lookup(2038936033) : StringResources.Lookup(2038936059));
            }
            finally { isExplorerMenuDirty = false; }
        }

        private void RebuildFormatList()
        {
            FormatMenuPanel.Children.Clear();
            foreach (ExplorerContextMenu.ExplorerMenuItem spec in ExplorerContextMenu.BuildMenus(null))
            {
                FormatItemState item = new FormatItemState();
                item.owner = this;
                item.formatName = ExplorerContextMenu.Slug(spec.FromType);
                bool typeOn = !explorerMenuSettings.OffTypes.Contains(item.formatName, StringComparer.OrdinalIgnoreCase);
                List<string> fmts;
                if (!explorerMenuSettings.Formats.TryGetValue(item.formatName, out fmts))
                    fmts = ExplorerContextMenu.UsualFormats(item.formatName).ToList();

                CheckBox cbType = new CheckBox { IsChecked = typeOn, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 10, 0, 6) };
                StackPanel tHeadIn = new StackPanel { Orientation = Orientation.Horizontal };

                Image extImg = new Image
                {
                    Source = FileIcons.GetIcon(spec.Types[0].TrimStart('.')),
                    Width = 18,
                    Height = 18,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                tHeadIn.Children.Add(extImg);

                tHeadIn.Children.Add(new TextBlock { Text = spec.FromType, VerticalAlignment = VerticalAlignment.Center });
                cbType.Content = tHeadIn;
                item.checkBox = cbType;
                AutomationProperties.SetName(item.checkBox, spec.FromType);
                item.checkBox.Click += item.OnCheckChanged;
                FormatMenuPanel.Children.Add(item.checkBox);

                item.formatChips = new FormatChips
                {
                    Max = 14,
                    Margin = new Thickness(26, 0, 0, 6),
                    IsEnabled = typeOn
                };
                item.formatChips.Show(fmts, DocConversionAction.GetPossibleConversionTypesFor(spec.FromType));
                item.formatChips.Changed += item.OnFormatsChanged;
                FormatMenuPanel.Children.Add(item.formatChips);
            }
        }

        private void SaveAndRefresh(bool rebuild)
        {
            if (isExplorerMenuDirty) return;
            explorerMenuSettings.Save();
            RegisterExplorerMenu();
            if (rebuild) RefreshMenuState();
        }

        private string GetActivePresetName()
        {
            if (!DocConversionAction.IsLiced())
                return string.Empty;
            string preset = ExplorerMenuSettings.Load().Preset ?? string.Empty;
            return (preset.Length > 0 && conversionManager.Settings.Get(preset) != null) ? preset : string.Empty;
        }

        bool TryAcquireConversionSlot()
        {
            DateTime now = DateTime.UtcNow;
            while (eventTimes.Count > 0 && now - eventTimes.Peek() > TimeSpan.FromMinutes(1))
                eventTimes.Dequeue();
            if (eventTimes.Count >= 3)
                return false;
            eventTimes.Enqueue(now);
            return true;
        }

        private void InitializeQuickConvert()
        {
            QuickConvertToggle.IsChecked = QuickConverts.Enabled;
            RefreshQuickConvertState();
            UpdateQuickConvertToggleText();
            QuickConvertToggle.Click += OnQuickConvertToggleClicked;
            ManageButton.Click += OnManageClicked;
            AddProfileButton.Click += OnAddProfileClicked;
            DeleteProfileButton.Click += OnDeleteProfileClicked;
            DuplicateProfileButton.Click += OnDuplicateProfileClick;
            ProfileList.MouseDoubleClick += HandleSelectionEvent;
            ProfileList.SelectionChanged += HandleProfileListEvent;
            ProfileList.PreviewMouseLeftButtonUp += HandleProfileListEvent;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            QuickConverts.Changed += OnAppearanceChanged;
            ReloadProfileList();
        }

        ConvertCallbacks CreateQuickConvertCallbacks()
        {
            return new ConvertCallbacks
            {
                OnConvertWithOptions = new Action<QuickConvertProfile, string[], string, bool>(StartConversionRun),
                OnProfileSelected = new Action<QuickConvertProfile>(EditProfile),
                OnClear = AddNewProfile,
                OnStart = ShowFromTray,
                OnFinish = TurnOffQuickConvert,
                OnReset = EndActiveOperation,
                OnProfileChanged = new Action<QuickConvertProfile>(ConvertWithProfile)
            };
        }

        private static string FormatProfileName(int number)
        {
            return Localizer.FormatText(StringResources.Lookup(2038927289), new object[] { number });
        }

        private void SetQuickConvertEnabled(bool enabled, bool showFirst)
        {
            QuickConverts.Enabled = enabled;
            QuickConvertToggle.IsChecked = enabled;
            UpdateQuickConvertToggleText();
            RefreshQuickConvertState();
            autoConvertItem.IsChecked = enabled;
            if (!enabled)
            {
                List<QuickConvertPopup> open = activeTasks.Values.ToList();
                activeTasks.Clear();
                foreach (QuickConvertPopup popup in open)
                    popup.Close();
                return;
            }
            if (QuickConverts.All.Count == 0)
                QuickConverts.Add(new Func<int, string>(FormatProfileName));
            int index = 0;
            foreach (QuickConvertProfile profile in QuickConverts.All)
            {
                if (!profile.Enabled)
                {
                    QuickConvertPopup popup;
                    if (activeTasks.TryGetValue(profile.Id, out popup))
                    {
                        activeTasks.Remove(profile.Id);
                        popup.Close();
                    }
                    index++;
                }
                else
                {
                    if (!activeTasks.ContainsKey(profile.Id))
                    {
                        ProfileWindowEntry entry = new ProfileWindowEntry();
                        entry.owner = this;
                        entry.runningConversion = new QuickConvertPopup(profile, CreateQuickConvertCallbacks(), index);
                        activeTasks[profile.Id] = entry.runningConversion;
                        entry.sessionKey = profile.Id;
                        entry.runningConversion.Closed += entry.OnSessionEnded;
                        entry.runningConversion.Show();
                    }
                    index++;
                }
            }
            QuickConvertProfile first = QuickConverts.All.FirstOrDefault(DelegateCache.Instance.CheckProfileActive);
            if (showFirst && first != null && activeTasks.ContainsKey(first.Id))
                activeTasks[first.Id].ShowDetails();
        }

        private void UpdateQuickConvertToggleText()
        {
            QuickConvertToggle.Content = Localizer.Translate(QuickConvertToggle.IsChecked.GetValueOrDefault() ? StringResources.Lookup(2038933115) : StringResources.Lookup(2038933071));
        }

        private void AddNewProfile()
        {
            QuickConvertProfile profile = QuickConverts.Add(new Func<int, string>(FormatProfileName));
            if (DocConversionAction.IsLiced())
            {
                profile.Options = ConversionSettingsStore.OptionsOnly(conversionManager.Settings.Get(StringResources.Lookup(2038905167)) ?? ConversionFactory.DefaultDetail());
                QuickConverts.Save(profile);
            }
            SetQuickConvertEnabled(true, false);
            activeTasks[profile.Id].ShowDetails();
            EditProfile(profile);
        }

        private void EditProfile(QuickConvertProfile profile)
        {
            ConversionDialog editor = ConversionDialog.CreateForProfile(conversionManager, profile);
            if (!IconFactory.ShowDialog(editor, IsVisible ? this : null)) return;
            if (editor.IsEditing())
            {
                RemoveProfile(profile, false);
                return;
            }
            QuickConverts.Save(editor.GetProfile());
        }

        private void RemoveProfile(QuickConvertProfile profile, bool confirm)
        {
            if (confirm && MessageBox.Show(Localizer.FormatText(StringResources.Lookup(2038908387), new object[] { profile.Name }),
                Localizer.Translate(StringResources.Lookup(2038937096)), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            QuickConvertPopup popup;
            if (activeTasks.TryGetValue(profile.Id, out popup))
            {
                activeTasks.Remove(profile.Id);
                popup.Close();
            }
            QuickConverts.Remove(profile.Id);
            if (QuickConverts.All.Count == 0)
                SetQuickConvertEnabled(false, false);
        }

        private QuickConvertProfile GetSelectedProfile()
        {
            QuickConvertRow row = ProfileList.SelectedItem as QuickConvertRow;
            return (row != null) ? row.Profile : null;
        }

        private void UpdateProfileButtons()
        {
            DeleteProfileButton.IsEnabled = DuplicateProfileButton.IsEnabled = ProfileList.SelectedItem != null;
        }

        private void FlashProfileWindow(QuickConvertProfile profile)
        {
            QuickConvertPopup popup;
            if (profile != null && activeTasks.TryGetValue(profile.Id, out popup))
                popup.PlayPulse(3);
        }

        private void ReloadProfileList()
        {
            ProfileIdMatcher matcher = new ProfileIdMatcher();
            isSaving = true;
            matcher.profileId = (GetSelectedProfile() != null) ? GetSelectedProfile().Id : null;
            List<QuickConvertRow> rows = QuickConverts.All.Select(DelegateCache.Instance.CreateRow).ToList();
            ProfileList.ItemsSource = rows;
            ProfileList.SelectedItem = rows.FirstOrDefault(matcher.MatchesProfileId)
                ?? FirstElements.FirstOrDefault(rows);
            EmptyProfilesText.Visibility = (rows.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
            UpdateProfileButtons();
            isSaving = false;
        }

        private void ProcessPendingFiles(TransferProgressWindow window)
        {
            string[] pending = pendingFiles;
            if (pending == null || pending.Length == 0)
                return;
            string target = pendingTargetType ?? string.Empty;
            pendingFiles = null;
            foreach (string path in pending.Take(100))
                conversionLog.RecordStatus(path, string.Empty, Localizer.FormatText(StringResources.Lookup(2038927741), new object[] { target.ToUpperInvariant() }),
                    window.GetSessionId());
            window.AddErrorFiles(pending, target);
        }

        private void ApplyJobStateToWindows(TransferProgressWindow.ProgressSnapshot snapshot)
        {
            foreach (QuickConvertPopup popup in activeTasks.Values.ToList())
            {
                if (snapshot.IsComplete && snapshot.IsCancelled)
                    popup.HideProgress();
                else if (snapshot.IsComplete)
                    popup.ShowState(snapshot.RemainingCount > 0, snapshot.FailedCount > 0);
                else
                    popup.ShowProgress(snapshot.Progress, snapshot.TotalCount);
            }
        }

        private void StartConversionRun(QuickConvertProfile profile, string[] files, string toType, bool convertDirectly)
        {
            var state = new ConversionRunState();
            state.sourceFiles = files;
            state.profile = profile;
            state.owner = this;
            state.outputName = toType;
            state.silent = convertDirectly;
            state.progressReporter = EnsureProgressWindow();
            AssignSession(state.progressReporter, StringResources.Lookup(2038935299));
            state.progressReporter.BeginOperation();
            state.progressReporter.ShowScanningCount(0);
            state.progressCounter = new int[1];

            state.progressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250d) };
            state.progressTimer.Tick += state.OnProgressTick;
            state.progressTimer.Start();
            state.options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            state.cancelToken = state.progressReporter.GetCancellationToken();

            Task.Run<string[]>(new Func<string[]>(state.CollectFiles))
                .ContinueWith(new Action<Task<string[]>>(state.OnFilesCollected));
        }

        private void QueueConversionFiles(TransferProgressWindow window, QuickConvertProfile profile, string[] files,
            Dictionary<string, string> passwords, string toType, bool convertDirectly)
        {
            var filter = new FormatFilter();
            filter.filterText = toType;
            string[] paths = files.Where(filter.MatchesFilterText).ToArray();
            filter.excludedItems = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
            pendingFiles = files.Where(filter.IsNotExcluded).ToArray();
            pendingTargetType = filter.filterText;
            foreach (string path in passwords.Keys.Where(filter.IsNotExcludedAlt).ToList())
                passwords.Remove(path);

            if (paths.Length == 0)
            {
                ProcessPendingFiles(window);
                window.EndOperation();
                return;
            }
            if (convertDirectly)
            {
                StartQuickConvert(paths, filter.filterText, true, profile, passwords);
                pendingFiles = null;
                window.EndOperation();
                return;
            }
            string presetName = profile.SettingsName ?? string.Empty;
            if (presetName.Length > 0)
            {
                if (!DocConversionAction.IsLiced() || conversionManager.Settings.Get(presetName) == null)
                    presetName = string.Empty;
            }
            deferredJobs.Add(window);
            var request = new ConversionOptions
            {
                ToType = filter.filterText
            };
            request.SetExtraArguments(paths.ToList());
            request.SetIsNested(true);
            request.SetTemplatePath(presetName);
            request.SetConversionDetail(DocConversionAction.IsLiced() ? profile.Options : null);
            request.SaveIn = profile.SaveIn ?? string.Empty;
            request.SetIsIncluded(profile.PreserveFolders);
            request.SetReplacements(passwords);
            request.SetIsEnabled(true);
            EnqueueRequest(request);
        }
    }
}
