/*
 * The main window's state and its start: the constructor creates the services the other parts
 * use (conversion manager, history log, watch list, history window, tray icon), calls their
 * set-up methods once each and subscribes the window to the events it later removes. The
 * closure classes' remaining bodies follow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using Microsoft.Win32;
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.ShellIntegration;
using ObroTra.UIComponents;

namespace App.Attachments
{
	public sealed partial class MainWindow : Window
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MainWindow));

		private readonly ConversionManager conversionManager;
		private readonly ConversionLog conversionLog;
		private readonly WatchList favoriteStore = new WatchList();
		private readonly StatusWindow historyView = new StatusWindow();
		private readonly UpdateService.ServiceState updateState = UpdateService.GetState();
		private readonly bool startedWithRequest;
		private readonly Dictionary<string, QuickConvertPopup> activeTasks = new Dictionary<string, QuickConvertPopup>();
		private readonly List<ConversionEntryHandler> activeRuns = new List<ConversionEntryHandler>();
		private readonly List<ConversionOptions> pendingItems = new List<ConversionOptions>();
		private readonly List<TransferProgressWindow> deferredJobs = new List<TransferProgressWindow>();
		private readonly Dictionary<ComboKey, ComboBox> comboByKey = new Dictionary<ComboKey, ComboBox>();
		private readonly Queue<DateTime> eventTimes = new Queue<DateTime>();
		private readonly List<Descriptor> pendingActions = new List<Descriptor>();
		private readonly double[] columnWidths = new double[4];
		private System.Windows.Forms.NotifyIcon trayIcon;
		private ContextMenu listContextMenu;
		private MenuItem autoConvertItem;
		private TransferProgressWindow activeProgressWindow;
		private ConversionDialog currentDocumentWindow;
		private ConversionSession conversionSession;
		private ExplorerMenuSettings explorerMenuSettings;
		private CancellationTokenSource cancellation;
		private DispatcherTimer idleTimer;
		private DispatcherTimer refreshTimer;
		private TabItem lastTab;
		private HashSet<HistoryRow> selectedHistoryRows;
		private ConversionHistory.ConversionOutcome? historyFilter;
		private bool? lastActivated;
		private string[] pendingFiles;
		private string pendingTargetType;
		private string filterText;
		private string countsSessionId;
		private string lastStatusText;
		private int pendingCount;
		private int retryCount;
		private DateTime lastUpdated;
		private TimeSpan cmd;
		private bool autoCloseEnabled;
		private bool exitRequested;
		private bool isAutoSelecting;
		private bool isBusy;
		private bool isDrainingQueue;
		private bool isExplorerMenuDirty;
		private bool isFiltering;
		private bool isFirstRun;
		private bool isHistoryLoaded;
		private bool isLoaded;
		private bool isSaving;
		private bool isShellHost;
		private bool isTrayIconShown;
		private bool isWatching;

		/// <summary>
		/// claimed: this process holds the primary claim and so hosts the shell requests;
		/// hasRequest: it was started with a request, so the window itself stays hidden.
		/// </summary>
		public MainWindow(bool claimed, bool hasRequest)
		{
			isShellHost = claimed;
			startedWithRequest = hasRequest;
			InitializeComponent();
			// The first settings page is picked once every panel exists.
			mainNavList.SelectedItem = navItemFiles;
			conversionManager = new ConversionManager(ReportConversionStatus, ShowPendingCount);
			conversionLog = new ConversionLog(new HistoryStore(HistoryStore.DefaultPath));
			idleTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
			idleTimer.Tick += DrainPendingConversions;
			WireUpControls();
			InitializeQuickConvert();
			BuildSettingsControls();
			LoadLanguageChoices();
			InitializeTrayIcon();
			(IsAutoStartEnabled() ? KeepRunningRadio : ExitOnCloseRadio).IsChecked = true;
			filesList.ItemsSource = favoriteStore.GetRows();
			filesList.ContextMenu = BuildRowContextMenu();
			historyView.historyList.ItemsSource = conversionLog.GetRows();
			historyView.historyList.ContextMenu = BuildOptionsMenu();
			historyView.historyList.ContextMenuOpening += OnListContextMenuOpening;
			historyView.clearButton.Click += OnClearHistoryClicked;
			historyView.openMainButton.Click += OnTrayOpenClicked;
			SetupView();
			InitializeUi();
			WireEvents();
			watchCheckBox.IsChecked = ConversionManager.WatchesOn;
			ApplyActivationState(DocConversionAction.IsLiced());
			favoriteStore.GetRows().CollectionChanged += OnWatchesCollectionChanged;
			conversionLog.GetRows().CollectionChanged += OnProfilesCollectionChanged;
			conversionManager.Settings.Changed += OnRegisterExplorerMenuRequested;
			DocConversionAction.FreeEngineFailed += QueueItemUpdate;
			DocConversionAction.ConversionFinished += QueueStateUpdate;
			Notifier.Subscribe(OnHistoryRowAction);
			Application.Current.SessionEnding += OnSessionEnding;
			IsVisibleChanged += OnIsVisibleChanged;
			IsVisibleChanged += OnTrayVisibilityChanged;
			Loaded += OnStartServicesRequested;
			Closed += OnWindowClosed;
			Closed += OnTrayExitClicked;
			UpdateEmptyStates();
			UpdateStatusDisplay();
		}

		/// <summary>
		/// A launch with a request converts it without showing the window; the services start
		/// either way.
		/// </summary>
		internal void ShowMainWindow()
		{
			if (startedWithRequest)
				StartServices();
			else
				ShowFromTray();
		}

		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

		/// <summary>
		/// Keeping the program running means starting it with Windows: a value under the user's Run key.
		/// </summary>
		private bool IsAutoStartEnabled()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
				return key?.GetValue(Title) != null;
		}

		private void SetAutoStart(bool on)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				if (on)
					key.SetValue(Title, "\"" + System.Windows.Forms.Application.ExecutablePath + "\"");
				else
					key.DeleteValue(Title, false);
			}
		}

		private void SetWatchesOn(bool on)
		{
			ConversionManager.WatchesOn = on;
			conversionManager.WatchAll();
			watchCheckBox.IsChecked = on;
		}

		private void InstallLibreOfficeAsync()
		{
			InstallLibreOfficeStateMachine machine = new InstallLibreOfficeStateMachine { owner = this, state = -1, builder = AsyncVoidMethodBuilder.Create() };
			machine.builder.Start(ref machine);
		}

		private void RefreshStateAsync()
		{
			RefreshEntriesStateMachine machine = new RefreshEntriesStateMachine { owner = this, state = -1, builder = AsyncVoidMethodBuilder.Create() };
			machine.builder.Start(ref machine);
		}

		/// <summary>
		/// The preset box changes its selection; the profile list is double-clicked.
		/// </summary>
		private void HandleSelectionEvent(object sender, RoutedEventArgs e)
		{
			if (e is SelectionChangedEventArgs selection)
				OnPresetSelectionChanged(sender, selection);
			else if (e is MouseButtonEventArgs mouse)
				OnProfileDoubleClick(sender, mouse);
		}

		/// <summary>
		/// The profile list changes its selection, or the left button is released over it.
		/// </summary>
		private void HandleProfileListEvent(object sender, RoutedEventArgs e)
		{
			if (e is SelectionChangedEventArgs selection)
				OnProfileSelectionChanged(sender, selection);
			else if (e is MouseButtonEventArgs mouse)
				OnProfileMouseUp(sender, mouse);
		}

		/// <summary>
		/// Opens the conversion dialog for a new named setting, which the Explorer menu can then use.
		/// </summary>
		private void OnAddPresetButtonClick(object sender, RoutedEventArgs e)
		{
			currentDocumentWindow = new ConversionDialog(conversionManager);
			IconFactory.ShowDialog(currentDocumentWindow, this);
			currentDocumentWindow = null;
			RefreshMenuState();
		}

		private void OnDuplicateProfileClick(object sender, RoutedEventArgs e)
		{
			QuickConvertProfile profile = GetSelectedProfile();
			if (profile == null)
				return;
			QuickConvertProfile copy = QuickConverts.Add(FormatProfileName);
			QuickConvertProfile source = profile.Copy();
			source.Id = copy.Id;
			source.Name = copy.Name;
			QuickConverts.Save(source);
		}

		/// <summary>
		/// The profile list is in use only while quick convert is on.
		/// </summary>
		private void RefreshQuickConvertState()
		{
			ProfileList.IsEnabled = QuickConverts.Enabled;
		}

		private void OnUpdateActionClick(object sender, RoutedEventArgs e)
		{
			if (UpdateService.GetPendingUpdate() != null)
				InstallUpdate();
			else
				CheckForUpdates(sender, e);
		}

		/// <summary>
		/// The settings page shows the panel of the entry picked in its navigation list.
		/// </summary>
		private void ShowSelectedPanel()
		{
			for (int i = 0; i < settingsPanels.Children.Count; i++)
				settingsPanels.Children[i].Visibility = i == mainNavList.SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ShowRuleDetails()
		{
			editWatchButton.IsEnabled = filesList.SelectedItems.Count == 1;
			removeWatchButton.IsEnabled = filesList.SelectedItems.Count > 0;
		}

		/// <summary>
		/// A narrow window keeps only the header's buttons.
		/// </summary>
		private void UpdateHeaderLayout()
		{
			headerImage.Visibility = ActualWidth < 600 ? Visibility.Collapsed : Visibility.Visible;
		}

		private sealed partial class DelegateCache
		{
			internal IEnumerable<Pair<ConversionOptions, string>> SelectEntries(ConversionOptions options) =>
				options.GetExtraArguments().Select(new SessionFactory { profile = options }.CreateSession);

			/// <summary>
			/// One request per group: the key's first seven fields, its last flag, the group's
			/// files and their merged source roots.
			/// </summary>
			internal TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>> GroupToTuple(IGrouping<TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, string, string, bool>, Pair<ConversionOptions, string>> group) =>
				new TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>>(group.Key.GetItem0(), group.Key.GetItem1(), group.Key.ToType, group.Key.GetItem3(), group.Key.GetItem4(), group.Key.SaveIn, group.Key.GetItem6(), group.Key.GetItem9(),
					group.Select(item => item.GetSecond()).ToArray(), MergeSourceRoots(group.Select(item => item.GetFirst().GetReplacements())));

			internal string SortKey(TupleOf10<bool, bool, string, string, ConversionDetail, string, bool, bool, string[], Dictionary<string, string>> request) => request.GetItem8()[0];

			internal bool IsIncluded(ConversionEntryHandler handler) => handler.OutputPaths() != null;

			internal int TotalCount(ConversionEntryHandler handler) => handler.OutputPaths().Count;

			internal int DoneCount(ConversionEntryHandler handler) => handler.Progress();

			internal bool IsActive(ConversionEntryHandler handler) => handler.OutputPaths() != null && handler.Progress() < handler.OutputPaths().Count;

			internal bool IsReady(ConversionEntryHandler handler) => handler.OutputPaths() != null && handler.Progress() >= handler.OutputPaths().Count;

			internal bool IsVisibleRow(HistoryRow row) => row.Outcome == ConversionHistory.ConversionOutcome.Initial;

			internal bool IsSelectableRow(HistoryRow row) => row.Outcome == ConversionHistory.ConversionOutcome.InProgress;

			internal bool IsFailedRow(HistoryRow row) => row.Outcome == ConversionHistory.ConversionOutcome.Error;

			internal bool IsDoneRow(HistoryRow row) => row.Outcome == ConversionHistory.ConversionOutcome.Done;

			internal bool CheckProfileActive(QuickConvertProfile profile) => profile.Enabled;

			internal QuickConvertRow CreateRow(QuickConvertProfile profile) => new QuickConvertRow(profile);
		}

		private sealed partial class PendingCountUpdate
		{
			internal void Apply()
			{
				owner.retryCount = count;
				owner.UpdateStatusDisplay();
			}
		}

		private sealed partial class EngineHolder
		{
			/// <summary>
			/// The undo record goes to the newest history row of its source.
			/// </summary>
			internal void Execute()
			{
				owner.conversionLog.GetRows().LastOrDefault(row => row.Source == record.Source)?.SetUndo(record);
			}
		}

		private sealed partial class SessionHolder
		{
			internal bool IsInSession(HistoryRow row) => row.SessionId == session.Id;
		}

		private sealed partial class ConversionEntryHandler
		{
			private string sessionId;

			public void SetSessionId(string id) => sessionId = id;
		}
	}
}
