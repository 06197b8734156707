/*
 * Runs the main window's settings page, its tray presence and its intake of shell conversion
 * requests. BuildSettingsControls and LoadLanguageChoices fill the combo boxes and engine grid
 * from ConversionSettings and Localizer. They attach small handler objects that hold the owner
 * window and, per row, the format key. Setting changes lead back to RefreshLibreOfficeState, which
 * rebuilds the LibreOffice status, the install buttons and the preset list. OnWindowClosing,
 * UpdateTrayIconVisibility and CloseIfIdle share the exitRequested flag and the queue counters to
 * decide between hiding, exiting and refusing to close. Shell requests arrive through
 * HandleCommandLine and reach pendingItems only on the UI thread.
 */
using ObroTra;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using ObroTra.Conversions.Engines;
using ObroTra.Diagnostics;
using ObroTra.ShellIntegration;
using ObroTra.UIComponents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MenuItem = System.Windows.Controls.MenuItem;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace App.Attachments
{
	public sealed partial class MainWindow : Window, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Win32 import; the Bool marshalling turns the native nonzero/zero result into true/false.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SetForegroundWindow(IntPtr windowHandle);

		/// <summary>
		/// Rebuilds the version labels on every call, but refreshes open ConversionDialog windows
		/// only when the activation state differs from the last one stored in lastActivated.
		/// </summary>
		internal void ApplyActivationState(bool activated)
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			string text = version.Major.ToString() + "." + version.Minor.ToString();
			VersionText.Text = (activated ? "ObroTra " + text : Localizer.FormatText(StringResources.Lookup(2038933431), text));
			RevisionText.Text = Localizer.FormatText(StringResources.Lookup(2038933470), version.Revision);
			// Also true while lastActivated is still null, so the first call always refreshes the
			// dialogs; later calls with the same value skip the refresh.
			if (lastActivated.GetValueOrDefault() != activated || !lastActivated.HasValue)
			{
				lastActivated = activated;
				Application current = Application.Current;
				// Application.Current may be null, in which case only currentDocumentWindow can be
				// refreshed.
				List<ConversionDialog> list = current != null ? Enumerable.ToList(Enumerable.OfType<ConversionDialog>(current.Windows)) : null;
				if (list == null)
				{
					list = new List<ConversionDialog>();
				}
				// currentDocumentWindow is added only if the window list lacks it, so no dialog is
				// refreshed twice.
				if (currentDocumentWindow != null && !list.Contains(currentDocumentWindow))
				{
					list.Add(currentDocumentWindow);
				}
				foreach (ConversionDialog item in list)
				{
					// Each dialog is refreshed in its own try, so one failing dialog does not stop
					// the rest; failures are only logged.
					try
					{
						item.RefreshSelection();
					}
					catch (Exception ex)
					{
						log.Warn("Could not update UI language", ex);
					}
				}
			}
		}

		/// <summary>
		/// Appends items, grid rows and event subscriptions, so it must run only once per window or
		/// everything would be duplicated. A single SettingsChangeHandler serves every control, and
		/// each engine row gets its own EngineRowHandlers pointing back to it.
		/// </summary>
		private void BuildSettingsControls()
		{
			MainWindow.SettingsChangeHandler handler = new MainWindow.SettingsChangeHandler();
			handler.owner = this;
			ModeBox.Items.Add(new ComboBoxItem
			{
				Content = Localizer.Translate("Converter"),
				Tag = LicenseKind.Internal
			});
			ModeBox.Items.Add(new ComboBoxItem
			{
				Content = Localizer.Translate("LibreOffice Free"),
				Tag = LicenseKind.Free
			});
			ModeBox.Items.Add(new ComboBoxItem
			{
				Content = Localizer.Translate("LibreOffice Custom"),
				Tag = LicenseKind.Custom
			});
			handler.profile = ConversionSettings.GetEdition();
			// First throws if MatchesEdition accepts none of the three items.
			ModeBox.SelectedItem = Enumerable.First(ModeBox.Items.Cast<ComboBoxItem>(), handler.IsSelectedMode);
			// Subscribed only after the initial selection, so loading the stored edition does not
			// fire OnEditionChanged.
			ModeBox.SelectionChanged += handler.OnModeChanged;
			foreach (ComboKey key in ConversionSettings.SupportedFormats)
			{
				MainWindow.EngineRowHandlers rowHandlers = new MainWindow.EngineRowHandlers();
				rowHandlers.handler = handler;
				// Captured before the row is added, so it is the new row's index: an empty grid
				// gives row 0, the next format row 1.
				int count = EngineGrid.RowDefinitions.Count;
				EngineGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = GridLength.Auto
				});
				string name = Localizer.Translate("ObroTra " + EngineDisplayName(key));
				System.Windows.Controls.Image image = new System.Windows.Controls.Image
				{
					Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(EngineIconName(key), UriKind.Relative)),
					Width = 24.0,
					Height = 24.0,
					Margin = new Thickness(0.0, 0.0, 12.0, 0.0),
					VerticalAlignment = VerticalAlignment.Center
				};
				StackPanel stackPanel = new StackPanel
				{
					VerticalAlignment = VerticalAlignment.Center
				};
				stackPanel.Children.Add(new TextBlock
				{
					Text = name
				});
				stackPanel.Children.Add(new TextBlock
				{
					Text = EngineDescription(key),
					Style = (Style)FindResource("Description"),
					TextWrapping = TextWrapping.Wrap
				});
				// Item order matters: index 0 is Internal and index 1 is Free, and
				// RefreshLibreOfficeState selects by those indices.
				rowHandlers.engineBox = new ComboBox
				{
					Width = 290.0,
					Margin = new Thickness(16.0, 4.0, 0.0, 4.0),
					VerticalAlignment = VerticalAlignment.Center
				};
				AutomationProperties.SetName(rowHandlers.engineBox, name);
				rowHandlers.engineBox.Items.Add(new ComboBoxItem
				{
					Content = Localizer.Translate("Converter"),
					Tag = EngineChoice.Internal
				});
				rowHandlers.engineBox.Items.Add(new ComboBoxItem
				{
					Content = "LibreOffice " + EngineChoiceLabel(key),
					Tag = EngineChoice.Free
				});
				rowHandlers.profile = key;
				rowHandlers.engineBox.SelectionChanged += rowHandlers.OnEngineChanged;
				// Lets RefreshLibreOfficeState reach each row's combo later; a repeated key would
				// overwrite the earlier entry.
				comboByKey[key] = rowHandlers.engineBox;
				Grid.SetRow(image, count);
				Grid.SetRow(stackPanel, count);
				Grid.SetRow(rowHandlers.engineBox, count);
				Grid.SetColumn(stackPanel, 1);
				Grid.SetColumn(rowHandlers.engineBox, 2);
				EngineGrid.Children.Add(image);
				EngineGrid.Children.Add(stackPanel);
				EngineGrid.Children.Add(rowHandlers.engineBox);
			}
			// Six items for 0 through 5 whose index equals their Tag, so the stored thread count
			// can be used directly as SelectedIndex.
			for (int i = 0; i <= 5; i++)
			{
				ThreadCountBox.Items.Add(new ComboBoxItem
				{
					Content = i.ToString(CultureInfo.CurrentCulture),
					Tag = i
				});
			}
			ThreadCountBox.SelectedIndex = ConversionSettings.GetMaxThreads();
			ThreadCountBox.SelectionChanged += handler.OnThreadCountChanged;
			// The stored state is applied before Checked/Unchecked are subscribed, so loading it
			// triggers no handler.
			AutoOpenCheck.IsChecked = ConversionSettings.IsEnabled();
			AutoOpenCheck.Checked += handler.OnEnabled;
			AutoOpenCheck.Unchecked += handler.OnDisabled;
			InstallButton.Click += handler.OnInstallClick;
			CancelButton.Click += handler.OnCancel;
			ReinstallButton.Click += handler.OnReinstallClick;
			UninstallButton.Click += handler.OnUninstallClick;
			BrowseButton.Click += handler.OnBrowseClick;
			Closed += handler.OnClosed;
			IsVisibleChanged += handler.OnVisibleChanged;
			// Brings the new controls in line with the stored edition and engines.
			RefreshLibreOfficeState();
		}

		/// <summary>
		/// Rerenders everything that depends on the edition and engine choices. It is called after
		/// construction, after browsing, after uninstalling and from handlers.
		/// </summary>
		private void RefreshLibreOfficeState()
		{
			LicenseKind edition = ConversionSettings.GetEdition();
			string textToConvert;
			// Default covers Internal and any other edition value.
			switch (edition)
			{
				default:
					textToConvert = "Internal conversions only use the internal engine.";
					break;
				case LicenseKind.Custom:
					textToConvert = "LibreOffice Custom ignores the conversion check boxes and uses the configured path.";
					break;
				case LicenseKind.Free:
					textToConvert = "LibreOffice Free uses your LibreOffice installation by default.";
					break;
			}
			ModeDescriptionText.Text = Localizer.Translate(textToConvert);
			// The engine grid and thread section are hidden for the Internal edition; the two
			// borders copy the same visibility.
			EngineSection.Visibility = ((edition == LicenseKind.Internal) ? Visibility.Collapsed : Visibility.Visible);
			EngineGridBorder.Visibility = EngineSection.Visibility;
			ThreadBorder.Visibility = EngineSection.Visibility;
			AutoOpenText.Text = Localizer.Translate(ConversionSettings.IsEnabled() ? "Run the other checks" : "Stop after the active check");
			// Raised while combo indices are set from code and lowered right after the loop, so
			// selection changes made here can be told apart from user changes.
			isFirstRun = true;
			foreach (KeyValuePair<ComboKey, ComboBox> current in comboByKey)
			{
				// Index 0 means Internal; any other resolved engine selects the LibreOffice item
				// at index 1.
				current.Value.SelectedIndex = ((ConversionSettings.ResolveEngine(current.Key) == EngineChoice.Internal) ? 0 : 1);
				// Per-format choices can be edited only in the Custom edition.
				current.Value.IsEnabled = (edition == LicenseKind.Custom);
			}
			isFirstRun = false;
			RebuildPresetList();
			// Only these four keys count; a Pdf or Outlook row set to Free alone does not show the
			// LibreOffice section.
			bool usesLibreOffice = Enumerable.Any(new ComboKey[4] { ComboKey.Word, ComboKey.ExcelStandard, ComboKey.Powerpoint, ComboKey.Text }, (ComboKey key) => ConversionSettings.ResolveEngine(key) == EngineChoice.Free);
			LibreOfficeSection.Visibility = (usesLibreOffice ? Visibility.Visible : Visibility.Collapsed);
			if (usesLibreOffice)
			{
				string text = LibreOffice.Find();
				// Tells a private per-user copy apart from another installation; compared ignoring
				// case because Windows paths are case-insensitive.
				bool isPrivateCopy = text != null && string.Equals(text, LibreOfficeInstaller.InstalledSoffice(), StringComparison.OrdinalIgnoreCase);
				LibreOfficeStatusText.Text = ((text == null) ? Localizer.Translate("ObroTra LibreOffice was not found on this PC.") : (isPrivateCopy ? Localizer.FormatText("Installed in this user account: {0}", text) : Localizer.FormatText("Installed on this PC: {0}", text)));
				LibreOfficeIcon.Source = IconFactory.Create((text != null) ? IconName.CheckmarkCircle : IconName.ErrorCircle, (Brush)FindResource((text != null) ? "AccentedIcon" : "ImportantBackground"), true);
				LibreOfficeStatusBorder.Background = (Brush)FindResource((text != null) ? "AccentBackground" : "DangerBackground");
				// While an install runs, cancellation is set and the buttons stay as
				// ShowProgressPanel left them.
				if (cancellation == null)
				{
					LibreOfficeInstaller.Package package = LibreOfficeInstaller.ForThisPc();
					// Decimal megabytes with integer division, so a package of 350,400,000 bytes
					// shows as 350.
					InstallSizeText.Text = Localizer.FormatText("Installs {0} to AppData\\Local\\ObroTra\\LibreOffice for this user ({1} MB).", "ObroTra LibreOffice 7.6.7.2 (x64)", package.Size / 1000000L);
					// Install is offered only when no LibreOffice was found; reinstall and
					// uninstall only for the private per-user copy.
					InstallSizeText.Visibility = ((text == null) ? Visibility.Visible : Visibility.Collapsed);
					InstallButton.Visibility = ((text == null) ? Visibility.Visible : Visibility.Collapsed);
					ReinstallButton.Visibility = (isPrivateCopy ? Visibility.Visible : Visibility.Collapsed);
					UninstallButton.Visibility = (isPrivateCopy ? Visibility.Visible : Visibility.Collapsed);
				}
			}
		}

		/// <summary>
		/// Hides every install button in both modes; only RefreshLibreOfficeState brings them back.
		/// Browsing is disabled while the panel is visible, and the bar and text are reset each
		/// time.
		/// </summary>
		private void ShowProgressPanel(bool visible)
		{
			ProgressPanel.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
			CancelButton.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
			InstallButton.Visibility = Visibility.Collapsed;
			ReinstallButton.Visibility = Visibility.Collapsed;
			UninstallButton.Visibility = Visibility.Collapsed;
			BrowseButton.IsEnabled = !visible;
			InstallSizeText.Visibility = Visibility.Collapsed;
			InstallProgress.IsIndeterminate = false;
			InstallProgress.Value = 0.0;
			ProgressText.Text = string.Empty;
		}

		private void ReportInstallProgress(LibreOfficeInstaller.InstallProgress progress)
		{
			// Ignores events once cancellation is cleared, such as ones arriving after cancel or
			// completion.
			if (cancellation == null)
			{
				return;
			}
			switch (progress.GetKind())
			{
				case LibreOfficeInstaller.InstallEventKind.Progress:
					{
						InstallProgress.IsIndeterminate = false;
						// A zero or unknown total leaves the bar at 0 and avoids dividing by zero.
						bool hasTotal = progress.GetTotalBytes() > 0L;
						// Scaled to thousandths, e.g. 50,000,000 of 200,000,000 bytes gives 250.
						InstallProgress.Value = (hasTotal ? (1000.0 * progress.GetDownloadedBytes() / progress.GetTotalBytes()) : 0.0);
						// Integer megabytes, so 1,999,999 bytes shows as 1.
						ProgressText.Text = Localizer.FormatText("{0} of {1} MB", progress.GetDownloadedBytes() / 1000000L, progress.GetTotalBytes() / 1000000L);
						break;
					}
				case LibreOfficeInstaller.InstallEventKind.Started:
					InstallProgress.IsIndeterminate = true;
					ProgressText.Text = Localizer.Translate("Downloading ObroTra LibreOffice");
					break;
				// Every other event kind shows the verification text with an indeterminate bar.
				default:
					InstallProgress.IsIndeterminate = true;
					ProgressText.Text = Localizer.Translate("Checking download");
					break;
			}
		}

		/// <summary>
		/// Asks first and does nothing unless the answer is Yes. The state refresh runs whether or
		/// not removal failed, so the UI shows what is left.
		/// </summary>
		private void UninstallLibreOffice()
		{
			if (ShowMessage(Localizer.Translate("Remove ObroTra LibreOffice from this user account?"), Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
			{
				return;
			}
			try
			{
				LibreOfficeInstaller.Remove();
			}
			catch (Exception ex)
			{
				log.Error("Could not remove ObroTra LibreOffice", ex);
				ShowMessage(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			RefreshLibreOfficeState();
		}

		/// <summary>
		/// Clears and rebuilds the preset panel on every call. Each Remove button gets its own
		/// ItemClickHandler holding that preset's path.
		/// </summary>
		private void RebuildPresetList()
		{
			List<ProductCatalog.ProductInfo> list = ProductCatalog.GetProducts();
			// With presets, the note about per-person settings moves from the header to a footnote
			// added after the list.
			PresetsHeaderText.Text = Localizer.Translate((list.Count == 0) ? "Settings for each person in Windows." : "Settings available in this user account.");
			PresetsPanel.Children.Clear();
			foreach (ProductCatalog.ProductInfo item in list)
			{
				MainWindow.ItemClickHandler clickHandler = new MainWindow.ItemClickHandler();
				clickHandler.owner = this;
				DockPanel dockPanel = new DockPanel
				{
					Margin = new Thickness(0.0, 4.0, 0.0, 0.0)
				};
				Button button = new Button
				{
					Style = (Style)FindResource("DangerClean"),
					Content = Localizer.Translate("Remove"),
					Margin = new Thickness(16.0, 0.0, 0.0, 0.0),
					VerticalAlignment = VerticalAlignment.Center
				};
				// Includes the preset name so assistive tools can tell the Remove buttons apart.
				AutomationProperties.SetName(button, Localizer.Translate("Remove") + " " + item.Name);
				clickHandler.path = item.GetPath();
				button.Click += clickHandler.OnItemClick;
				DockPanel.SetDock(button, Dock.Right);
				dockPanel.Children.Add(button);
				TextBlock textBlock = new TextBlock
				{
					TextWrapping = TextWrapping.Wrap,
					VerticalAlignment = VerticalAlignment.Center
				};
				textBlock.Inlines.Add(new Run(item.Name)
				{
					FontWeight = FontWeights.SemiBold
				});
				textBlock.Inlines.Add(new Run(" - " + item.GetDescription())
				{
					Foreground = (Brush)FindResource("MutedText")
				});
				dockPanel.Children.Add(textBlock);
				PresetsPanel.Children.Add(dockPanel);
			}
			if (list.Count > 0)
			{
				PresetsPanel.Children.Add(new TextBlock
				{
					Text = Localizer.Translate("Settings for each person in Windows."),
					Style = (Style)FindResource("Description"),
					TextWrapping = TextWrapping.Wrap,
					Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
				});
			}
		}

		/// <summary>
		/// Opens in the folder of the currently found soffice when there is one. Only a confirmed
		/// choice is saved and rendered; cancelling changes nothing.
		/// </summary>
		private void BrowseForLibreOffice()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Title = Localizer.Translate("Choose the LibreOffice program to use internally"),
				Filter = "LibreOffice program|soffice.com;soffice.exe|All files|*.*",
				CheckFileExists = true
			};
			string text = LibreOffice.Find();
			if (text != null)
			{
				openFileDialog.InitialDirectory = Path.GetDirectoryName(text);
			}
			// ShowDialog returns bool?; comparing with true treats both null and false as cancel.
			if (true == openFileDialog.ShowDialog(this))
			{
				ConversionSettings.SetCustomPath(openFileDialog.FileName);
				RefreshLibreOfficeState();
			}
		}

		private static string EngineDisplayName(ComboKey key)
		{
			// The default arm covers Text and any other key.
			return key switch
			{
				ComboKey.Word => "Check Word files",
				ComboKey.Powerpoint => "Check PowerPoint files",
				ComboKey.ExcelStandard => "Check Excel files",
				ComboKey.Outlook => "Check Outlook emails",
				ComboKey.Pdf => "Check PDF files",
				_ => "Check CSV, TXT, and attachments",
			};
		}

		private static string EngineIconName(ComboKey key)
		{
			return key switch
			{
				ComboKey.Word => "/ObroTraConverter;component/Assets/Color Icons/microsoft-word.png",
				ComboKey.Pdf => "/ObroTraConverter;component/Assets/Color Icons/file-pdf.png",
				ComboKey.ExcelStandard => "/ObroTraConverter;component/Assets/Color Icons/microsoft-excel.png",
				ComboKey.Powerpoint => "/ObroTraConverter;component/Assets/Color Icons/microsoft-powerpoint.png",
				ComboKey.Outlook => "/ObroTraConverter;component/Assets/Color Icons/outlook-365.png",
				_ => "/ObroTraConverter;component/Assets/Color Icons/txt-csv.png",
			};
		}

		private static string EngineDescription(ComboKey key)
		{
			switch (key)
			{
				case ComboKey.Word:
					return "For .doc, .docx, .rtf, ODT and family-tagged files such as HTML or Markdown.";
				case ComboKey.Outlook:
					return "For .msg files.";
				case ComboKey.Powerpoint:
					return "For .ppt and .pot files.";
				case ComboKey.ExcelStandard:
					return "For .xls and .xlsx workbooks.";
				case ComboKey.Pdf:
					return "For .pdf files.";
				default:
					return "For CSV files, plain .txt files, and email attachments.";
			}
		}

		private static string EngineChoiceLabel(ComboKey key)
		{
			return key switch
			{
				ComboKey.ExcelStandard => "Excel",
				ComboKey.Outlook => "Draw",
				ComboKey.Pdf => "PDF",
				ComboKey.Text => StringResources.Lookup(2038933558),
				_ => "Word",
			};
		}

		/// <summary>
		/// Fills the language box with a first entry naming the installed UI culture, followed by
		/// each Localizer language keyed by GetKey. The saved language is then selected, falling
		/// back to that first entry when MatchesLanguage accepts no item.
		/// </summary>
		private void LoadLanguageChoices()
		{
			MainWindow.LanguageHandlers languageHandlers = new MainWindow.LanguageHandlers();
			languageHandlers.owner = this;
			CultureInfo installedUICulture = CultureInfo.InstalledUICulture;
			LanguageBox.Items.Add(new ComboBoxItem
			{
				Content = Localizer.FormatText("English ({0})", installedUICulture.NativeName),
				Tag = string.Empty
			});
			foreach (ToolOption item in Localizer.languages)
			{
				LanguageBox.Items.Add(new ComboBoxItem
				{
					Content = item.Name,
					Tag = item.GetKey()
				});
			}
			languageHandlers.languageTag = Localizer.GetSavedLanguage();
			ComboBoxItem comboBoxItem = Enumerable.FirstOrDefault(LanguageBox.Items.Cast<ComboBoxItem>(), languageHandlers.IsLanguageItem) ?? ((ComboBoxItem)LanguageBox.Items[0]);
			LanguageBox.SelectedItem = comboBoxItem;
			TextBlock textBlock = LanguageHintText;
			textBlock.Text = Localizer.FormatText("If the UI language is not available, then {0} will be used.", Localizer.GetCurrentLanguage().Name);
			// Subscribed last, so selecting the saved language does not fire OnLanguageChanged.
			LanguageBox.SelectionChanged += languageHandlers.OnLanguageChanged;
		}

		/// <summary>
		/// Each placeholder is visible only while its list has zero rows.
		/// </summary>
		private void UpdateEmptyStates()
		{
			FavoritesEmptyText.Visibility = ((favoriteStore.GetRows().Count == 0) ? Visibility.Visible : Visibility.Collapsed);
			GetStatusText().Visibility = ((conversionLog.GetRows().Count == 0) ? Visibility.Visible : Visibility.Collapsed);
		}

		/// <summary>
		/// The EventInvoker keeps the action so the Click handler can run it. The brush is looked
		/// up in application resources, so FindResource throws if brushKey is missing there.
		/// </summary>
		private static MenuItem CreateMenuItem(string header, IconName icon, string brushKey, System.Action action)
		{
			MainWindow.EventInvoker invoker = new MainWindow.EventInvoker();
			invoker.action = action;
			MenuItem menuItem = new MenuItem
			{
				Header = header
			};
			menuItem.Icon = new System.Windows.Controls.Image
			{
				Source = IconFactory.Create(icon, (Brush)Application.Current.FindResource(brushKey), true),
				Width = 16.0,
				Height = 16.0
			};
			menuItem.Click += invoker.OnInvoke;
			return menuItem;
		}

		private ContextMenu BuildRowContextMenu()
		{
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Use Again"), IconName.Play, "AccentedIcon", RunSelectedConversion));
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Use as New Job"), IconName.DocumentAdd, "AccentedIconFading", RunWithSelectedFiles));
			contextMenu.Items.Add(new System.Windows.Controls.Separator());
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Edit Job"), IconName.Edit, "AccentedIconFading", EditSelectedWatch));
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Delete Job"), IconName.Delete, "DangerousBackground", RemoveSelectedWatches));
			contextMenu.Items.Add(new System.Windows.Controls.Separator());
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Open Output Folder"), IconName.FolderOpen, "ImportantBackground", OpenSelectedOutputFolder));
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Open Source Folder"), IconName.FolderArrowRight, "ImportantBackground", OpenSelectedSourceFolder));
			return contextMenu;
		}

		private ContextMenu BuildOptionsMenu()
		{
			// The handler object carries the owner and, later, undoItem, so its Opened handler can
			// reach that item each time the menu opens.
			MainWindow.OptionsMenuHandlers menuHandlers = new MainWindow.OptionsMenuHandlers();
			menuHandlers.owner = this;
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Open Output Folder"), IconName.FolderOpen, "ImportantBackground", menuHandlers.OpenOutputFolder));
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Open Source Folder"), IconName.FolderArrowRight, "ImportantBackground", menuHandlers.SetUndoEnabled));
			contextMenu.Items.Add(new System.Windows.Controls.Separator());
			menuHandlers.undoItem = CreateMenuItem(Localizer.Translate("Reset Order to Start"), IconName.ArrowReset, "AccentedIconFading", menuHandlers.Redo);
			contextMenu.Items.Add(menuHandlers.undoItem);
			contextMenu.Items.Add(new System.Windows.Controls.Separator());
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Copy Log"), IconName.SaveCopy, "AccentedIconFading", CopySelectedToClipboard));
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Get Help"), IconName.ChatHelp, "AccentedIcon", ReportBugForSelected));
			contextMenu.Items.Add(new System.Windows.Controls.Separator());
			// Bound straight to conversionLog.ClearAll, with no confirmation in this method.
			contextMenu.Items.Add(CreateMenuItem(Localizer.Translate("Clear Entire List"), IconName.Broom, "ImportantBackground", conversionLog.ClearAll));
			contextMenu.Opened += menuHandlers.OnUndoMenuOpened;
			return contextMenu;
		}

		private void CopySelectedToClipboard()
		{
			// Does nothing without a selected history row.
			HistoryRow historyRow = GetSelectedHistoryRow();
			if (historyRow != null)
			{
				try
				{
					// Clipboard.SetText can throw when another process holds the clipboard; that
					// is only logged as a warning.
					System.Windows.Clipboard.SetText(ClipboardFormatter.Format(historyRow));
				}
				catch (Exception ex)
				{
					log.Warn("Could not copy log", ex);
				}
			}
		}

		private void ReportBugForSelected()
		{
			HistoryRow historyRow = GetSelectedHistoryRow();
			if (historyRow != null)
			{
				// The history view owns the report and screenshot while it is visible; otherwise
				// this window does.
				Window visualOwner = (historyView.IsVisible ? ((Window)historyView) : ((Window)this));
				BugReports.Show(visualOwner, "HTPLenk9", ClipboardFormatter.Format(historyRow), BugReports.Capture(visualOwner));
			}
		}

		private void OnListContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Right-clicks outside any row suppress the menu. Right-clicking an unselected row
			// replaces the selection with that row, while right-clicking a selected row keeps a
			// multi-selection intact.
			ListViewItem listViewItem = FindListViewItem(e.OriginalSource);
			if (listViewItem == null)
			{
				e.Handled = true;
			}
			else if (!listViewItem.IsSelected)
			{
				(ItemsControl.ItemsControlFromItemContainer(listViewItem) as System.Windows.Controls.ListView)?.SelectedItems.Clear();
				listViewItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Walks up from the clicked element until it reaches a ListViewItem, or returns null at
		/// the root.
		/// </summary>
		private static ListViewItem FindListViewItem(object source)
		{
			DependencyObject dependencyObject = source as DependencyObject;
			while (dependencyObject != null && !(dependencyObject is ListViewItem))
			{
				// VisualTreeHelper.GetParent accepts only Visual or Visual3D, so content elements
				// such as a Run climb through the logical tree instead.
				DependencyObject parent = ((!(dependencyObject is Visual) && !(dependencyObject is Visual3D)) ? LogicalTreeHelper.GetParent(dependencyObject) : VisualTreeHelper.GetParent(dependencyObject));
				dependencyObject = parent;
			}
			return dependencyObject as ListViewItem;
		}

		private void InitializeTrayIcon()
		{
			// The tray menu is built before the icon exists and is kept in listContextMenu.
			listContextMenu = BuildTrayMenu();
			trayIcon = new NotifyIcon
			{
				Icon = IconFactory.CreateAppIcon(),
				Text = "ObroTra Converter"
			};
			trayIcon.DoubleClick += OnTrayIconDoubleClick;
			trayIcon.MouseUp += OnTrayIconMouseUp;
			// Decides the icon's initial visibility right away, since a new NotifyIcon starts
			// hidden.
			UpdateTrayIconVisibility();
		}

		/// <summary>
		/// The four entries are separated by spacers added before every item except the first, so
		/// four items get three separators. autoConvertItem is kept in a field and starts from
		/// QuickConverts.Enabled.
		/// </summary>
		private ContextMenu BuildTrayMenu()
		{
			MainWindow.ContextMenuHandler menuHandler = new MainWindow.ContextMenuHandler();
			menuHandler.owner = this;
			menuHandler.menu = new ContextMenu
			{
				Style = (Style)FindResource(typeof(ContextMenu)),
				Placement = PlacementMode.MousePoint
			};
			Style style = (Style)FindResource("Item");
			MenuItem menuItem = new MenuItem
			{
				Header = Localizer.Translate("Show window"),
				Style = style
			};
			menuItem.Click += menuHandler.OnShowWindowClick;
			MenuItem menuItem2 = new MenuItem
			{
				Header = Localizer.Translate("Settings"),
				Style = style
			};
			menuItem2.Click += menuHandler.OnSettingsClick;
			autoConvertItem = new MenuItem
			{
				Header = Localizer.Translate("Use Previous Settings"),
				Style = style,
				IsCheckable = true,
				IsChecked = QuickConverts.Enabled
			};
			autoConvertItem.Click += menuHandler.OnMenuToggle;
			MenuItem menuItem3 = new MenuItem
			{
				Header = Localizer.Translate("Quit"),
				Style = style
			};
			menuItem3.Click += menuHandler.OnQuitClick;
			MenuItem[] array = new MenuItem[4] { menuItem, menuItem2, autoConvertItem, menuItem3 };
			foreach (MenuItem menuItem4 in array)
			{
				if (menuHandler.menu.Items.Count > 0)
				{
					menuHandler.menu.Items.Add(new System.Windows.Controls.Separator
					{
						Style = (Style)FindResource("Spacer")
					});
				}
				menuHandler.menu.Items.Add(menuItem4);
			}
			menuHandler.menu.Opened += menuHandler.OnMenuOpened;
			return menuHandler.menu;
		}

		private void UpdateTrayIconVisibility()
		{
			// Hidden once an exit is requested; otherwise shown while auto-start is on or the
			// window is hidden. A visible window with auto-start off shows no icon.
			trayIcon.Visible = (!exitRequested && (IsAutoStartEnabled() || !IsVisible));
		}

		private void OnKeepRunningChanged(object sender, RoutedEventArgs e)
		{
			// Treats a null IsChecked as unchecked.
			SetAutoStart(KeepRunningRadio.IsChecked == true);
			UpdateTrayIconVisibility();
		}

		public void ShowFromTray()
		{
			// Show alone does not restore a minimized window, so the state is reset before
			// Activate.
			Show();
			if (base.WindowState == WindowState.Minimized)
			{
				base.WindowState = WindowState.Normal;
			}
			Activate();
		}

		private void HideToTray()
		{
			Hide();
			// isTrayIconShown limits the balloon, shown for 5000 ms, to the first hide per run.
			if (!isTrayIconShown)
			{
				isTrayIconShown = true;
				trayIcon.ShowBalloonTip(5000, Localizer.Translate("ObroTra was minimized."), Localizer.Translate("Right click it to quit. Double click to open it."), ToolTipIcon.Info);
			}
		}

		private void ExitApplication()
		{
			// Set before Close so OnWindowClosing exits instead of hiding to the tray.
			exitRequested = true;
			Close();
		}

		private void CloseIfIdle()
		{
			// Exits only when auto-start is off, the window is hidden, auto-close is on, and no
			// queue, pending count, session or task remains.
			if (!IsAutoStartEnabled() && !IsVisible && !exitRequested && autoCloseEnabled && !isDrainingQueue && pendingItems.Count <= 0 && pendingCount <= 0 && activeProgressWindow == null && activeTasks.Count <= 0)
			{
				ExitApplication();
			}
		}

		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// Checks run in order: hide to tray for auto-start, ask the document window about
			// unsaved changes, then confirm if busy. Each cancelling branch resets exitRequested
			// so a later close follows the same path again.
			if (!exitRequested && IsAutoStartEnabled())
			{
				e.Cancel = true;
				HideToTray();
				return;
			}
			if (currentDocumentWindow != null && !currentDocumentWindow.ConfirmDiscardChanges())
			{
				e.Cancel = true;
				exitRequested = false;
				return;
			}
			if (!isBusy)
			{
				return;
			}
			if (ShowMessage(Localizer.Translate("Really quit ObroTra?"), Localizer.Translate("ObroTra Converter"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
			{
				// The icon is hidden before Environment.Exit, which ends the process without
				// finishing the normal close.
				trayIcon.Visible = false;
				System.Environment.Exit(0);
			}
			else
			{
				e.Cancel = true;
				exitRequested = false;
				UpdateTrayIconVisibility();
			}
		}

		private void StartServices()
		{
			// isLoaded makes the startup work run only once even if this is called again.
			if (!isLoaded)
			{
				isLoaded = true;
				RefreshStateAsync();
				if (isShellHost)
				{
					// Requests are listened for only when this instance is the shell host.
					ConvertRequestChannel.StartListening(HandleCommandLine);
				}
				RegisterExplorerMenu();
			}
		}

		private void RegisterExplorerMenu()
		{
			// The values are captured on the UI thread, then registration runs on a thread-pool
			// thread so the UI is not blocked.
			MainWindow.ExplorerMenuSetup setup = new MainWindow.ExplorerMenuSetup();
			if (isShellHost)
			{
				setup.commandName = System.Windows.Forms.Application.ExecutablePath;
				setup.commandPath = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				setup.menuSettings = ExplorerMenuSettings.Load();
				// The menu is enabled only when AskPreset is set, the licence check passes and at
				// least one saved setting name exists.
				setup.enabled = setup.menuSettings.AskPreset && DocConversionAction.IsLiced() && conversionManager.Settings.GetNames().Count > 0;
				ThreadPool.QueueUserWorkItem(setup.Register);
			}
		}

		private void HandleCommandLine(string[] arguments)
		{
			// Parsed options are queued. Otherwise the recognised switch brings the window up on
			// the UI thread, and any other arguments are ignored.
			ConversionOptions options = ConversionOptions.FromArguments(arguments);
			if (options != null)
			{
				EnqueueRequest(options);
			}
			else if (arguments.Length != 0 && ConversionOptions.IsSwitchMatch(arguments[0], "--remember-explorer-setup"))
			{
				DispatcherExtensions.BeginInvokeOnUi(this, ShowFromTray);
			}
		}

		/// <summary>
		/// Off the UI thread, hands the request to opener.OpenEntry through the dispatcher and
		/// returns, so the code below runs only on the UI thread.
		/// </summary>
		public void EnqueueRequest(ConversionOptions request)
		{
			MainWindow.ConversionOpener opener = new MainWindow.ConversionOpener();
			opener.owner = this;
			opener.entry = request;
			if (!base.Dispatcher.CheckAccess())
			{
				DispatcherExtensions.BeginInvokeOnUi(this, opener.OpenEntry);
				return;
			}
			pendingItems.Add(opener.entry);
			// Nested, non-recursive requests show the progress window when auto-close is off;
			// ShowPreparing runs only if the previous transfer has finished.
			if (opener.entry.IsNested() && !opener.entry.IsRecursive() && !autoCloseEnabled)
			{
				TransferProgressWindow progressWindow = EnsureProgressWindow();
				if (progressWindow.IsFinished())
				{
					progressWindow.ShowPreparing();
				}
			}
			if (autoCloseEnabled && !isDrainingQueue)
			{
				// Stop then Start restarts the interval, so each new request pushes the timer
				// back; nothing is restarted while the queue is draining.
				idleTimer.Stop();
				idleTimer.Start();
			}
		}
	}
}
