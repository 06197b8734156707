/*
 * Event handlers for the main window, most of them forwarding a button, menu, tray-icon or
 * collection event to a private helper of the same class. Some paths queue their work on the
 * Dispatcher so the current input or selection event finishes first: a watch-row click, an install
 * failure, a display change and a tab switch that was refused. The handlers share state:
 * activeTasks holds the open quick-convert popups, filterText and historyFilter narrow the history
 * rows, and the flags isWatching, isFiltering, isExplorerMenuDirty and isSaving make some handlers
 * ignore events. Exiting from the tray closes every popup, flushes the history store, closes the
 * history view and disposes the tray icon before shutting down the application.
 */
namespace App.Attachments
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using ObroTra;
    using ObroTra.BaseTools.Rules.Actions;
    using ObroTra.Conversions;
    using ObroTra.Conversions.Engines;
    using ObroTra.Diagnostics;
    using ObroTra.UIComponents;

    public sealed partial class MainWindow : Window
    {
        private void OnTrayOpenClicked(object sender, RoutedEventArgs e)
        {
            this.ShowFromTray();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // historyView.openMainButton is collapsed while this window is visible and shown while
            // it is hidden, so the two are never visible together.
            this.historyView.openMainButton.Visibility = this.IsVisible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void OnRegisterExplorerMenuRequested(object sender, EventArgs e)
        {
            this.RegisterExplorerMenu();
        }

        private void OnWatchesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset of the watch collection recomputes the window through
            // UpdateEmptyStates; profile changes below take the same path.
            this.UpdateEmptyStates();
        }

        private void OnProfilesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateEmptyStates();
        }

        private void OnTrayVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateTrayIconVisibility();
        }

        private void OnStartServicesRequested(object sender, EventArgs e)
        {
            this.StartServices();
        }

        private void OnTrayExitClicked(object sender, EventArgs e)
        {
            // The popups are copied out before Clear, so they can still be closed after the
            // dictionary is emptied, and the loop stays valid even if closing a popup touches
            // activeTasks.
            List<QuickConvertPopup> list = this.activeTasks.Values.ToList<QuickConvertPopup>();
            this.activeTasks.Clear();
            foreach (QuickConvertPopup popup in list)
            {
                popup.Close();
            }
            // GetHistoryStore may return null, and then the flush is skipped rather than throwing.
            this.conversionLog.GetHistoryStore()?.Flush();
            this.historyView.SetCloseAllowed(true);
            this.historyView.Close();
            this.trayIcon.Dispose();
            // Teardown order is popups, history store, history view, tray icon, then application
            // shutdown.
            System.Windows.Application.Current.Shutdown();
        }

        private void OnSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Only records the flag; e.Cancel is left untouched, so the session end is not blocked
            // here.
            this.exitRequested = true;
        }

        private void OnHomeLinkMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Several link handlers pass this same resource id, so they all open one target.
            this.OpenPath(StringResources.Lookup(2038937156));
        }

        private void OnHomeLinkTextMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937156));
        }

        private void OnStopAllClicked(object sender, RoutedEventArgs e)
        {
            this.StopAllSessions();
        }

        private void OnAddFilesClicked(object sender, RoutedEventArgs e)
        {
            this.AddFilesAndConvert();
        }

        private void OnAddWatchClicked(object sender, RoutedEventArgs e)
        {
            this.AddNewWatch();
        }

        private void OnEditWatchClicked(object sender, RoutedEventArgs e)
        {
            this.EditSelectedWatch();
        }

        private void OnRemoveWatchesClicked(object sender, RoutedEventArgs e)
        {
            this.RemoveSelectedWatches();
        }

        private void OnWatchItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The context object carries the window and the clicked row into the deferred
            // ConvertSelectedRow call.
            MainWindow.WatchClickContext context = new MainWindow.WatchClickContext();
            context.owner = this;
            // Finds the row from the event's original source first, then falls back to the element
            // directly under the mouse.
            System.Windows.Controls.ListViewItem item = FindListViewItem(e.OriginalSource) ?? FindListViewItem(e.MouseDevice.DirectlyOver);
            context.row = ((item != null) ? item.Content : null) as WatchRow;
            // Clicks outside a WatchRow are ignored, as are clicks while isWatching is already
            // set, so a second click before the flag clears queues nothing.
            if ((context.row == null) || this.isWatching)
            {
                return;
            }
            // Marking the event handled stops the list from processing this mouse-down any
            // further.
            e.Handled = true;
            this.isWatching = true;
            // Input priority runs the conversion after the current input event has been fully
            // dispatched.
            this.Dispatcher.BeginInvoke(new Action(context.ConvertSelectedRow), DispatcherPriority.Input);
        }

        private void OnManualLinkClicked(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937241));
        }

        private void OnLogFolderClicked(object sender, RoutedEventArgs e)
        {
            this.OpenTempFolder();
        }

        private void ReportBug(object sender, RoutedEventArgs e)
        {
            // Bug reports and feedback open the same dialog with a capture of this window and
            // differ only in the title string id.
            BugReports.Show(this, StringResources.Lookup(2038901019), null, BugReports.Capture(this));
        }

        private void OnSupportLinkClicked(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937265));
        }

        private void OnContactLinkClicked(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038900665));
        }

        private void ReportFeedback(object sender, RoutedEventArgs e)
        {
            BugReports.Show(this, StringResources.Lookup(2038937290), null, BugReports.Capture(this));
        }

        private void OnAddFilesMenuClicked(object sender, RoutedEventArgs e)
        {
            this.AddFilesAndConvert();
        }

        private void OnToggleWatchesClicked(object sender, RoutedEventArgs e)
        {
            // Toggles from the static ConversionManager.WatchesOn value, not from any checkbox
            // state.
            this.SetWatchesOn(!ConversionManager.WatchesOn);
        }

        private void OnWatchesCheckedChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox (null) counts as off.
            this.SetWatchesOn(this.watchCheckBox.IsChecked.GetValueOrDefault());
        }

        private void OnQuickConvertButtonClicked(object sender, RoutedEventArgs e)
        {
            this.SetQuickConvertEnabled(!QuickConverts.Enabled, true);
        }

        private void OnShowSettingsTabClicked(object sender, RoutedEventArgs e)
        {
            this.mainTabs.SelectedItem = this.ruleSettingsTab;
        }

        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateHeaderLayout();
        }

        private void OnHomePageClicked(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937156));
        }

        private void OnClearHistoryClicked(object sender, RoutedEventArgs e)
        {
            this.conversionLog.ClearAll();
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            this.SetDropHighlight(false);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The events are static and hold delegates that reference this window, so leaving them
            // attached would keep a closed window alive and still receive calls; removing with a
            // new delegate works because delegate equality compares target and method.
            DocConversionAction.FreeEngineFailed -= new Action<Descriptor>(this.QueueItemUpdate);
            DocConversionAction.ConversionFinished -= new Action<ConversionRequest>(this.QueueStateUpdate);
        }

        private ImageSource GetIcon(IconName icon, string brushKey) => 
            IconFactory.Create(icon, (Brush) this.FindResource(brushKey), true);

        private void OnNavigationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowSelectedPanel();
        }

        private ConversionDetail GetDefaultConversionDetail() => 
            this.conversionManager.Settings.Get(StringResources.Lookup(2038905167));

        private void OnRuleTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowRuleDetails();
        }

        private void OnMainTabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, so only changes
            // raised by mainTabs itself are handled.
            if (!ReferenceEquals(e.OriginalSource, this.mainTabs))
            {
                return;
            }
            TabItem previousTab = this.lastTab;
            this.lastTab = this.mainTabs.SelectedItem as TabItem;
            // Acts only when leaving rulesTab for another tab while a document window is open.
            if (!ReferenceEquals(previousTab, this.rulesTab) || ReferenceEquals(this.lastTab, this.rulesTab) || (this.currentDocumentWindow == null))
            {
                return;
            }
            // When ConfirmDiscardChanges returns false the switch is undone. lastTab is set back at once, and the
            // reselection is queued because setting SelectedItem inside its own change handler is
            // avoided. Example: rules to settings is refused, so later SelectedItem becomes
            // rulesTab again; that raises this handler with previousTab and lastTab both rulesTab,
            // and it returns at the check above.
            if (!this.currentDocumentWindow.ConfirmDiscardChanges())
            {
                this.lastTab = this.rulesTab;
                DispatcherExtensions.BeginInvokeOnUi(this, new Action(this.ReturnToPriorTab));
            }
        }

        private void ReturnToPriorTab()
        {
            this.mainTabs.SelectedItem = this.rulesTab;
        }

        private ImageSource GetTintedIcon(IconName icon, string brushKey) => 
            IconFactory.Create(icon, (Brush) this.FindResource(brushKey), true);

        private void OnInstallProgress(LibreOfficeInstaller.InstallProgress progress)
        {
            MainWindow.InstallProgressContext context = new MainWindow.InstallProgressContext();
            context.owner = this;
            context.progress = progress;
            // Queued on the window's dispatcher so the context's Report runs on the UI thread,
            // whichever thread reported the progress.
            this.Dispatcher.BeginInvoke(new Action(context.Report));
        }

        private void OpenSelectedSourceFolder()
        {
            this.OpenSelectedFolder(true);
        }

        private void OpenSelectedOutputFolder()
        {
            this.OpenSelectedFolder(false);
        }

        private void OnTrayIconDoubleClick(object sender, EventArgs e)
        {
            this.ShowFromTray();
        }

        private void OnTrayIconMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a right-button release opens listContextMenu; a left double-click restores the
            // window instead.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.listContextMenu.IsOpen = true;
            }
        }

        private void DeleteStaleDownloads()
        {
            this.updateState.DeleteStaleDownloads();
        }

        private void OnHistoryButtonClick(object sender, RoutedEventArgs e)
        {
            this.ShowHistoryWindow();
        }

        private void OnHeaderMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ShowHistoryWindow();
        }

        private void OnHeaderMouseEnter(object sender, MouseEventArgs e)
        {
            // Enter and leave swap the header background between two brushes found by resource
            // key; a missing key makes FindResource throw.
            this.headerBorder.Background = (Brush) this.FindResource(StringResources.Lookup(2038937281));
        }

        private void OnHeaderMouseLeave(object sender, MouseEventArgs e)
        {
            this.headerBorder.Background = (Brush) this.FindResource(StringResources.Lookup(2038907820));
        }

        private void OnFilterInitialClicked(object sender, RoutedEventArgs e)
        {
            // Each outcome button keeps the current countsSessionId and passes a fixed outcome to
            // SelectSession.
            this.SelectSession(this.countsSessionId, ConversionHistory.ConversionOutcome.Initial);
        }

        private void OnFilterInProgressClicked(object sender, RoutedEventArgs e)
        {
            this.SelectSession(this.countsSessionId, ConversionHistory.ConversionOutcome.InProgress);
        }

        private void OnFilterDoneClicked(object sender, RoutedEventArgs e)
        {
            this.SelectSession(this.countsSessionId, ConversionHistory.ConversionOutcome.Done);
        }

        private void OnFilterErrorClicked(object sender, RoutedEventArgs e)
        {
            this.SelectSession(this.countsSessionId, ConversionHistory.ConversionOutcome.Error);
        }

        private bool MatchesHistoryFilter(object item)
        {
            HistoryRow row = (HistoryRow) item;
            // A null filterText or an empty historyFilter disables that test, so with both unset
            // every row passes. Example: filterText "A" with no outcome keeps all rows of session
            // "A". The cast throws if the item is not a HistoryRow.
            return ((this.filterText == null) || (row.SessionId == this.filterText)) && (!this.historyFilter.HasValue || (row.Outcome == this.historyFilter.Value) || (row.Action == this.historyFilter.Value));
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // Stopping on the first tick turns a burst of history updates into one UpdateCounts
            // call.
            this.refreshTimer.Stop();
            this.UpdateCounts();
        }

        private void OnHistoryUpdated(object sender, EventArgs e)
        {
            this.refreshTimer.Start();
        }

        private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RefreshSessionChoices();
        }

        private void OnSessionChoiceChanged(object sender, SelectionChangedEventArgs e)
        {
            // While isFiltering is set, selection changes are ignored, so code that sets the
            // picker or the radios under that flag does not write back into the filters.
            if (this.isFiltering)
            {
                return;
            }
            // No selection, or an item that is not a HistorySessionChoice, yields null, which
            // removes the session filter.
            this.filterText = (this.GetSessionPicker().SelectedItem as MainWindow.HistorySessionChoice)?.Id;
            this.RefreshRows();
        }

        private void OnOutcomeFilterChanged(object sender, RoutedEventArgs e)
        {
            if (this.isFiltering)
            {
                return;
            }
            // FilterFromRadio maps the clicked radio button to an optional outcome, which replaces
            // historyFilter before the rows refresh.
            this.historyFilter = this.FilterFromRadio((RadioButton) sender);
            this.RefreshRows();
        }

        private bool MatchesSelectedSession(HistoryRow row) => 
            (row.SessionId == this.filterText);

        private bool IsNotSelected(HistoryRow row) => 
            !this.selectedHistoryRows.Contains(row);

        private void ShowAbout(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937323));
        }

        private void OnAutoCheckChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox is passed as false.
            UpdateService.SetAutoCheck(this.autoCheckCheckBox.IsChecked.GetValueOrDefault());
        }

        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until OnUpdateCheckCompleted enables it again, so this
            // button cannot start a second check while one is pending.
            this.checkNowButton.IsEnabled = false;
            this.updateStatusText.Text = Localizer.Translate(StringResources.Lookup(2038937379));
            UpdateService.CheckNow(new Action<UpdateCheckResult>(this.OnUpdateCheckCompleted));
        }

        private void OnUpdateCheckCompleted(UpdateCheckResult result)
        {
            this.checkNowButton.IsEnabled = true;
            // Three cases: on error, the text is built from the part of ErrorMessage before the
            // first ';' (for "x;y" that is "x"); without error and with a null Source a fixed
            // translated text is shown; a found update passes null.
            this.RefreshVersionInfo(result.HasError() ? Localizer.FormatText(StringResources.Lookup(2038937457), new object[] { result.ErrorMessage.Split(new char[] { ';' })[0] }) : ((result.Latest == null) ? Localizer.Translate(StringResources.Lookup(2038937421)) : null));
        }

        private void OnInstallNowClicked(object sender, RoutedEventArgs e)
        {
            this.InstallUpdate();
        }

        private void OnWhatsNewClicked(object sender, RoutedEventArgs e)
        {
            this.OpenPath(StringResources.Lookup(2038937156));
        }

        private void OnRestoreSkippedClicked(object sender, RoutedEventArgs e)
        {
            UpdateService.ClearSkippedVersion();
            this.RefreshVersionInfo(null);
        }

        private void OnUpdateBannerClicked(object sender, RoutedEventArgs e)
        {
            // When GetPendingUpdate returns settings the update is installed; otherwise the same
            // link as the home handlers is opened. OnDismissedUpdateClicked below does the same.
            if (UpdateService.GetPendingUpdate() != null)
            {
                this.InstallUpdate();
            }
            else
            {
                this.OpenPath(StringResources.Lookup(2038937156));
            }
        }

        private void OnReleaseNotesClicked(object sender, RoutedEventArgs e)
        {
            // Prefers GetPendingUpdate and falls back to GetLatestInfo; null settings give a null
            // path, which is still passed to IsWebUrl, and the path is opened only when that check
            // accepts it.
            UpdateEntry settings = UpdateService.GetPendingUpdate() ?? UpdateService.GetLatestInfo();
            string path = (settings != null) ? settings.Path : null;
            if (IsWebUrl(path))
            {
                this.OpenPath(path);
            }
        }

        private void OnDismissedUpdateClicked(object sender, RoutedEventArgs e)
        {
            if (UpdateService.GetPendingUpdate() != null)
            {
                this.InstallUpdate();
            }
            else
            {
                this.OpenPath(StringResources.Lookup(2038937156));
            }
        }

        private void OnUpdateStateChanged(object sender, EventArgs e)
        {
            // Both the banner and the version text are refreshed on every update-state change.
            this.RefreshUpdateBanner();
            this.RefreshVersionInfo(null);
        }

        private ImageSource GetBrushedIcon(IconName icon, string brushKey) => 
            IconFactory.Create(icon, (Brush) this.FindResource(brushKey), true);

        private void OnExplorerMenuToggled(object sender, RoutedEventArgs e)
        {
            // Each Explorer-menu handler writes one field of explorerMenuSettings and then saves
            // and refreshes through SaveAndRefresh.
            this.explorerMenuSettings.Enabled = this.ContextMenuToggle.IsChecked.GetValueOrDefault();
            this.SaveAndRefresh(true);
        }

        private void OnPresetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored while isExplorerMenuDirty is set.
            if (this.isExplorerMenuDirty)
            {
                return;
            }
            // No selection, an item that is not a ComboBoxItem, or a Tag that is not a string all
            // store an empty string, so this handler never sets Preset to null.
            this.explorerMenuSettings.Preset = (this.PresetComboBox.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty;
            this.SaveAndRefresh(true);
        }

        private void OnAskPresetToggled(object sender, RoutedEventArgs e)
        {
            this.explorerMenuSettings.AskPreset = this.AskPresetToggle.IsChecked.GetValueOrDefault();
            this.SaveAndRefresh(true);
        }

        private void OnShowExplorerSettingsClicked(object sender, RoutedEventArgs e)
        {
            this.mainTabs.SelectedItem = this.ruleSettingsTab;
            this.mainNavList.SelectedItem = this.navItemFiles;
        }

        private bool IsCurrentPreset(ComboBoxItem item) => 
            string.Equals((string) item.Tag, this.explorerMenuSettings.Preset ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);

        private void OnQuickConvertToggleClicked(object sender, RoutedEventArgs e)
        {
            this.SetQuickConvertEnabled(this.QuickConvertToggle.IsChecked.GetValueOrDefault(), true);
        }

        private void OnManageClicked(object sender, RoutedEventArgs e)
        {
            this.SetQuickConvertEnabled(true, true);
        }

        private void OnAddProfileClicked(object sender, RoutedEventArgs e)
        {
            this.AddNewProfile();
        }

        private void OnEditProfileClicked(object sender, RoutedEventArgs e)
        {
            // Without a selected profile nothing happens; the delete handler below is guarded the
            // same way.
            if (this.GetSelectedProfile() != null)
            {
                this.EditProfile(this.GetSelectedProfile());
            }
        }

        private void OnDeleteProfileClicked(object sender, RoutedEventArgs e)
        {
            if (this.GetSelectedProfile() != null)
            {
                this.RemoveProfile(this.GetSelectedProfile(), true);
            }
        }

        private void OnProfileDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click must land on a list item, so double-clicking empty space does not
            // edit the profile that is still selected.
            if ((FindListViewItem(e.OriginalSource) != null) && (this.GetSelectedProfile() != null))
            {
                this.EditProfile(this.GetSelectedProfile());
            }
        }

        private void OnProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateProfileButtons();
            // Flashing is skipped while saving and while the left button is down; a mouse
            // selection is flashed on release by OnProfileMouseUp, so keyboard selection flashes
            // here.
            if (!this.isSaving && (Mouse.LeftButton != MouseButtonState.Pressed))
            {
                this.FlashProfileWindow(this.GetSelectedProfile());
            }
        }

        private void OnProfileMouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListViewItem item = FindListViewItem(e.OriginalSource);
            if (item != null)
            {
                // A row whose DataContext is not a QuickConvertRow passes null.
                this.FlashProfileWindow((item.DataContext as QuickConvertRow)?.Profile);
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Queued so the popups check their placement after the display-change event has
            // returned.
            this.Dispatcher.BeginInvoke(new Action(this.CheckPopupPlacements));
        }

        private void CheckPopupPlacements()
        {
            // Iterates a copy, so a popup that changes activeTasks while checking its placement
            // does not break the loop.
            foreach (QuickConvertPopup popup in this.activeTasks.Values.ToList<QuickConvertPopup>())
            {
                popup.CheckScreenPlacement();
            }
        }

        private void OnAppearanceChanged(object sender, EventArgs e)
        {
            // Every open popup reapplies its appearance before the profile list is reloaded.
            foreach (QuickConvertPopup popup in this.activeTasks.Values)
            {
                popup.ApplyAppearance();
            }
            this.ReloadProfileList();
        }

        private void TurnOffQuickConvert()
        {
            this.SetQuickConvertEnabled(false, false);
        }

        private void EndActiveOperation()
        {
            // Does nothing when no session is active.
            this.activeProgressWindow?.EndOperation();
        }
    }
}
