/*
 * Holds the main window's helper classes, which carry state from event handlers, progress
 * callbacks and background tasks back into the window. The progress reporters take reports from
 * conversion work on any thread and post every update through the UI dispatcher before touching
 * dialogs or window fields. File collection for a run works like this: ConversionRunState collects
 * files on a worker task while a DispatcherTimer polls a shared counter, then ConvertContinuation
 * resumes on the UI thread and either ends the dialog or queues the files. Two async state
 * machines drive the entry reload and the engine install, and each re-enables the window and
 * clears its cancellation source only once the awaited work has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.Conversions.Engines;
using ObroTra.ShellIntegration;
using ObroTra.UIComponents;
using MenuItem = System.Windows.Controls.MenuItem;

namespace App.Attachments
{
	public sealed partial class MainWindow : Window
	{
		private void ConvertWithProfile(QuickConvertProfile profile)
		{
			this.RemoveProfile(profile, true);
		}

		/// <summary>
		/// ProfileWindowEntry.OnSessionEnded posts this through the dispatcher, so the flags are
		/// read again when it runs rather than when it was queued.
		/// </summary>
		private void TryStartQuickConvert()
		{
			// The double negation reduces to "quick convert is enabled and no exit has been
			// requested"; either flag failing skips the restart.
			if (!(!QuickConverts.Enabled || exitRequested))
			{
				this.SetQuickConvertEnabled(true, false);
			}
		}

		/// <summary>
		/// Static delegate slots shared across the window; each starts null, and invoking one
		/// before it is assigned throws NullReferenceException.
		/// </summary>
		[Serializable]
		private sealed partial class DelegateCache
		{
			public static readonly DelegateCache Instance = new DelegateCache();

			public static Func<IconName, ImageSource> ImageSourceSelector;

			public static Func<ComboKey, bool> IsProfileEnabled;

			public static Func<ConversionOptions, IEnumerable<Pair<ConversionOptions, string>>> EntriesSelector;

			public static Func<Pair<ConversionOptions, string>, string> ConversionTupleSelector;

			public static Func<Pair<ConversionOptions, string>, Dictionary<string, string>> ConversionOptionsSelector;

			/// <summary>
			/// Groups are keyed by the ten-field tuple from ConversionTupleFactory.CreateTuple. The
			/// result keeps the first seven fields of the key's shape, then ends with a bool, a
			/// string array and an options dictionary.
			/// </summary>
			public static Func<IGrouping<TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, string, string, bool>, Pair<ConversionOptions, string>>, TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>>> GroupToTupleSelector;

			public static Func<TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>>, bool> TupleFilter;

			public static Func<Dictionary<string, string>, bool> OptionsFilter;

			public static Func<string, string> ValueSelector;

			public static Func<ConversionEntryHandler, bool> EntryFilter;

			public static Func<ConversionEntryHandler, int> EntryOrderKey;

			public static Func<ConversionEntryHandler, int> EntrySortKey;

			public static Func<ConversionEntryHandler, bool> IsEntryActive;

			public static Func<ConversionEntryHandler, bool> IsEntryReady;

			public static Func<HistoryRow, bool> IsRowVisible;

			public static Func<HistoryRow, bool> IsRowSelectable;

			public static Func<HistoryRow, bool> IsRowFailed;

			public static Func<HistoryRow, bool> IsRowDone;

			public static Func<HistoryRow, string> RowSourceName;

			public static Func<string, bool> IsNonEmptyText;

			public static Func<ConversionSession, HistorySessionChoice> SessionToChoice;

			public static Func<HistoryRow, bool> IsRowPending;

			public static Func<HistoryRow, bool> IsRowRunning;

			public static Func<HistoryRow, bool> IsRowCancelable;

			public static Func<HistoryRow, bool> IsRowRetryable;

			public static Func<Descriptor, string> ChoiceTextSelector;

			public static Func<HistoryRow, bool> IsRowOpenable;

			public static Func<HistoryRow, bool> IsRowRemovable;

			public static Func<HistoryRow, string> RowDisplayName;

			public static Func<IGrouping<string, HistoryRow>, int> GroupCountKey;

			public static Func<IGrouping<string, HistoryRow>, string> GroupNameKey;

			public static Func<HistoryRow, bool> IsRowHistorical;

			public static RoutedEventHandler HandleSelectionChanged;

			public static Func<QuickConvertProfile, bool> IsProfileActive;

			public static Func<QuickConvertProfile, QuickConvertRow> ProfileToRow;
		}

		private sealed class SessionChoiceContext
		{
			public HashSet<string> knownSessionIds;

			public MainWindow owner;

			/// <summary>
			/// The id that matches the window's current filterText counts as known even when it is
			/// absent from the set, so the session being filtered on stays listed.
			/// </summary>
			internal bool IsKnownSession(ConversionSession session)
			{
				return knownSessionIds.Contains(session.Id) || session.Id == owner.filterText;
			}

			internal bool IsCurrentChoice(HistorySessionChoice choice)
			{
				return choice.Id == owner.filterText;
			}
		}

		private sealed class ConvertContinuation
		{
			public Task<string[]> convertTask;

			public ConversionRunState job;

			/// <summary>
			/// Posted to the UI thread by ConversionRunState.OnFilesCollected after collection
			/// ends, whether it succeeded, faulted or was cancelled.
			/// </summary>
			internal void FinishConvert()
			{
				// Stopped first so the scanning count stops updating before the dialog is ended or
				// handed on.
				job.progressTimer.Stop();
				// A fault that happens after cancellation was requested is not logged, because it
				// is treated as part of the cancel.
				if (convertTask.IsFaulted && !job.cancelToken.IsCancellationRequested)
				{
					log.Warn(StringResources.Lookup(2038931712), convertTask.Exception);
				}
				// Result is read only on the success path; reading it on a faulted or cancelled
				// task would throw AggregateException here on the UI thread.
				if (convertTask.IsFaulted || convertTask.IsCanceled || job.cancelToken.IsCancellationRequested)
				{
					job.progressReporter.EndOperation();
				}
				else
				{
					job.owner.QueueConversionFiles(job.progressReporter, job.profile, convertTask.Result, job.options, job.outputName, job.silent);
				}
			}
		}

		private sealed class ItemClickHandler
		{
			public string path;

			public MainWindow owner;

			/// <summary>
			/// Each menu item gets its own handler instance, so a click opens the path captured for
			/// that item.
			/// </summary>
			internal void OnItemClick(object sender, RoutedEventArgs e)
			{
				owner.OpenPath(path);
			}
		}

		private sealed class ConversionTupleFactory
		{
			public string defaultSaveFolder;

			/// <summary>
			/// Builds the grouping key that decides which files can share one conversion batch.
			/// </summary>
			internal TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, string, string, bool> CreateTuple(Pair<ConversionOptions, string> item)
			{
				// The target type is lowercased, a missing template path falls back to
				// defaultSaveFolder and a null SaveIn becomes empty. The ninth field holds the
				// lowercased source directory only for nested, non-recursive items with no SaveIn,
				// for example "C:\In\A.docx" gives "c:\in", which splits such files by folder.
				// Every other item gets an empty string there and groups only by its other fields.
				return new TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, string, string, bool>(item.GetFirst().IsNested(), item.GetFirst().IsRecursive(), item.GetFirst().ToType.ToLowerInvariant(), item.GetFirst().GetTemplatePath() ?? defaultSaveFolder, item.GetFirst().GetConversionDetail(), item.GetFirst().SaveIn ?? string.Empty, item.GetFirst().IsIncluded(), DocConversionAction.GetDocConversionFromFilename(item.GetSecond()), (item.GetFirst().IsNested() && !item.GetFirst().IsRecursive() && string.IsNullOrEmpty(item.GetFirst().SaveIn)) ? (Path.GetDirectoryName(item.GetSecond()) ?? string.Empty).ToLowerInvariant() : string.Empty, item.GetFirst().IsEnabled());
			}
		}

		/// <summary>
		/// Drives an async void routine that clears the cache on the thread pool, reloads
		/// conversion entries and then unlocks the window.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct RefreshEntriesStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncVoidMethodBuilder builder;

			public MainWindow owner;

			private TaskAwaiter awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				// A state of 0 means resuming after DeleteStaleDownloads; any other value means first entry.
				int num = state;
				MainWindow window = owner;
				try
				{
					// The window is locked only on first entry, so resuming does not repeat the
					// setup.
					if (num != 0)
					{
						window.mainTabs.IsEnabled = false;
						window.isAutoSelecting = true;
						window.UpdateStatusDisplay();
					}
					try
					{
						TaskAwaiter taskAwaiter;
						if (num != 0)
						{
							// DeleteStaleDownloads runs off the UI thread; the continuation comes back
							// through the builder on the captured context.
							taskAwaiter = Task.Run(window.DeleteStaleDownloads).GetAwaiter();
							// When the task is still running, the awaiter is saved, the state is
							// set to 0 and the method returns; the builder calls MoveNext again on
							// completion.
							if (!taskAwaiter.IsCompleted)
							{
								num = (state = 0);
								awaiter = taskAwaiter;
								builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
								return;
							}
						}
						else
						{
							taskAwaiter = awaiter;
							awaiter = default(TaskAwaiter);
							num = (state = -1);
						}
						// GetResult rethrows any DeleteStaleDownloads exception, so the catch below logs it
						// and the entries are not reloaded.
						taskAwaiter.GetResult();
						if (DocConversionAction.IsLiced())
						{
							window.mainTabs.SelectedItem = window.convertTab;
						}
						window.conversionManager.LoadEntries();
						foreach (ConversionEntry conversion in window.conversionManager.GetConversions())
						{
							window.favoriteStore.AddRow(conversion);
						}
					}
					catch (Exception ex)
					{
						log.Error(StringResources.Lookup(2038931930), ex);
					}
					finally
					{
						// The finally block also runs on the early return above; the num < 0 guard
						// keeps the window locked until the awaited work really completes.
						if (num < 0)
						{
							window.isAutoSelecting = false;
							window.UpdateStatusDisplay();
							window.mainTabs.IsEnabled = true;
							window.autoCloseEnabled = true;
							// The idle timer starts only when items are waiting, so an empty queue
							// does not trigger idle processing.
							if (window.pendingItems.Count > 0)
							{
								window.idleTimer.Start();
							}
							if (window.isShellHost && QuickConverts.Enabled)
							{
								window.SetQuickConvertEnabled(true, false);
							}
							if (window.isShellHost)
							{
								window.SubscribeUpdates();
							}
						}
					}
				}
				catch (Exception exception)
				{
					// State -2 marks the routine as finished; an exception that escapes, for
					// example from the finally block, goes to the async void builder, which raises
					// it on the synchronization context.
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		private sealed partial class PendingCountUpdate
		{
			public MainWindow owner;

			public int count;
		}

		private sealed class RowSourceFilter
		{
			public HashSet<string> activeSources;

			internal bool IsSourceActive(HistoryRow row)
			{
				return activeSources.Contains(row.Source);
			}
		}

		private sealed class FormatFilter
		{
			public string filterText;

			public HashSet<string> excludedItems;

			public Func<string, bool> predicate;

			internal bool MatchesFilterText(string value)
			{
				return DocConversionAction.CanConvertTo(value, filterText);
			}

			internal bool IsNotExcluded(string value)
			{
				return !excludedItems.Contains(value);
			}

			internal bool IsNotExcludedAlt(string value)
			{
				return !excludedItems.Contains(value);
			}
		}

		private sealed class LanguageHandlers
		{
			public string languageTag;

			public MainWindow owner;

			internal bool IsLanguageItem(ComboBoxItem item)
			{
				return (string)item.Tag == languageTag;
			}

			internal void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
			{
				Localizer.SaveLanguage((owner.LanguageBox.SelectedItem as ComboBoxItem)?.Tag as string ?? string.Empty);
			}
		}

		private sealed class SessionFactory
		{
			public ConversionOptions profile;

			internal Pair<ConversionOptions, string> CreateSession(string path)
			{
				return new Pair<ConversionOptions, string>(profile, path);
			}
		}

		/// <summary>
		/// Progress sink for one TransferProgressWindow; the target name and cancellation token are
		/// captured once at construction and never change.
		/// </summary>
		private sealed class ConversionCompletionHandler : ConversionEntry.IConversionProgress
		{
			private readonly MainWindow owner;

			private readonly TransferProgressWindow job;

			private readonly string jobName;

			private readonly CancellationToken cancelToken;

			public ConversionCompletionHandler(MainWindow ownerWindow, TransferProgressWindow progressWindow)
			{
				owner = ownerWindow;
				job = progressWindow;
				jobName = progressWindow.GetSessionId();
				cancelToken = progressWindow.GetCancellationToken();
			}

			public CancellationToken Token
			{
				get
				{
					return cancelToken;
				}
			}

			/// <summary>
			/// Every dialog update is posted through the UI dispatcher, so worker threads never
			/// touch the window directly.
			/// </summary>
			public void RunOnDialog(Action<TransferProgressWindow> action)
			{
				DispatcherExtensions.BeginInvokeOnUi(owner, delegate
				{
					action(job);
				});
			}

			public void ReportProgress(IList<string> listMessageKeys)
			{
				// Copies the list so the posted delegate sees the keys as they were at report
				// time.
				List<string> readmes = listMessageKeys.ToList();
				RunOnDialog(delegate(TransferProgressWindow dialog)
				{
					dialog.AddPendingFiles(readmes);
				});
			}

			public void ReportProgress(OptionValue tag)
			{
				RunOnDialog(delegate(TransferProgressWindow dialog)
				{
					dialog.ReportItemResult(tag.GetName(), tag.GetKind(), tag.GetText());
				});
			}

			public void ReportCompleted()
			{
				DispatcherExtensions.BeginInvokeOnUi(owner, Finish);
			}

			private void Finish()
			{
				// The count is changed only inside this UI-thread callback, so the shown
				// decrements never race each other.
				owner.pendingCount--;
				// A paused dialog is left open; only a running one is ended.
				if (!job.IsPaused())
				{
					job.EndOperation();
				}
				owner.CloseIfIdle();
			}
		}

		private sealed class DropContext
		{
			public MainWindow owner;

			public string[] values;
		}

		private sealed class LinkHighlighter
		{
			public MainWindow owner;

			public List<Descriptor> runs;

			public Span span;

			internal void OnLinkClick(object sender, MouseButtonEventArgs e)
			{
				// Marking the event handled stops the click from bubbling to parent elements of
				// the link.
				e.Handled = true;
				owner.SelectSessionsByIds(runs.Select((Descriptor item) => item.GetRuleName()).ToList());
			}

			internal void OnLinkEnter(object sender, MouseEventArgs e)
			{
				// The underline appears on hover and is cleared on leave, so the span looks like a
				// link only while the pointer is over it.
				span.TextDecorations = TextDecorations.Underline;
			}

			internal void OnLinkLeave(object sender, MouseEventArgs e)
			{
				span.TextDecorations = null;
			}
		}

		private sealed class WatchClickContext
		{
			public WatchRow row;

			public MainWindow owner;

			internal void ConvertSelectedRow()
			{
				try
				{
					// A null lookup result skips the edit, but the list selection is still
					// cleared.
					ConversionEntry conversionEntry = owner.favoriteStore.FindConversion(row, owner.conversionManager);
					if (conversionEntry != null)
					{
						owner.EditWatch(conversionEntry, owner.favoriteStore.GetRows().IndexOf(row));
					}
					owner.filesList.SelectedItems.Clear();
				}
				finally
				{
					owner.isWatching = false;
				}
			}
		}

		private sealed class EventInvoker
		{
			public Action action;

			/// <summary>
			/// Adapts a plain Action to the RoutedEventHandler signature; sender and args are
			/// ignored.
			/// </summary>
			internal void OnInvoke(object sender, RoutedEventArgs e)
			{
				action();
			}
		}

		private sealed class ConversionLaunchState
		{
			public MainWindow owner;

			public ConversionCompletionHandler progress;

			/// <summary>
			/// The window status is updated by a direct call on the caller's thread, while the
			/// dialog update is posted to the UI thread.
			/// </summary>
			internal void RunFileOperation(string text, string auxText, string tag)
			{
				owner.ReportConversionStatus(text, auxText, tag);
				progress.RunOnDialog(delegate(TransferProgressWindow dialog)
				{
					dialog.HandleFileStatus(text, auxText, tag);
				});
			}
		}

		/// <summary>
		/// Per-entry progress holder with its own cancellation source. The reported fields are
		/// written only inside UI-thread callbacks, so UI readers see values from one report at a
		/// time.
		/// </summary>
		private sealed partial class ConversionEntryHandler : ConversionEntry.IConversionProgress
		{
			private string status;

			private List<string> outputPaths;

			private int progressValue;

			private readonly MainWindow owner;

			private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();

			public ConversionEntryHandler(MainWindow ownerWindow)
			{
				owner = ownerWindow;
			}

			public string GetStatus()
			{
				return status;
			}

			public void SetStatus(string value)
			{
				status = value;
			}

			public List<string> OutputPaths()
			{
				return outputPaths;
			}

			private void SetOutputPaths(List<string> value)
			{
				outputPaths = value;
			}

			public int Progress()
			{
				return progressValue;
			}

			private void SetProgress(int value)
			{
				progressValue = value;
			}

			public CancellationToken Token
			{
				get
				{
					return cancelSource.Token;
				}
			}

			public bool IsCancelRequested()
			{
				return cancelSource.IsCancellationRequested;
			}

			public void RequestCancel()
			{
				cancelSource.Cancel();
			}

			private void RunOnUi(Action update)
			{
				DispatcherExtensions.BeginInvokeOnUi(owner, update);
			}

			public void ReportProgress(IList<string> listMessageKeys)
			{
				List<string> readmes = listMessageKeys.ToList();
				RunOnUi(delegate
				{
					// Messages are joined with a blank line between them, for example ["a","b"]
					// becomes "a", two newlines, "b". Progress is reset to 0 because a list report
					// carries no percentage.
					status = string.Join(Environment.NewLine + Environment.NewLine, readmes);
					outputPaths = readmes;
					progressValue = 0;
				});
			}

			public void ReportProgress(OptionValue tag)
			{
				RunOnUi(delegate
				{
					status = tag.GetText();
					progressValue++;
				});
			}

			public void ReportCompleted()
			{
				// On completion the handler removes itself from activeRuns on the UI thread.
				RunOnUi(RemoveFromQueue);
			}

			private void RemoveFromQueue()
			{
				owner.activeRuns.Remove(this);
			}
		}

		private sealed partial class SessionHolder
		{
			public ConversionSession session;
		}

		private sealed class ProfileWindowEntry
		{
			public string sessionKey;

			public QuickConvertPopup runningConversion;

			public MainWindow owner;

			internal void OnSessionEnded(object sender, EventArgs e)
			{
				// The key is removed only when it still maps to this same popup, so an ended
				// session cannot remove a newer popup registered under the same key.
				if (owner.activeTasks.TryGetValue(sessionKey, out var value) && value == runningConversion)
				{
					owner.activeTasks.Remove(sessionKey);
					// The restart is posted rather than called directly, so it runs after this
					// event handler returns.
					if (QuickConverts.Enabled && !owner.exitRequested && owner.TryAcquireConversionSlot())
					{
						log.Warn(StringResources.Lookup(2038931674));
						owner.Dispatcher.BeginInvoke(new Action(owner.TryStartQuickConvert));
					}
				}
			}
		}

		private sealed class SettingsChangeHandler
		{
			public LicenseKind profile;

			public MainWindow owner;

			internal bool IsSelectedMode(ComboBoxItem item)
			{
				// Unboxes the item's Tag; a Tag that is not a LicenseKind throws
				// InvalidCastException.
				return (LicenseKind)item.Tag == profile;
			}

			internal void OnModeChanged(object sender, SelectionChangedEventArgs e)
			{
				ConversionSettings.SetEdition((LicenseKind)((ComboBoxItem)owner.ModeBox.SelectedItem).Tag);
				owner.RefreshLibreOfficeState();
			}

			internal void OnThreadCountChanged(object sender, SelectionChangedEventArgs e)
			{
				ConversionSettings.SetMaxThreads((int)((ComboBoxItem)owner.ThreadCountBox.SelectedItem).Tag);
			}

			internal void OnEnabled(object sender, RoutedEventArgs e)
			{
				ConversionSettings.SetEnabled(true);
				owner.RefreshLibreOfficeState();
			}

			internal void OnDisabled(object sender, RoutedEventArgs e)
			{
				ConversionSettings.SetEnabled(false);
				owner.RefreshLibreOfficeState();
			}

			internal void OnInstallClick(object sender, RoutedEventArgs e)
			{
				owner.InstallLibreOfficeAsync();
			}

			internal void OnCancel(object sender, RoutedEventArgs e)
			{
				// The null-conditional makes this a no-op when no install is running, because
				// InstallLibreOfficeStateMachine sets cancellation to null when it ends.
				owner.cancellation?.Cancel();
			}

			internal void OnUninstallClick(object sender, RoutedEventArgs e)
			{
				owner.UninstallLibreOffice();
			}

			internal void OnReinstallClick(object sender, RoutedEventArgs e)
			{
				owner.InstallLibreOfficeAsync();
			}

			internal void OnBrowseClick(object sender, RoutedEventArgs e)
			{
				owner.BrowseForLibreOffice();
			}

			internal void OnClosed(object sender, EventArgs e)
			{
				owner.cancellation?.Cancel();
			}

			internal void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
			{
				// The engine state is refreshed only when the window becomes visible, not when it
				// is hidden.
				if (owner.IsVisible)
				{
					owner.RefreshLibreOfficeState();
				}
			}
		}

		private sealed class ContextMenuHandler
		{
			public MainWindow owner;

			public ContextMenu menu;

			internal void OnShowWindowClick(object sender, RoutedEventArgs e)
			{
				owner.ShowFromTray();
			}

			internal void OnSettingsClick(object sender, RoutedEventArgs e)
			{
				owner.ShowFromTray();
				owner.OnShowSettingsTabClicked(sender, e);
			}

			internal void OnMenuToggle(object sender, RoutedEventArgs e)
			{
				owner.SetQuickConvertEnabled(owner.autoConvertItem.IsChecked, true);
			}

			internal void OnQuitClick(object sender, RoutedEventArgs e)
			{
				owner.ExitApplication();
			}

			internal void OnMenuOpened(object sender, RoutedEventArgs e)
			{
				// A menu that has no native window yet is skipped. Bringing its window to the
				// foreground lets a tray menu close when the user clicks elsewhere, as Win32
				// requires.
				if (PresentationSource.FromVisual(menu) is HwndSource hwndSource)
				{
					SetForegroundWindow(hwndSource.Handle);
				}
			}
		}

		private sealed class ProgressWindowContext
		{
			public MainWindow owner;

			public TransferProgressWindow progressWindow;

			internal void OnClosed(object sender, EventArgs e)
			{
				// Progress is hidden in every open quick-convert popup once the dialog closes.
				foreach (QuickConvertPopup value in owner.activeTasks.Values)
				{
					value.HideProgress();
				}
				// activeProgressWindow is cleared only when it still points at this dialog, so a newer
				// dialog stays tracked.
				if (owner.activeProgressWindow == progressWindow)
				{
					owner.activeProgressWindow = null;
				}
				owner.CloseIfIdle();
			}
		}

		private sealed partial class EngineHolder
		{
			public MainWindow owner;

			public UndoRecord record;
		}

		private sealed class FormatItemState
		{
			public string formatName;

			public CheckBox checkBox;

			public FormatChips formatChips;

			public MainWindow owner;

			public Predicate<string> matchPredicate;

			internal void OnCheckChanged(object sender, RoutedEventArgs e)
			{
				// All case variants are removed before re-adding, so toggling never leaves
				// duplicates. For example, ["PDF"] with formatName "pdf" becomes ["pdf"] when
				// unchecked and [] when checked. The predicate is created on first use and reused.
				owner.explorerMenuSettings.OffTypes.RemoveAll(matchPredicate ?? (matchPredicate = new Predicate<string>(IsSameFormat)));
				if (!checkBox.IsChecked.GetValueOrDefault())
				{
					owner.explorerMenuSettings.OffTypes.Add(formatName);
				}
				owner.SaveAndRefresh(true);
			}

			internal bool IsSameFormat(string format)
			{
				return string.Equals(format, formatName, StringComparison.OrdinalIgnoreCase);
			}

			internal void OnFormatsChanged(object sender, EventArgs e)
			{
				// Stores a copy of the chip list, so later changes to the chips do not alias the
				// saved settings.
				owner.explorerMenuSettings.Formats[formatName] = formatChips.Formats.ToList();
				owner.SaveAndRefresh(false);
			}
		}

		private sealed class ColumnWidthCalculator
		{
			public Size availableSize;

			public MainWindow owner;

			internal double MeasureWidth(FrameworkElement element)
			{
				// Measure must run before DesiredSize is read, otherwise the width can be stale or
				// zero.
				element.Measure(availableSize);
				return element.DesiredSize.Width;
			}

			internal double GetColumnWidth(FrameworkElement element, int index)
			{
				// Hidden and collapsed elements report 0 so they take no column space; visible
				// ones use the stored width at that index.
				if (element.Visibility != Visibility.Visible)
				{
					return 0.0;
				}
				return owner.columnWidths[index];
			}
		}

		private sealed class OptionsMenuHandlers
		{
			public MainWindow owner;

			public MenuItem undoItem;

			internal void OpenOutputFolder()
			{
				owner.OpenHistoryOutput(false);
			}

			internal void SetUndoEnabled()
			{
				owner.OpenHistoryOutput(true);
			}

			internal void Redo()
			{
				owner.UndoHistoryRow(owner.GetSelectedHistoryRow());
			}

			internal void OnUndoMenuOpened(object sender, RoutedEventArgs e)
			{
				// With no selected row the item is disabled, because the null-coalescing falls
				// back to false.
				undoItem.IsEnabled = owner.GetSelectedHistoryRow()?.CanUndo ?? false;
			}
		}

		private sealed class PathTriple
		{
			public string sourcePath;

			public string targetPath;

			public string savePath;

			internal void ApplyPaths(TransferProgressWindow dialog)
			{
				dialog.HandleFileStatus(sourcePath, targetPath, savePath);
			}
		}

		/// <summary>
		/// Unlike Progress&lt;T&gt;, this calls the handler synchronously on the reporting thread
		/// and captures no synchronization context.
		/// </summary>
		private sealed class ActionProgress<T0> : IProgress<T0>
		{
			private readonly Action<T0> handler;

			public ActionProgress(Action<T0> action)
			{
				handler = action;
			}

			public void Report(T0 value)
			{
				handler(value);
			}
		}

		private sealed class ItemUpdateContext
		{
			public MainWindow owner;

			public Descriptor profileRow;
		}

		private sealed class ProfileIdMatcher
		{
			public string profileId;

			internal bool MatchesProfileId(QuickConvertRow row)
			{
				return row.Profile.Id == profileId;
			}
		}

		private sealed class EngineRowHandlers
		{
			public ComboBox engineBox;

			public ComboKey profile;

			public SettingsChangeHandler handler;

			internal void OnEngineChanged(object sender, SelectionChangedEventArgs e)
			{
				// Changes during first run, and the null selection left when a combo is cleared,
				// are ignored, so only user picks are saved.
				if (!handler.owner.isFirstRun && engineBox.SelectedItem != null)
				{
					ConversionSettings.SetEngineChoice(profile, (EngineChoice)((ComboBoxItem)engineBox.SelectedItem).Tag);
					handler.owner.RefreshLibreOfficeState();
				}
			}
		}

		private sealed class ExplorerMenuSetup
		{
			public string commandName;

			public string commandPath;

			public ExplorerMenuSettings menuSettings;

			public bool enabled;

			/// <summary>
			/// The signature fits thread-pool and timer callbacks; state is ignored and every input
			/// comes from the fields.
			/// </summary>
			internal void Register(object state)
			{
				ExplorerContextMenu.RegisterIfChanged(commandName, commandPath, menuSettings, enabled);
			}
		}

		private sealed class ProfileSaver
		{
			public string profileName;

			public string profileKey;

			public MainWindow owner;

			public string outputFolder;

			public string outputFormat;

			internal void Save()
			{
				// A session id is generated only when no name was given and the key is non-blank;
				// a blank key leaves the name null.
				if (profileName == null && !string.IsNullOrWhiteSpace(profileKey))
				{
					profileName = owner.GetOrCreateSessionId();
				}
				owner.conversionLog.RecordStatus(outputFolder, outputFormat, profileKey, profileName);
				// Only entries of the Current source kind update lastStatusText; the status
				// display is refreshed for every kind.
				if (ConversionHistory.ParseSourceKind(profileKey) == ConversionHistory.SourceKind.Current)
				{
					owner.lastStatusText = outputFolder;
				}
				owner.UpdateStatusDisplay();
			}
		}

		private sealed class HistoryHolder
		{
			public MainWindow owner;

			public ConversionRequest history;
		}

		private sealed class ConversionRunState
		{
			public TransferProgressWindow progressReporter;

			/// <summary>
			/// A one-element array, so the worker's callback and the UI timer share one int slot;
			/// Volatile reads and writes keep the timer seeing recent counts.
			/// </summary>
			public int[] progressCounter;

			public string[] sourceFiles;

			public QuickConvertProfile profile;

			public Dictionary<string, string> options;

			public CancellationToken cancelToken;

			public MainWindow owner;

			public DispatcherTimer progressTimer;

			public string outputName;

			public bool silent;

			public Action<int> progressCallback;

			internal void OnProgressTick(object sender, EventArgs e)
			{
				progressReporter.ShowScanningCount(Volatile.Read(ref progressCounter[0]));
			}

			internal string[] CollectFiles()
			{
				// Runs on a worker task; the count callback is created once and cached.
				return FileCollector.CollectFileList(sourceFiles, profile.Recurse, options, progressCallback ?? (progressCallback = new Action<int>(UpdateCount)), cancelToken);
			}

			internal void UpdateCount(int count)
			{
				Volatile.Write(ref progressCounter[0], count);
			}

			internal void OnFilesCollected(Task<string[]> task)
			{
				ConvertContinuation continuation = new ConvertContinuation();
				continuation.job = this;
				continuation.convertTask = task;
				// The continuation is posted to the UI thread so FinishConvert can touch the
				// dialog and the window.
				DispatcherExtensions.BeginInvokeOnUi(owner, continuation.FinishConvert);
			}
		}

		private sealed class InstallProgressContext
		{
			public LibreOfficeInstaller.InstallProgress progress;

			public MainWindow owner;

			internal void Report()
			{
				owner.ReportInstallProgress(progress);
			}
		}

		private sealed class ConversionOpener
		{
			public MainWindow owner;

			public ConversionOptions entry;

			internal void OpenEntry()
			{
				owner.EnqueueRequest(entry);
			}
		}

		/// <summary>
		/// Drives the async void engine install: it creates the window's cancellation source,
		/// awaits the installer, then shows any error once cleanup is done.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct InstallLibreOfficeStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncVoidMethodBuilder builder;

			public MainWindow owner;

			private string errorMessage;

			private TaskAwaiter<string> awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				MainWindow window = owner;
				try
				{
					// On first entry nothing happens when cancellation is already set, so a second
					// start while an install is running is a no-op.
					if (num == 0 || window.cancellation == null)
					{
						if (num != 0)
						{
							// The source is stored on the window so the cancel and close handlers
							// can stop the install.
							window.cancellation = new CancellationTokenSource();
							window.ShowProgressPanel(true);
							errorMessage = null;
						}
						try
						{
							TaskAwaiter<string> installAwaiter;
							if (num != 0)
							{
								// Progress goes through ActionProgress, so OnInstallProgress runs
								// on whichever thread the installer reports from; the returned
								// string is discarded.
								installAwaiter = LibreOfficeInstaller.InstallAsync(new ActionProgress<LibreOfficeInstaller.InstallProgress>(window.OnInstallProgress), window.cancellation.Token, null).GetAwaiter();
								if (!installAwaiter.IsCompleted)
								{
									num = (state = 0);
									awaiter = installAwaiter;
									builder.AwaitUnsafeOnCompleted(ref installAwaiter, ref this);
									return;
								}
							}
							else
							{
								installAwaiter = awaiter;
								awaiter = default(TaskAwaiter<string>);
								num = (state = -1);
							}
							installAwaiter.GetResult();
						}
						catch (OperationCanceledException)
						{
							// Cancellation gets its own translated message; any other failure is
							// logged and formatted with the exception message.
							errorMessage = Localizer.Translate(StringResources.Lookup(2038931787));
						}
						catch (Exception ex)
						{
							log.Error(StringResources.Lookup(2038931810), ex);
							errorMessage = Localizer.FormatText(StringResources.Lookup(2038931902), ex.Message);
						}
						finally
						{
							// Cleanup runs only after the await has finished; the source is
							// disposed and nulled so a later install can start.
							if (num < 0)
							{
								window.cancellation.Dispose();
								window.cancellation = null;
								window.ShowProgressPanel(false);
								window.RefreshLibreOfficeState();
							}
						}
						// The error is shown after cleanup, so the engine-state refresh cannot
						// hide it afterward.
						if (errorMessage != null)
						{
							window.InstallSizeText.Text = errorMessage;
							window.InstallSizeText.Visibility = Visibility.Visible;
						}
					}
				}
				catch (Exception exception)
				{
					state = -2;
					errorMessage = null;
					builder.SetException(exception);
					return;
				}
				state = -2;
				errorMessage = null;
				builder.SetResult();
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		public sealed class HistorySessionChoice
		{
			public string Id { get; set; }

			public string Text { get; set; }

			/// <summary>
			/// Returns Text, so WPF lists and combo boxes without an item template show Text for
			/// this choice.
			/// </summary>
			public override string ToString()
			{
				return Text;
			}
		}
	}
}
