/*
 * Drives a WPF window that edits one document conversion in one of five modes: a new watched
 * conversion, an existing entry, a fixed set of source paths, a source-folder setup (CreateNew) or
 * a quick-convert profile (CreateForProfile). Every constructor runs Initialise first, and the
 * factory methods switch modes only after construction. LoadOptions copies a ConversionDetail into
 * the option controls and SaveOptions reads them back, so BuildEntry, ApplyToProfile and the
 * settings-record methods all share one path from controls to data. Named settings records are
 * listed in settingsChoiceBox and tracked through currentOptions, activeSettingsName and
 * pendingSettingsName. The loadingChoices and restoringAfterOption flags keep event handlers quiet
 * while code changes those controls itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions;
using Path = System.IO.Path;

namespace App.Attachments
{
	/// <summary>
	/// Interaction logic for ConversionDialog.xaml
	/// </summary>
	public sealed partial class ConversionDialog : Window
	{
		/// <summary>
		/// Profile mode works on a copy of this profile; a non-null value is what marks the dialog
		/// as a profile editor throughout the class.
		/// </summary>
		ObroTra.Conversions.QuickConvertProfile editedProfile;
		/// <summary>
		/// Set only in profile mode; GetDefaultFormats and IsKnownFormat depend on it, so they may
		/// only run after SetupProfileMode.
		/// </summary>
		List<string> knownFormats;
		/// <summary>
		/// Filled only by ApplyToProfile, so GetProfile returns null for any other mode or close.
		/// </summary>
		ObroTra.Conversions.QuickConvertProfile resultProfile;
		/// <summary>
		/// Set by OnApplyClick and returned by IsEditing.
		/// </summary>
		bool confirmed;
		ObroTra.ConversionManager manager;
		/// <summary>
		/// True when the source paths were handed in; OnOkClick and ValidateAfterFolder then skip
		/// every check on sourceFolderBox.
		/// </summary>
		bool fixedSource;
		/// <summary>
		/// The source handed to the paths constructor; BuildEntry reuses this same object rather
		/// than building a new directory watch.
		/// </summary>
		ObroTra.Conversions.ConversionSource existingSource;
		/// <summary>
		/// True while FillSettingsChoices rebuilds the list, so OnSettingsChoiceChanged ignores the
		/// selection changes this causes.
		/// </summary>
		bool loadingChoices;
		/// <summary>
		/// True while code checks an after-converting radio itself, so ConfirmAfterOption records
		/// the option without asking the user.
		/// </summary>
		bool restoringAfterOption;
		/// <summary>
		/// The after-converting option to fall back on when the user declines the warning for a new
		/// one.
		/// </summary>
		RadioButton lastAfterOption;
		bool setupMode;
		bool hosted;
		/// <summary>
		/// Maps each action-list tag to the panel that ShowSelectedPage shows for it.
		/// </summary>
		Dictionary<string, FrameworkElement> pages;
		/// <summary>
		/// Holds the preserve-folders choice while subfolders are off; null means nothing is
		/// stashed and the radios carry the real choice.
		/// </summary>
		bool? savedPreserveFolders;
		/// <summary>
		/// The conversion's own options, shown as the unnamed first row of the settings list; null
		/// means that row is left out.
		/// </summary>
		ObroTra.BaseTools.Rules.Actions.ConversionDetail currentOptions;
		/// <summary>
		/// Name of the settings record whose options the pane shows; null when the pane shows
		/// currentOptions.
		/// </summary>
		string activeSettingsName;
		/// <summary>
		/// A name entered for a new record that is not stored yet; it stays in the list until it is
		/// saved or dropped.
		/// </summary>
		string pendingSettingsName;
		/// <summary>
		/// The record to go back to when the pending name is cancelled.
		/// </summary>
		string previousSettingsName;
		/// <summary>
		/// The window's content after ExtractCompactContent moved it out of the window.
		/// </summary>
		DockPanel hostedContent;
		/// <summary>
		/// False in setup mode and when hosted, which keeps both layout borders collapsed.
		/// </summary>
		bool showLayoutChrome = true;

		public ConversionDialog(ObroTra.ConversionManager conversionManager)
		{
			Initialise(conversionManager);
			// Selecting the source type first runs OnSourceTypeChanged, which fills the target
			// list; only then can the target be selected.
			if (actionTypeBox.Items.Count > 0)
			{
				SelectItem(actionTypeBox, ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY);
				SelectItem(targetTypeBox, StringResources.Lookup(2038895520));
			}
			// Loads the stored or built-in defaults as this conversion's own options and shows
			// them in the pane.
			SetCurrentOptions(null);             // Reset to Default
			UpdateActionItems();
			ShowNameRow(Localizer.Translate(StringResources.Lookup(2038906207)), string.Empty, Localizer.Translate(StringResources.Lookup(2038906185)));
			SelectActionByTag(StringResources.Lookup(2038906218));
		}



		public ConversionDialog(ObroTra.ConversionManager conversionManager, ObroTra.Conversions.ConversionEntry entry)
		{
			Initialise(conversionManager);
			titleText.Text = Localizer.Translate(StringResources.Lookup(2038906269));
			// Falls back to the entry's default name when its own name is blank.
			ShowNameRow(Localizer.Translate(StringResources.Lookup(2038906242)), string.IsNullOrWhiteSpace(entry.Name) ? ObroTra.Conversions.ConversionEntry.DefaultName(entry) : entry.Name, Localizer.FormatText(StringResources.Lookup(2038906280), [entry.ConversionSource.GetSingleDir(), entry.ConversionDetail.ConvertToType, entry.ConvertToDir]));
			// LoadEntry fills the pane from the entry before SetCurrentOptions runs. With non-null
			// options, SetCurrentOptions only rebuilds the settings list and does not load the
			// pane again.
			LoadEntry(entry);
			SetCurrentOptions(entry.ConversionDetail);      // Load settings name or options from the entry
			UpdateActionItems();
			SelectActionByTag(StringResources.Lookup(2038906218));
		}

		public ConversionDialog(ObroTra.ConversionManager conversionManager, ObroTra.Conversions.ConversionSource source, string targetType = null)
		{
			Initialise(conversionManager);
			existingSource = source;
			// The sources are fixed here, so the card that picks a source folder moves from the
			// setup page to the top of the warning page.
			HideActionItem(quickActionItem);
			setupPanel.Children.Remove(sourceCard);
			warningPanel.Children.Insert(0, sourceCard);
			fixedSource = true;
			titleText.Text = Localizer.Translate(StringResources.Lookup(2038906329));
			subtitleText.Text = Localizer.Translate(StringResources.Lookup(2038906365));
			okLabel.Text = Localizer.Translate(StringResources.Lookup(2038907420));
			AutomationProperties.SetName(okButton, Localizer.Translate(StringResources.Lookup(2038907420)));
			okIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, Brushes.White, true);
			ShowSourcePaths(source.SourcePaths);
			// Any exception while classifying the paths or selecting a type leaves the source and
			// target as they were.
			try
			{
				// Picks the single format shared by all paths, or ALL_KEY when they differ; see
				// GetCommonFormat.
				if (source.SourcePaths.Count >= 1)
					SelectItem(actionTypeBox, GetCommonFormat(source.SourcePaths));
				if (!string.IsNullOrEmpty(targetType))
					SelectItem(targetTypeBox, targetType);
			}
			catch (Exception) { }
			SetCurrentOptions(null);
			// Runs after the types are chosen so the profile bar preview shows the selected
			// target.
			UpdateOutputOptions();
			UpdateActionItems();
		}

		/// <summary>
		/// The order matters: LoadOptions maps a stored compression name to its index in this
		/// array, and SaveOptions writes the selected name back.
		/// </summary>
		static readonly string[] ImageCompressionNames = [StringResources.Lookup(2038895615), StringResources.Lookup(2038900037), StringResources.Lookup(2038897723), StringResources.Lookup(2038897708), StringResources.Lookup(2038897697)];

		/// <summary>
		/// Tags of the option pages in the order SelectActionByIndex uses. UpdateActionItems treats
		/// only the first four as option pages for item visibility.
		/// </summary>
		static readonly string[] OptionPageTags = [StringResources.Lookup(2038895520), StringResources.Lookup(2038907401), StringResources.Lookup(2038907450), StringResources.Lookup(2038907438), StringResources.Lookup(2038907485)];
		public ObroTra.Conversions.QuickConvertProfile GetProfile()
		{
			return resultProfile;
		}

		void SetProfile(ObroTra.Conversions.QuickConvertProfile profile)
		{
			resultProfile = profile;
		}

		public bool IsEditing()
		{
			return confirmed;
		}

		void SetEditing(bool value)
		{
			confirmed = value;
		}

		/// <summary>
		/// Builds the dialog with the default constructor, which sets up new-conversion defaults,
		/// and then switches it to profile editing.
		/// </summary>
		public static ConversionDialog CreateForProfile(ObroTra.ConversionManager conversionManager, ObroTra.Conversions.QuickConvertProfile profile)
		{
			ConversionDialog dialog = new ConversionDialog(conversionManager);
			dialog.SetupProfileMode(profile);
			return dialog;
		}

		/// <summary>Turns the window into the editor of a quick convert profile.</summary>
		void SetupProfileMode(ObroTra.Conversions.QuickConvertProfile profile)
		{
			// Edit a copy – cancelling leaves the profile untouched.
			editedProfile = profile.Copy();
			// The profile is copied first, so every later step and every handler writes to the
			// copy only.
			Title = Localizer.Translate(StringResources.Lookup(2038907473));

			titleText.Text = profile.Name;
			subtitleText.Text = Localizer.Translate(StringResources.Lookup(2038907514));
			okLabel.Text = Localizer.Translate(StringResources.Lookup(2038907550));
			AutomationProperties.SetName(okButton, Localizer.Translate(StringResources.Lookup(2038907550)));
			okIcon.Source = IconFactory.Create(IconName.CheckmarkCircle, Brushes.White, true);

			profileActionItem.Visibility = Visibility.Visible;
			HideActionItem(quickActionItem);
			// A profile carries no source folder or fixed type pair, so those controls are hidden
			// and the format chips take their place.
			sourceCard.Visibility = sourceBorder.Visibility = targetBorder.Visibility = Visibility.Collapsed;
			formatBorder.Visibility = Visibility.Visible;
			applyButton.Visibility = directActionItem.Visibility = Visibility.Visible;
			UpdateActionItems();

			profileActionIcon.Source = ThemedIcon(IconName.DocumentArrowRight, StringResources.Lookup(2038907530));
			formatIcon.Source = ThemedIcon(IconName.Document, StringResources.Lookup(2038907574));
			removeIcon.Source = ThemedIcon(IconName.Delete, StringResources.Lookup(2038907574));
			resetIcon.Source = ThemedIcon(IconName.ArrowReset, StringResources.Lookup(2038907557));
			ShowNameRow(Localizer.Translate(StringResources.Lookup(2038907605)), profile.Name, Localizer.Translate(StringResources.Lookup(2038907514)));

			// BuildColourChoices needs editedProfile, so the copy has to exist before this call.
			BuildColourChoices();
			BuildActionHints();

			knownFormats = ObroTra.Conversions.QuickConverts.AllFormats.ToList();
			formatChips.Show(profile.Formats, knownFormats);
			formatChips.Changed += OnFormatsChanged;
			clearFormatsButton.Click += OnClearFormatsClick;

			// An empty SaveIn means save beside the source; the output folder box keeps its
			// default text in that case.
			ApplyBasicOptions(string.IsNullOrEmpty(profile.SaveIn) ? null : profile.SaveIn, profile.Recurse, profile.PreserveFolders, string.IsNullOrEmpty(profile.SaveIn));

			// Options stored on the profile take precedence and become its own settings row.
			// Otherwise the default record is loaded first, then the profile's named record if it
			// is valid.
			if (profile.Options != null)
			{
				SetCurrentOptions(ObroTra.Conversions.ConversionSettingsStore.OptionsOnly(profile.Options));
				LoadOptions(profile.Options);
			}
			else
			{
				FillSettingsChoices(StringResources.Lookup(2038905167));
				LoadSelectedSettings();
				ApplySettingsName(profile.SettingsName);
			}

			applyButton.Click += OnApplyClick;
			resetButton.Click += OnResetClick;

			SelectActionByTag(StringResources.Lookup(2038907644));
			UpdateOutputOptions();
		}

		/// <summary>The profile's last used format if it is still among its formats, else its first one.</summary>
		string GetPreviewFormat()
		{
			List<string> formats = formatChips.Formats.ToList();
			string lastFormat = editedProfile?.LastFormat;
			// For formats A and B: a last format of "b" matches case-insensitively and is returned
			// as stored, a last format of C falls back to A, and an empty list falls back to the
			// fixed key.
			return !string.IsNullOrEmpty(lastFormat) && formats.Contains(lastFormat, StringComparer.OrdinalIgnoreCase) ? lastFormat : FirstElements.FirstOrDefault(formats) ?? StringResources.Lookup(2038895520);
		}

		void BuildColourChoices()
		{
			// Adds one radio button per colour, all in one group, so checking one unchecks the
			// others.
			foreach (string colour in ObroTra.Conversions.QuickConverts.Colours)
			{
				RadioButton choice = new RadioButton {
					Style = (Style) FindResource(StringResources.Lookup(2038907633)),
					GroupName = StringResources.Lookup(2038907618),
					Background = new SolidColorBrush((Color) ColorConverter.ConvertFromString(colour)),
					IsChecked = string.Equals(colour, editedProfile.Colour, StringComparison.OrdinalIgnoreCase)
				};
				AutomationProperties.SetName(choice, colour);
				// Each handler captures its own colour from the loop and writes it to the copy, so
				// the choice takes effect only if ApplyToProfile later commits the copy.
				choice.Checked += (s, e) => { editedProfile.Colour = colour;
					ApplyColour(); };
				colourPanel.Children.Add(choice);
			}

			// Paints the border and preview with the profile's current colour;
			// editedProfile.Colour must also parse, or this throws.
			ApplyColour();
		}

		void ApplyColour()
		{
			Color colour = (Color) ColorConverter.ConvertFromString(editedProfile.Colour);
			colourBorder.BorderBrush = new SolidColorBrush(colour);
			colourPreviewIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, new SolidColorBrush(colour), true);
		}

		void BuildActionHints()
		{
			// Each tuple gives an icon, the resource key of its tint brush and the text key of one
			// hint row for the profile's run page.
			foreach ((IconName icon, string colourKey, string textKey) in new (IconName, string, string)[] {
				(IconName.DocumentArrowRight, StringResources.Lookup(2038907530), StringResources.Lookup(2038907671)), (IconName.DocumentPdf, StringResources.Lookup(2038907574), StringResources.Lookup(2038907648)),
				(IconName.History, StringResources.Lookup(2038907693), StringResources.Lookup(2038907737)), (IconName.Settings, StringResources.Lookup(2038907714), StringResources.Lookup(2038907756)), (IconName.Edit, StringResources.Lookup(2038907801), StringResources.Lookup(2038907779))
			})
			{
				DockPanel row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
				Border badge = new Border {
					Width = 28,
					Height = 28,
					CornerRadius = new CornerRadius(14),
					Background = (Brush) FindResource(StringResources.Lookup(2038907820)),
					Margin = new Thickness(0, 0, 10, 0),
					VerticalAlignment = VerticalAlignment.Top,
					Child = new System.Windows.Controls.Image { Source = IconFactory.Create(icon, (Brush) FindResource(colourKey), true), Width = 16, Height = 16 }
				};
				DockPanel.SetDock(badge, Dock.Left);
				row.Children.Add(badge);
				row.Children.Add(new TextBlock { Text = Localizer.Translate(textKey), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
				actionPanel.Children.Add(row);
			}
		}

		/// <summary>The default formats of a new profile that this build knows.</summary>
		List<string> GetDefaultFormats()
		{
			// Drops any default format that is not in knownFormats, so this must not run before
			// SetupProfileMode sets it.
			return ObroTra.Conversions.QuickConverts.DefaultFormats.Where(IsKnownFormat).ToList();
		}

		void ResetFormats()
		{
			formatChips.Show(GetDefaultFormats(), knownFormats);
			UpdateResetButton();
			UpdateOutputOptions();
		}

		void UpdateResetButton()
		{
			// Only profile mode has a reset button to manage; the other modes return here.
			if (editedProfile is null || knownFormats is null)
				return;

			SettingsChoice choice = GetSelectedChoice();
			var paneOptions = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
			try
			{
				// A control that fails to read leaves paneOptions partly filled, which only makes
				// the defaults test below come out false.
				SaveOptions(paneOptions);                            // The option pane as its controls stand right now
			}
			catch (Exception) { }

			// Reset has nothing to do while everything already stands at the defaults
			bool atDefaults = choice is not null && (choice.Name is null || ConversionSettingsStore.IsDefaultName(choice.Name)) && ConversionSettingsStore.SameOptions(paneOptions, GetSettingsStore().Get(StringResources.Lookup(2038905167)) ?? ConversionFactory.DefaultDetail()) && (saveBesideRadio.IsChecked ?? false) && ((recurseCheckBox.IsChecked ?? false) && IsPreserveFolders()) && formatChips.Formats.SequenceEqual(GetDefaultFormats(), StringComparer.OrdinalIgnoreCase);
			resetButton.IsEnabled = !atDefaults;

			string tag = (actionList.SelectedItem as ListBoxItem)?.Tag as string;
			// Reserved pages have their own settings header, so the reset button is hidden there.
			resetButton.Visibility = IsReservedPage(tag) ? Visibility.Collapsed : Visibility.Visible;
		}

		void ResetToDefaults()
		{
			SetCurrentOptions(null);
			// Back to save beside, with subfolders and preserve-folders on. These are the same
			// values UpdateResetButton treats as defaults.
			ApplyBasicOptions(null, true, true, true);
			ResetFormats();
			UpdateOutputOptions();
			UpdateResetButton();
		}

		// Writes the pane back onto the profile copy and keeps it as the result.
		bool ApplyToProfile()
		{
			// The checks run in order, and each failure first shows the page that holds the bad
			// value.
			if (!ValidateOptions())
				return false;

			System.Collections.Generic.List<string> formats = formatChips.Formats.ToList();
			if (formats.Count == 0)
			{
				SelectActionByTag(StringResources.Lookup(2038907867));
				System.Windows.MessageBox.Show(this, Localizer.Translate(StringResources.Lookup(2038907854)), Title, MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}

			// An empty SaveIn stores save beside the source. Otherwise the trimmed folder has to
			// exist or be creatable; CreateDirectory also succeeds for an existing folder.
			string saveIn = IsSaveBesideSource() ? string.Empty : outputFolderBox.Text.Trim();
			if (!IsSaveBesideSource())
			{
				try
				{
					// An empty folder is thrown as an IOException so it shares the message and
					// page switch used for folders that cannot be created.
					if (saveIn.Length == 0)
						throw new System.IO.IOException();
					System.IO.Directory.CreateDirectory(saveIn);
				}
				catch (Exception)
				{
					SelectActionByTag(StringResources.Lookup(2038907895));
					System.Windows.MessageBox.Show(this, Localizer.Translate(StringResources.Lookup(2038907882)), Title, MessageBoxButton.OK, MessageBoxImage.Information);
					return false;
				}
			}

			// Options that differ from the chosen settings record are stored on the profile itself
			var paneOptions = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
			SaveOptions(paneOptions);
			SettingsChoice choice = GetSelectedChoice();
			// With named record R selected, SettingsName becomes R, or empty for the default name.
			// Options stays null while the pane equals R, so later edits to R reach the profile;
			// any difference stores the pane's options on the profile.
			if (choice is not null && choice.Name != null)
			{
				editedProfile.SettingsName = ObroTra.Conversions.ConversionSettingsStore.IsDefaultName(choice.Name) ? string.Empty : choice.Name;
				var stored = GetSettingsStore().Get(choice.Name);
				editedProfile.Options = stored is not null && ObroTra.Conversions.ConversionSettingsStore.SameOptions(paneOptions, stored) ? null : paneOptions;
			}
			else
			{
				// The unnamed row is the profile's own options, so the pane is stored whole and
				// SettingsName keeps its old value.
				editedProfile.Options = paneOptions;
			}
			// A blank name box keeps the profile's current name.
			editedProfile.Name = nameTextBox.Text.Trim().Length > 0 ? nameTextBox.Text.Trim() : editedProfile.Name;
			editedProfile.Formats = formats;
			editedProfile.SaveIn = saveIn;
			editedProfile.Recurse = recurseCheckBox.IsChecked ?? false;
			editedProfile.PreserveFolders = IsPreserveFolders();
			SetProfile(editedProfile);
			return true;
		}

		/// <summary>The window in "set up source folder" mode.</summary>
		public static ConversionDialog CreateNew(ObroTra.ConversionManager conversionManager)
		{
			ConversionDialog dialog = new ConversionDialog(conversionManager);
			dialog.SetupSourceFolderMode();
			return dialog;
		}

		public void ApplyBasicOptions(string saveIn, bool recurse, bool preserveFolders, bool saveBeside)
		{
			// An empty folder leaves the output box's current text in place.
			if (!string.IsNullOrEmpty(saveIn))
				outputFolderBox.Text = saveIn;

			// Clears any stashed preserve choice so the values given here win. UpdateOutputOptions
			// still needs to run afterwards to apply the recurse rule.
			savedPreserveFolders = null;
			saveBesideRadio.IsChecked = saveBeside;
			saveElsewhereRadio.IsChecked = !saveBeside;
			recurseCheckBox.IsChecked = recurse;
			preserveFoldersRadio.IsChecked = preserveFolders;
			flattenRadio.IsChecked = !preserveFolders;
		}

		public void ApplyDetail(ObroTra.BaseTools.Rules.Actions.ConversionDetail detail)
		{
			// A null detail is ignored, leaving the pane and the settings list unchanged.
			if (detail is null) return;
			SetCurrentOptions(ObroTra.Conversions.ConversionSettingsStore.OptionsOnly(detail));
			LoadOptions(detail);
			UpdateSettingsButtons();
		}

		public void ApplySettingsName(string settingsName)
		{
			// Ignored when the name is empty, when IsLicensed is false or when the store no longer
			// has that record.
			if (string.IsNullOrEmpty(settingsName) || !IsLicensed() || GetSettingsStore().Get(settingsName) is null)
				return;
			FillSettingsChoices(settingsName);
			LoadSelectedSettings();
			UpdateSettingsButtons();
		}
		void ClampPlacement()
		{
			// Runs both at construction and on Loaded.
			WindowPlacement.ClampToWorkArea(this);
		}

		void UpdateLayoutChrome()
		{
			string layout = RegistrySettings.ReadStringOrDefault(StringResources.Lookup(2038906898), false);
			// Compact shows when a compact choice is stored. When neither choice is stored, the
			// window height decides: 800 pixels gives compact, 700 gives full.
			bool showCompact = showLayoutChrome && (layout == StringResources.Lookup(2038906942) || layout != StringResources.Lookup(2038906930) && ActualHeight >= 760d);
			compactBorder.Visibility = showCompact ? Visibility.Visible : Visibility.Collapsed;
			fullBorder.Visibility = showLayoutChrome && !showCompact ? Visibility.Visible : Visibility.Collapsed;
		}

		void StoreLayoutChoice(bool compact)
		{
			// Writes the choice and applies it at once; the toggle button stores compact, the
			// profile bar action stores full.
			RegistrySettings.SendSettings(StringResources.Lookup(2038906898), compact ? StringResources.Lookup(2038906942) : StringResources.Lookup(2038906930), false);
			UpdateLayoutChrome();
		}

		void Initialise(ObroTra.ConversionManager conversionManager)
		{
			IconFactory.Initialize();
			// IconFactory is loaded before InitializeComponent builds the XAML controls.
			InitializeComponent();
			ThemeHelper.Apply(this);
			Icon = IconFactory.GetWindowIcon();

			manager = conversionManager;
			// LoadIcons looks brushes up with FindResource, so it runs after InitializeComponent
			// and ThemeHelper.Apply.
			LoadIcons();
			FillLists();
			// Selecting the default item here already fires OnActionSelectionChanged, so the first
			// page is shown before any mode is set up.
			BuildPages();
			ClampPlacement();

			Loaded += OnLoaded;
			SizeChanged += OnSizeChanged;
			layoutIcon.Source = IconFactory.Create(IconName.Play, (Brush) FindResource(StringResources.Lookup(2038906919)), true);
			layoutToggleButton.Click += OnLayoutToggleClick;
			profileBar.AddActionHandler(OnProfileBarAction);
			actionTypeBox.SelectionChanged += OnSourceTypeChanged;
			browseSourceButton.Click += OnBrowseSourceClick;
			browseOutputButton.Click += OnBrowseOutputClick;
			settingsChoiceBox.SelectionChanged += OnSettingsChoiceChanged;
			saveButton.Click += OnSaveCopyClick;
			deleteSettingsButton.Click += OnDeleteSettingsClick;

			browseAfterButton.Click += OnBrowseAfterClick;
			keepOriginalRadio.Checked += OnKeepOriginalChecked;
			moveOriginalRadio.Checked += OnMoveOriginalChecked;
			copyToFolderRadio.Checked += OnCopyToFolderChecked;
			copyToFolderRadio.Checked += OnCopyToFolderShown;
			copyToFolderRadio.Unchecked += OnCopyToFolderHidden;
			// The copy-to folder row shows only while copy-to-folder is checked; the Checked and
			// Unchecked handlers above toggle it.
			SetShown(copyFolderDock, false);
			lastAfterOption = keepOriginalRadio;

			encryptBox.Checked += OnEncryptChecked;
			encryptBox.Unchecked += OnEncryptUnchecked;
			SetShown(encryptGrid, false);

			okButton.Click += OnOkClick;

			UpdateOutputOptions();

			// Any input change re-reads what the header offers.
			RoutedEventHandler inputChanged = OnAnyInputChanged;
			// Passing true for handledEventsToo means the refresh also runs for events a control
			// has already marked as handled.
			AddHandler(ToggleButton.CheckedEvent, inputChanged, true);
			AddHandler(ToggleButton.UncheckedEvent, inputChanged, true);
			AddHandler(TextBoxBase.TextChangedEvent, inputChanged, true);
			AddHandler(Selector.SelectionChangedEvent, inputChanged, true);
		}

		/// <summary>Hands the window's content over to a host, sharing the window's resources.</summary>
		public FrameworkElement ExtractCompactContent()
		{
			// A hosted pane lives in another window, so the window-level handlers and layout no
			// longer apply.
			hosted = true;

			titleText.Visibility = subtitleText.Visibility = headerButton.Visibility = actionList.Visibility = Visibility.Collapsed;

			headerPanel.Margin = new Thickness(0, -6, 0, 0);
			contentStack.Margin = new Thickness(0, 0, 4, 0);
			notesBorder.Margin = new Thickness(0);
			contentScroller.Padding = new Thickness(0, 8, 4, 12);
			DockPanel content = (DockPanel) Content;
			hostedContent = content;
			// Detaching the content means routed events from its controls no longer reach this
			// window. The input handlers are therefore registered again on the content itself.
			Content = null;

			headerLabel.Text = Localizer.Translate(StringResources.Lookup(2038906965));
			settingsChoiceBox.MinWidth = 200;

			showLayoutChrome = false;
			compactBorder.Visibility = fullBorder.Visibility = Visibility.Collapsed;

			cancelRenameButton.Click += OnCancelRenameClick;
			RoutedEventHandler inputChanged = OnHostedInputChanged;
			content.AddHandler(ToggleButton.CheckedEvent, inputChanged, true);
			content.AddHandler(ToggleButton.UncheckedEvent, inputChanged, true);
			content.AddHandler(TextBoxBase.TextChangedEvent, inputChanged, true);
			content.AddHandler(Selector.SelectionChangedEvent, inputChanged, true);

			// Shares the window's resource dictionary, so FindResource and style lookups keep
			// resolving in the host.
			content.Resources = Resources;
			return content;
		}

		void UpdateRenameHint()
		{
			// The rename hint belongs to the hosted pane only.
			if (!hosted)
				return;

			bool changed = HasUnsavedChanges();
			cancelRenameButton.Visibility = renameHint.Visibility = changed ? Visibility.Visible : Visibility.Collapsed;
			if (changed)
				renameHint.Text = IsPendingSelected() ? Localizer.FormatText(StringResources.Lookup(2038906978), [pendingSettingsName]) : Localizer.FormatText(StringResources.Lookup(2038906945), [activeSettingsName]);
		}

		private void ShowNameRow(string title, string name, string description)
		{
			nameBorder.Visibility = Visibility.Visible;
			titleText.Visibility = subtitleText.Visibility = Visibility.Collapsed;
			nameTitle.Text = title;
			nameTextBox.Text = name ?? string.Empty;
			nameDescription.Text = description ?? string.Empty;
		}

		static bool IsReservedPage(string tag)
		{
			return tag == StringResources.Lookup(2038907019) || OptionPageTags.Contains(tag);
		}

		void UpdateActionItems()
		{
			// Setup and profile modes offer every option item, whatever the format pair.
			bool showAll = setupMode || editedProfile is not null;

			string tag = (actionList.SelectedItem as ListBoxItem)?.Tag as string;
			// Only the first four option tags count here, so the after-converting page does not
			// open option items.
			bool onOptionPage = tag == StringResources.Lookup(2038907019) || OptionPageTags.Take(4).Contains(tag);
			// Outside setup mode, option items appear only when HasSeparateSettings is true and an
			// option page is selected.
			bool itemsShown = setupMode || HasSeparateSettings() && onOptionPage;
			directActionItem.Visibility = setupMode ? Visibility.Collapsed : Visibility.Visible;

			sourceHint.Visibility = HasSeparateSettings() ? Visibility.Visible : Visibility.Collapsed;
			outputBorder.Visibility = HasSeparateSettings() ? Visibility.Collapsed : Visibility.Visible;
			afterConvertPanel.IsEnabled = HasSeparateSettings();
			modeHint.Text = Localizer.Translate(HasSeparateSettings() ? StringResources.Lookup(2038907047) : StringResources.Lookup(2038907068));

			// The format pair decides which option items apply
			string sourceType = GetSelected(actionTypeBox) ?? string.Empty;
			string targetType = GetSelected(targetTypeBox) ?? string.Empty;
			// The target type is joined to a fixed prefix and run through the same file-name
			// classifier used for sources, which gives the target's conversion key.
			string targetAction = targetType.Length == 0 ? string.Empty : ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetDocConversionFromFilename(StringResources.Lookup(2038907086) + targetType);
			bool anySource = sourceType == ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY;

			// Each item's applicability: PDF for any or PDF sources and PDF targets, security for
			// imaging targets, e-mail for any or e-mail sources, CSV for one fixed target type.
			var itemStates = new Dictionary<ListBoxItem, bool> {
				{ pdfActionItem, showAll || anySource || sourceType == ObroTra.BaseTools.Rules.Actions.DocConversionAction.PDF_KEY || targetAction == ObroTra.BaseTools.Rules.Actions.DocConversionAction.PDF_KEY },
				{ securityActionItem, showAll || targetAction == ObroTra.BaseTools.Rules.Actions.DocConversionAction.ImagingType },
				{ emailActionItem, showAll || anySource || sourceType == ObroTra.BaseTools.Rules.Actions.DocConversionAction.EMAIL_KEY },
				{ csvActionItem, showAll || string.Equals(targetType, StringResources.Lookup(2038907079), StringComparison.OrdinalIgnoreCase) }
			};
			foreach (KeyValuePair<ListBoxItem, bool> state in itemStates)
				state.Key.Visibility = state.Value && itemsShown ? Visibility.Visible : Visibility.Collapsed;
			// The format item shows only in setup mode, and only while at least one option item
			// applies.
			formatActionItem.Visibility = setupMode && itemStates.Values.Any(shown => shown) ? Visibility.Visible : Visibility.Collapsed;

			// A selected item that just got hidden gives way to the first visible one
			if (actionList.SelectedItem is ListBoxItem selected && selected.Visibility != Visibility.Visible)
				actionList.SelectedItem = actionList.Items.OfType<ListBoxItem>().FirstOrDefault(item => item.Visibility == Visibility.Visible);
		}

		public FrameworkElement DetachNotesBorder()
		{
			((Panel) notesBorder.Parent).Children.Remove(notesBorder);
			notesBorder.Margin = new Thickness(0, 0, 0, 12);
			return notesBorder;                                  // Whoever hosts it lays it out
		}

		/// <summary>Shows the option page with the given index.</summary>
		public void SelectActionByIndex(int index)
		{
			// An index outside the option tags is ignored.
			if (index >= 0 && index < OptionPageTags.Length)
				SelectActionByTag(OptionPageTags[index]);
		}

		void BuildPages()
		{
			pages = new Dictionary<string, FrameworkElement> {
				{ StringResources.Lookup(2038907644), runPanel }, { StringResources.Lookup(2038907019), overviewPanel }, { StringResources.Lookup(2038906218), setupPanel }, { StringResources.Lookup(2038907867), warningPanel }, { StringResources.Lookup(2038907895), failPanel },
				{ StringResources.Lookup(2038895520), pdfPanel }, { StringResources.Lookup(2038907401), imagePanel }, { StringResources.Lookup(2038907450), emailPanel }, { StringResources.Lookup(2038907438), csvPanel }, { StringResources.Lookup(2038907485), directoryPanel }
			};
			actionList.SelectionChanged += OnActionSelectionChanged;

			actionList.SelectedItem = defaultActionItem;
		}

		void ShowSelectedPage()
		{
			// An item without a string tag leaves the current page showing.
			if ((actionList.SelectedItem as ListBoxItem)?.Tag is not string tag)
				return;
			// Exactly one page, the one keyed by the tag, stays visible; every other page
			// collapses.
			foreach (var page in pages)
				page.Value.Visibility = page.Key == tag ? Visibility.Visible : Visibility.Collapsed;
			UpdatePageExtras(tag);
			UpdateActionItems();
			UpdateResetButton();
			contentScroller.ScrollToTop();
		}

		/// <summary>The settings header and its button only show on the reserved pages.</summary>
		void UpdatePageExtras(string tag)
		{
			// The settings header shows on reserved pages when HasSeparateSettings is true or in
			// setup mode; its button needs HasSeparateSettings in every mode.
			notesBorder.Visibility = IsReservedPage(tag) && (HasSeparateSettings() || setupMode) ? Visibility.Visible : Visibility.Collapsed;
			deleteSettingsButton.Visibility = IsReservedPage(tag) && HasSeparateSettings() ? Visibility.Visible : Visibility.Collapsed;
		}

		public void RefreshSelection()
		{
			// Setup mode reapplies IsLicensed to the panels before the list is rebuilt.
			if (setupMode) UpdateLicensedState();
			// Re-reads the store while keeping the selection. When nothing or the action row is
			// selected, the active record is reselected instead.
			FillSettingsChoices(GetSelectedChoice() is null || GetSelectedChoice().IsAction ? activeSettingsName : GetSelectedChoice().Name);
			UpdatePageExtras((actionList.SelectedItem as ListBoxItem)?.Tag as string);
			UpdateActionItems();
		}

		internal void SelectActionByTag(string tag)
		{
			// A tag with no matching item leaves the selection unchanged.
			if (actionList.Items.OfType<ListBoxItem>().FirstOrDefault(item => item.Tag as string == tag) is { } match)
				actionList.SelectedItem = match;
		}

		internal bool HasActionTag(string tag)
		{
			return actionList.Items.OfType<ListBoxItem>().Any(item => item.Tag as string == tag);
		}

		void HideActionItem(ListBoxItem item)
		{
			item.Visibility = Visibility.Collapsed;
			// Moves the selection to the first visible item when the hidden item was selected or
			// nothing was.
			if (actionList.SelectedItem == item || actionList.SelectedItem == null)
				actionList.SelectedItem = actionList.Items.OfType<ListBoxItem>().FirstOrDefault(other => other.Visibility == Visibility.Visible);
		}

		static void SetShown(FrameworkElement element, bool shown)        // Off the tab order when hidden
		{
			// Disabling as well as collapsing keeps hidden controls out of keyboard focus.
			element.IsEnabled = shown;
			element.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
		}

		void SetupSourceFolderMode()
		{
			setupMode = true;
			Title = Localizer.Translate(StringResources.Lookup(2038907133));
			titleText.Text = Localizer.Translate(StringResources.Lookup(2038907133));
			subtitleText.Text = Localizer.Translate(StringResources.Lookup(2038907104));
			HideActionItem(defaultActionItem);
			HideActionItem(quickActionItem);
			HideActionItem(settingsActionItem);
			showLayoutChrome = false;
			compactBorder.Visibility = fullBorder.Visibility = Visibility.Collapsed;
			nameBorder.Visibility = Visibility.Collapsed;
			titleText.Visibility = subtitleText.Visibility = Visibility.Visible;

			// Setup mode has no conversion of its own, so the list gets no unnamed row and starts
			// on the default record.
			currentOptions = null;
			FillSettingsChoices(StringResources.Lookup(2038905167));
			LoadSelectedSettings();
			UpdateActionItems();
			SelectActionByTag(StringResources.Lookup(2038895520));
			okButton.ToolTip = Localizer.Translate(StringResources.Lookup(2038907136));
			UpdateLicensedState();
		}

		void UpdateLicensedState()
		{
			bool licensed = HasSeparateSettings();
			// When HasSeparateSettings is false, every option panel and the settings list are
			// disabled and OK is hidden, so nothing can be saved.
			foreach (FrameworkElement panel in new FrameworkElement[] { pdfPanel, imagePanel, emailPanel, csvPanel, directoryPanel })
				panel.IsEnabled = licensed;
			settingsChoiceBox.IsEnabled = licensed;
			licenceHint.Visibility = licensed ? Visibility.Collapsed : Visibility.Visible;

			okButton.Visibility = licensed ? Visibility.Visible : Visibility.Collapsed;
		}

		private bool IsSaveBesideSource()
		{
			return saveBesideRadio.IsChecked ?? false;
		}

		void UpdateOutputOptions()
		{
			bool saveBeside = IsSaveBesideSource();
			bool recurse = recurseCheckBox.IsChecked ?? false;

			// Keep the hidden "preserve" choice: flatten while subfolders are off, restore the previous choice once they are on again.
			if (!recurse && !savedPreserveFolders.HasValue)
			{
				savedPreserveFolders = preserveFoldersRadio.IsChecked ?? false;
				flattenRadio.IsChecked = true;
			}
			else if (recurse && savedPreserveFolders.HasValue)
			{
				bool preserve = savedPreserveFolders.Value;
				savedPreserveFolders = null;
				preserveFoldersRadio.IsChecked = preserve;
				flattenRadio.IsChecked = !preserve;
			}

			elsewhereDock.IsEnabled = !saveBeside;
			// The preserve choice matters only when output goes elsewhere and subfolders are
			// included; the tooltip explains which condition is missing.
			preserveOptions.IsEnabled = !saveBeside && recurse;
			preserveOptions.ToolTip = saveBeside ? Localizer.Translate(StringResources.Lookup(2038907205)) : !recurse ? Localizer.Translate(StringResources.Lookup(2038907173)) : null;
			ToolTipService.SetShowOnDisabled(preserveOptions, true);

			// Profile mode previews with the profile's format, the other modes with the selected
			// target type.
			profileBar.RenderEntry(!saveBeside, recurse, preserveFoldersRadio.IsChecked ?? false, editedProfile is not null ? GetPreviewFormat() : GetSelected(targetTypeBox) ?? string.Empty);
		}

		bool IsPreserveFolders()
		{
			// While a choice is stashed, the stash is reported rather than the forced flatten
			// radio, so saving while subfolders are off keeps the user's real choice.
			return savedPreserveFolders ?? (preserveFoldersRadio.IsChecked ?? false);
		}

		void LoadIcons()
		{
			System.Func<IconName, string, ImageSource> icon = TintedIcon;
			openFolderIcon.Source = browseIcon.Source = browseAfterIcon.Source = icon(IconName.FolderOpen, StringResources.Lookup(2038907801));
			okIcon.Source = IconFactory.Create(IconName.Save, Brushes.White, true);
			saveCopyIcon.Source = icon(IconName.SaveCopy, StringResources.Lookup(2038907530));
			defaultActionIcon.Source = icon(IconName.DocumentArrowRight, StringResources.Lookup(2038907530));
			quickActionIcon.Source = icon(IconName.FolderSync, StringResources.Lookup(2038907801));
			settingsActionIcon.Source = icon(IconName.FolderArrowRight, StringResources.Lookup(2038907801));
			directActionIcon.Source = icon(IconName.Save, StringResources.Lookup(2038907714));
			pdfActionIcon.Source = FileIcons.GetIcon(StringResources.Lookup(2038895520));
			securityActionIcon.Source = FileIcons.GetIcon(StringResources.Lookup(2038895540));
			emailActionIcon.Source = FileIcons.GetIcon(StringResources.Lookup(2038907243));
			csvActionIcon.Source = FileIcons.GetIcon(StringResources.Lookup(2038907233));
			advancedActionIcon.Source = icon(IconName.FolderArrowRight, StringResources.Lookup(2038907801));
			notesIcon.Source = icon(IconName.Save, StringResources.Lookup(2038907714));
			folderIcon.Source = sourceCardIcon.Source = icon(IconName.FolderSearch, StringResources.Lookup(2038907801));
			sourceIcon.Source = icon(IconName.Document, StringResources.Lookup(2038907530));
			saveInIcon.Source = icon(IconName.FolderArrowRight, StringResources.Lookup(2038907801));
			targetIcon.Source = icon(IconName.DocumentArrowRight, StringResources.Lookup(2038907574));
			syncIcon.Source = icon(IconName.FolderSync, StringResources.Lookup(2038907801));
			runIcon.Source = icon(IconName.Play, StringResources.Lookup(2038907284));
			pdfIcon.Source = icon(IconName.Key, StringResources.Lookup(2038907801));
			pdfSecurityIcon.Source = icon(IconName.DocumentPdf, StringResources.Lookup(2038907574));
			textIcon.Source = icon(IconName.DocumentText, StringResources.Lookup(2038907530));
			shieldIcon.Source = icon(IconName.ShieldCheckmark, StringResources.Lookup(2038907284));
			imageIcon.Source = icon(IconName.Image, StringResources.Lookup(2038907714));
			colourIcon.Source = icon(IconName.Color, StringResources.Lookup(2038907714));
			imageFormatIcon.Source = icon(IconName.Image, StringResources.Lookup(2038907530));
			mailIcon.Source = icon(IconName.Mail, StringResources.Lookup(2038907530));
			tableIcon.Source = icon(IconName.DocumentTable, StringResources.Lookup(2038907284));
			globeIcon.Source = icon(IconName.Globe, StringResources.Lookup(2038907284));
			csvTableIcon.Source = icon(IconName.DocumentTable, StringResources.Lookup(2038907284));
			directoryIcon.Source = icon(IconName.FolderArrowRight, StringResources.Lookup(2038907801));
		}

		void FillLists()
		{
			actionTypeBox.Items.Add(ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY);
			foreach (string type in ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetAllTypes())
				actionTypeBox.Items.Add(type);

			foreach (string algorithm in ObroTra.BaseTools.Rules.Actions.SecurityInfo.GetPdfCryptoAlgorithms())
				encryptAlgoBox.Items.Add(algorithm);

			foreach (string compression in ImageCompressionNames)
				imageCompressionBox.Items.Add(compression);

			foreach (string pageSize in PageLayoutRules.PageSizeNames)
				pdfPageSizeBox.Items.Add(pageSize);

			foreach (string orientation in PageLayoutRules.OrientationNames)
				pdfOrientationBox.Items.Add(orientation);

			foreach (string delimiter in CsvSettings.DelimiterNames)
				csvDelimiterBox.Items.Add(delimiter);

			foreach (string encoding in CsvSettings.EncodingNames)
				csvEncodingBox.Items.Add(encoding);

			// Both folders default to the desktop; if the path lookup fails, the boxes keep their
			// text.
			try
			{
				sourceFolderBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				outputFolderBox.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringResources.Lookup(2038907265));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Shows the given source paths in place of the folder box.</summary>
		void ShowSourcePaths(IList<string> paths)
		{
			// Fixed sources replace the folder box and browse button with a read-only list of
			// names.
			sourceFolderBox.Visibility = browseSourceButton.Visibility = Visibility.Collapsed;
			pathCountLabel.Text = paths.Count == 1 ? Localizer.Translate(StringResources.Lookup(2038907352)) : Localizer.Translate(StringResources.Lookup(2038907309));
			string names = string.Join(StringResources.Lookup(2038900855), paths.Take(5).Select(Path.GetFileName));
			// Example: seven paths list the first five file names and pass seven as the count to
			// the format used for more than five. One path shows only its name.
			sourcePathsLabel.Text = paths.Count <= 1 ? names : Localizer.FormatText(paths.Count > 5 ? StringResources.Lookup(2038907376) : StringResources.Lookup(2038907334), [paths.Count, names]);
			// The tooltip lists at most 30 full paths, one per line.
			sourcePathsLabel.ToolTip = string.Join(Environment.NewLine, paths.Take(30));
			sourcePathsLabel.Visibility = Visibility.Visible;
		}

		static void SelectItem(ComboBox box, string value)
		{
			// Exact match first, then one ignoring case
			List<string> items = box.Items.Cast<string>().ToList();
			// A null value is searched for as an empty string. With no match, the index stays -1
			// and the selection is cleared.
			int index = items.IndexOf(value ?? string.Empty);
			if (index < 0 && !string.IsNullOrEmpty(value))
				index = items.FindIndex(item => string.Equals(item, value, StringComparison.InvariantCultureIgnoreCase));
			box.SelectedIndex = index;
		}

		static string GetSelected(ComboBox box)
		{
			// Returns an empty string, never null, for no selection or a non-string item.
			return box.SelectedItem as string ?? string.Empty;
		}

		private void BrowseFolder(TextBox box, string title)
		{
			string folder = FolderDialog.PickFolder(this, title, box.Text.Trim(), null);
			// A null result, such as a cancelled picker, leaves the box unchanged.
			if (folder is not null)
				box.Text = folder;
		}

		void LoadEntry(ObroTra.Conversions.ConversionEntry entry)
		{
			sourceFolderBox.Text = entry.ConversionSource.GetSingleDir();
			SelectItem(actionTypeBox, entry.ConversionDetail.ConvertFromType);

			outputFolderBox.Text = entry.ConvertToDir;
			SelectItem(targetTypeBox, entry.ConversionDetail.ConvertToType);

			recurseCheckBox.IsChecked = entry.ConversionSource.Recurse;
			// Clears any stash so the entry's own preserve choice is shown as stored.
			savedPreserveFolders = null;
			preserveFoldersRadio.IsChecked = entry.PreserveFolders;
			flattenRadio.IsChecked = !entry.PreserveFolders;

			saveBesideRadio.IsChecked = entry.SaveBesideSource;
			saveElsewhereRadio.IsChecked = !entry.SaveBesideSource;

			// Both triggers select create-and-modify and modification alone selects modify-only.
			// Creation alone, or neither flag, falls to create-only.
			if (entry.TriggerOnCreation && entry.TriggerOnModification)
				createAndModifyRadio.IsChecked = true;
			else if (entry.TriggerOnModification)
				modifyOnlyRadio.IsChecked = true;
			else
				createOnlyRadio.IsChecked = true;

			LoadOptions(entry.ConversionDetail);
		}

		public ObroTra.Conversions.ConversionEntry BuildEntry()
		{
			ObroTra.Conversions.ConversionEntry entry = manager.CreateNewEntry();
			// A new conversion watches the single folder typed in the box; with fixed sources the
			// given source object is used, and its Recurse is overwritten below.
			if (existingSource is null)
			{
				// Set up a new conversion here
				entry.ConversionSource = new ObroTra.Conversions.ConversionSource();
				entry.ConversionSource.SourcePaths = new System.Collections.Generic.List<string> { sourceFolderBox.Text };
				entry.ConversionSource.SourceType = ObroTra.Conversions.ConversionSourceType.DIRECTORY_WATCH;
			}
			else
			{
				// Re-use the existing source
				entry.ConversionSource = existingSource;
			}

			entry.ConversionSource.Recurse = recurseCheckBox.IsChecked ?? false;

			// Destination
			entry.PreserveFolders = IsPreserveFolders();
			entry.SaveBesideSource = IsSaveBesideSource();
			// Saving beside a fixed source uses the parent folder of the first path after trailing
			// separators are trimmed. The output box is the fallback when GetDirectoryName yields
			// null.
			entry.ConvertToDir = IsSaveBesideSource() ? (existingSource is null ? sourceFolderBox.Text : Path.GetDirectoryName(existingSource.SourcePaths[0].TrimEnd('\\', '/')) ?? outputFolderBox.Text) : outputFolderBox.Text;

			// Source & Destination Format and Name
			entry.ConversionDetail.ConvertFromType = GetSelected(actionTypeBox);
			entry.ConversionDetail.ConvertToType = GetSelected(targetTypeBox);
			// Only a new conversion gets a name: the trimmed name box, or the entry's default name
			// when the box is blank.
			entry.Name = existingSource is null ? (nameTextBox.Text.Trim().Length > 0 ? nameTextBox.Text.Trim() : ObroTra.Conversions.ConversionEntry.DefaultName(entry)) : null;

			// Triggers
			entry.TriggerOnCreation = (createAndModifyRadio.IsChecked ?? false) || (createOnlyRadio.IsChecked ?? false);
			entry.TriggerOnModification = (createAndModifyRadio.IsChecked ?? false) || (modifyOnlyRadio.IsChecked ?? false);

			SaveOptions(entry.ConversionDetail);

			return entry;
		}

		private void LoadOptions(ObroTra.BaseTools.Rules.Actions.ConversionDetail detail)
		{
			autofitCellsBox.IsChecked = detail.CellsAutofitRowsColumns;
			skipAttachmentsBox.IsChecked = detail.EmailSkipAttachments;
			skipHeaderBox.IsChecked = detail.EmailSkipHeader;
			// A compression name not in ImageCompressionNames gives index -1, which clears the
			// selection.
			imageCompressionBox.SelectedIndex = Array.IndexOf(ImageCompressionNames, detail.ImageCompression ?? string.Empty);
			// A stored quality or resolution of 0 is shown as 100.
			imageQualityBox.ApplyValue(detail.ImageQuality == 0 ? 100 : detail.ImageQuality);
			imageResolutionBox.ApplyValue(detail.ImageResolution == 0 ? 100 : detail.ImageResolution);
			fitToPageBox.IsChecked = detail.PdfFitToPage;
			// The stored flag says margins are on, while the checkbox says they are off, so the
			// value is inverted here and again in SaveOptions.
			noMarginsBox.IsChecked = !detail.PdfMargins;
			SelectItem(pdfPageSizeBox, PageLayoutRules.GetPageSizeName(detail.PdfPageSize));
			SelectItem(pdfOrientationBox, PageLayoutRules.GetOrientationName(detail.PdfOrientation));

			pageRangeBox.Text = detail.PageRange ?? string.Empty;
			pdfTitleBox.Text = detail.PdfTitle ?? string.Empty;
			pdfAuthorBox.Text = detail.PdfAuthor ?? string.Empty;
			pdfSubjectBox.Text = detail.PdfSubject ?? string.Empty;
			pdfKeywordsBox.Text = detail.PdfKeywords ?? string.Empty;

			SelectItem(csvDelimiterBox, CsvSettings.MatchDelimiter(detail.CsvDelimiter));
			SelectItem(csvEncodingBox, CsvSettings.MatchEncoding(detail.CsvEncoding));
			firstSheetOnlyBox.IsChecked = detail.CsvFirstSheetOnly;

			// Checking the radio below would otherwise run ConfirmAfterOption and ask the user to
			// confirm a value that is only being loaded.
			restoringAfterOption = true;
			try
			{
				string afterName = NameLookup.FindName(detail.AfterConverting);
				// Any stored value other than the move or copy key loads as keep original.
				RadioButton afterOption = afterName == StringResources.Lookup(2038906622) ? moveOriginalRadio : afterName == StringResources.Lookup(2038906608) ? copyToFolderRadio : keepOriginalRadio;
				afterOption.IsChecked = true;
				lastAfterOption = afterOption;
				afterFolderBox.Text = detail.AfterConvertingFolder ?? string.Empty;
				copyFolderDock.IsEnabled = afterOption == copyToFolderRadio;
			}
			finally
			{
				restoringAfterOption = false;
			}

			// A detail with no security section loads as an empty one, with no algorithm selected.
			var security = detail.PdfSecurity ?? new ObroTra.BaseTools.Rules.Actions.SecurityInfo { EncryptAlgo = string.Empty };
			decryptPasswordBox.Text = security.DecryptPassword ?? string.Empty;
			encryptAlgoBox.SelectedIndex = encryptAlgoBox.Items.IndexOf(security.EncryptAlgo ?? string.Empty);
			// Setting this runs the encrypt Checked or Unchecked handler, so the encryption grid
			// follows the stored flag.
			encryptBox.IsChecked = security.EncryptionEnabled;
			ownerPasswordBox.Text = security.EncryptOwnerPassword ?? string.Empty;
			userPasswordBox.Text = security.EncryptUserPassword ?? string.Empty;
			removeCertificateBox.IsChecked = security.PdfRemoveCertificate;
			removeRestrictionsBox.IsChecked = security.RemoveRestrictions;
		}

		private void SaveOptions(ObroTra.BaseTools.Rules.Actions.ConversionDetail detail)
		{
			detail.CellsAutofitRowsColumns = autofitCellsBox.IsChecked ?? false;
			detail.EmailSkipAttachments = skipAttachmentsBox.IsChecked ?? false;
			detail.EmailSkipHeader = skipHeaderBox.IsChecked ?? false;
			detail.ImageCompression = GetSelected(imageCompressionBox);
			detail.ImageQuality = imageQualityBox.ReadValue();
			detail.ImageResolution = imageResolutionBox.ReadValue();
			detail.PdfFitToPage = fitToPageBox.IsChecked ?? false;
			detail.PdfMargins = !(noMarginsBox.IsChecked ?? false);
			detail.PdfPageSize = GetSelected(pdfPageSizeBox);
			detail.PdfOrientation = GetSelected(pdfOrientationBox);

			// Text fields are trimmed, while the password boxes below are stored exactly as typed.
			detail.PageRange = pageRangeBox.Text.Trim();
			detail.PdfTitle = pdfTitleBox.Text.Trim();
			detail.PdfAuthor = pdfAuthorBox.Text.Trim();
			detail.PdfSubject = pdfSubjectBox.Text.Trim();
			detail.PdfKeywords = pdfKeywordsBox.Text.Trim();

			detail.CsvDelimiter = GetSelected(csvDelimiterBox);
			detail.CsvEncoding = GetSelected(csvEncodingBox);
			detail.CsvFirstSheetOnly = firstSheetOnlyBox.IsChecked ?? false;

			// Anything other than move or copy is saved as the keep key, which is also what
			// LoadOptions falls back to.
			detail.AfterConverting = (moveOriginalRadio.IsChecked ?? false) ? StringResources.Lookup(2038906622) : (copyToFolderRadio.IsChecked ?? false) ? StringResources.Lookup(2038906608) : StringResources.Lookup(2038908438);
			detail.AfterConvertingFolder = afterFolderBox.Text.Trim();

			detail.PdfSecurity = new ObroTra.BaseTools.Rules.Actions.SecurityInfo {
				DecryptPassword = decryptPasswordBox.Text,
				EncryptAlgo = GetSelected(encryptAlgoBox),
				EncryptionEnabled = encryptBox.IsChecked ?? false,
				EncryptOwnerPassword = ownerPasswordBox.Text,
				EncryptUserPassword = userPasswordBox.Text,
				PdfRemoveCertificate = removeCertificateBox.IsChecked ?? false,
				RemoveRestrictions = removeRestrictionsBox.IsChecked ?? false
			};
		}

		string GetCurrentSettingsCaption()
		{
			// The unnamed row's caption names what its options belong to: a profile, a
			// fixed-source conversion or a normal entry.
			return Localizer.Translate(editedProfile is not null ? StringResources.Lookup(2038908496) : existingSource is not null ? StringResources.Lookup(2038908464) : StringResources.Lookup(2038908429));
		}

		bool HasSeparateSettings()
		{
			return IsLicensed();
		}

		ObroTra.Conversions.ConversionSettingsStore GetSettingsStore()
		{
			// Without a manager, a fresh store built with null is used.
			return manager?.Settings ?? new ObroTra.Conversions.ConversionSettingsStore(null);
		}

		static bool IsLicensed()
		{
			return ObroTra.BaseTools.Rules.Actions.DocConversionAction.IsLiced();
		}

		void SetCurrentOptions(ObroTra.BaseTools.Rules.Actions.ConversionDetail options)   // null resets to defaults
		{
			currentOptions = options;
			if (options is null)
			{
				// Null resets to the stored default record, or the built-in defaults when none is
				// stored. The list is then rebuilt with the unnamed row selected, since that row's
				// name is null, and the pane is loaded from it.
				currentOptions = ObroTra.Conversions.ConversionSettingsStore.OptionsOnly(GetSettingsStore().Get(StringResources.Lookup(2038905167)) ?? ConversionFactory.DefaultDetail());
				FillSettingsChoices(null);
				LoadOptions(currentOptions);
				activeSettingsName = null;
				return;
			}

			// A non-null value only rebuilds the list; the caller loads the pane itself, as
			// LoadEntry and ApplyDetail do.
			FillSettingsChoices(null);
		}

		void FillSettingsChoices(string selectName)
		{
			loadingChoices = true;
			try
			{
				// Rows are added in this order: the conversion's own options, the default record,
				// stored records (only when IsLicensed is true), a pending name not yet in the
				// list, and finally the new-record action.
				settingsChoiceBox.Items.Clear();

				if (currentOptions != null)
				{
					// The options that belong to this conversion itself
					settingsChoiceBox.Items.Add(new SettingsChoice { Name = null, Caption = GetCurrentSettingsCaption() });
				}

				settingsChoiceBox.Items.Add(new SettingsChoice { Name = StringResources.Lookup(2038905167), Caption = StringResources.Lookup(2038905167) });
				if (IsLicensed())
				{
					foreach (string settingsName in GetSettingsStore().GetNames())
						settingsChoiceBox.Items.Add(new SettingsChoice { Name = settingsName, Caption = settingsName });
				}

				// A pending, not yet saved name still shows in the list
				if (pendingSettingsName is not null && !settingsChoiceBox.Items.Cast<SettingsChoice>().Any(choice => choice.Name == pendingSettingsName))
					settingsChoiceBox.Items.Add(new SettingsChoice { Name = pendingSettingsName, Caption = Localizer.FormatText(StringResources.Lookup(2038908530), [pendingSettingsName]) });

				if (IsLicensed())
					settingsChoiceBox.Items.Add(new SettingsChoice { Name = StringResources.Lookup(2038908564), Caption = Localizer.Translate(StringResources.Lookup(2038908555)), IsAction = true });

				// With no matching name, index -1 becomes 0. Example: a null name with no unnamed
				// row selects the default record, which is then first.
				int index = settingsChoiceBox.Items.Cast<SettingsChoice>().ToList().FindIndex(choice => choice.Name == selectName);
				settingsChoiceBox.SelectedIndex = Math.Max(0, index);
			}
			finally
			{
				loadingChoices = false;
			}

			UpdateSettingsButtons();
		}

		SettingsChoice GetSelectedChoice()
		{
			return settingsChoiceBox.SelectedItem as SettingsChoice;
		}

		void LoadSelectedSettings()             // Reads the selected settings record into the pane
		{
			SettingsChoice choice = GetSelectedChoice();
			if (choice is null)
				return;
			// The unnamed row reads currentOptions; any other row reads its record from the store.
			var options = choice.Name is null ? currentOptions : GetSettingsStore().Get(choice.Name);
			if (options is null)
			{
				// If the record has gone, the list falls back to the default record, or the
				// built-in defaults while none is stored.
				FillSettingsChoices(StringResources.Lookup(2038905167));               // Vanished since the list was read
				options = GetSettingsStore().Get(StringResources.Lookup(2038905167)) ?? ConversionFactory.DefaultDetail();
			}

			LoadOptions(options);
			// Read again after loading, because the fallback above may have changed the selection.
			activeSettingsName = GetSelectedChoice().Name;
		}

		void UpdateSettingsButtons()             // Works out what the settings button offers
		{
			SettingsChoice choice = GetSelectedChoice();

			// The settings button either saves the default record or deletes a named one; the
			// labels and icon follow that choice.
			bool isDefault = choice is not null && !choice.IsAction && ConversionSettingsStore.IsDefaultName(choice.Name);

			saveLabel.Text = Localizer.Translate(isDefault ? StringResources.Lookup(2038908638) : StringResources.Lookup(2038908594));
			AutomationProperties.SetName(deleteSettingsButton, saveLabel.Text);
			nameStateIcon.Source = IconFactory.Create(isDefault ? IconName.Save : IconName.CheckmarkCircle, (Brush) FindResource(StringResources.Lookup(2038907557)), false);
			bool changedFromDefaults = false;
			if (isDefault && GetSettingsStore().GetDefault() == null)
			{
				// Without stored defaults, the button is only offered once the pane differs from the built-in defaults.
				try
				{
					var paneOptions = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
					SaveOptions(paneOptions);
					changedFromDefaults = !ObroTra.Conversions.ConversionSettingsStore.SameOptions(paneOptions, ConversionFactory.DefaultDetail());
				}
				catch (Exception) { }
			}
			// The button is enabled only for a real named row. For the default record it also
			// needs a stored default or a pane that differs from the built-in defaults.
			deleteSettingsButton.IsEnabled = choice is not null && !choice.IsAction && choice.Name is not null && (!isDefault || GetSettingsStore().GetDefault() != null || changedFromDefaults);
			deleteSettingsButton.ToolTip = isDefault ? Localizer.Translate(StringResources.Lookup(2038908660)) : Localizer.Translate(StringResources.Lookup(2038908621));
		}

		void OnSettingsChoiceChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (loadingChoices)
				return;

			// Choosing the new-record row never keeps it selected. The list goes back to the
			// active record, and the name prompt opens after this handler has returned.
			if (GetSelectedChoice() is { IsAction: true })
			{
				// The "new" row is an action: go back to the current row and ask for a name.
				string current = activeSettingsName;
				FillSettingsChoices(current);
				Dispatcher.BeginInvoke(new System.Action(PromptNewSettings), DispatcherPriority.Input);
				return;
			}

			// In setup mode, a change is allowed only after unsaved edits are saved or dropped; on
			// cancel the previous record is reselected after this handler returns.
			if (setupMode && !ResolveUnsavedChanges())
			{
				// Cancelled – go back to the settings record that was selected.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(RestoreSettingsChoice));
				return;
			}

			LoadSelectedSettings();
			// Rebuilding drops a pending row that ResolveUnsavedChanges just abandoned.
			if (setupMode)
				FillSettingsChoices(activeSettingsName);

			UpdateSettingsButtons();
			UpdateRenameHint();
		}

		void OnSaveCopyClick(object sender, RoutedEventArgs e)
		{
			SaveSettingsAs(false);
		}

		bool IsPendingSelected()                                           // The row holds a pending, unnamed record
		{
			// Record names are compared ignoring case, using the current culture.
			return pendingSettingsName is not null && string.Equals(activeSettingsName, pendingSettingsName, StringComparison.CurrentCultureIgnoreCase);
		}

		void StartNewSettings()
		{
			NameEntryDialog dialog = new NameEntryDialog(GetSettingsStore().GetNames(), null, IsLicensed()) {
				Owner = GetOwnerWindow(),
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			if (dialog.ShowDialog() != true)
				return;

			// A dialog that returns no name selects the default record.
			if (dialog.GetEnteredName() is null)
			{
				FillSettingsChoices(StringResources.Lookup(2038905167));
				activeSettingsName = StringResources.Lookup(2038905167);
			}
			else
			{
				// Only the first pending name records where to go back to. Example: active A, new
				// name B gives previous A; then new name C keeps previous A, so cancelling returns
				// to A.
				previousSettingsName = pendingSettingsName is null ? activeSettingsName : previousSettingsName;
				pendingSettingsName = dialog.GetEnteredName();
				activeSettingsName = pendingSettingsName;
				// The pane is not reloaded, so the new record starts from the options currently
				// shown.
				FillSettingsChoices(pendingSettingsName);
			}

			UpdateSettingsButtons();
			UpdateRenameHint();
		}

		/// <summary>Lets go of the unnamed record and returns to the previous one.</summary>
		internal void CancelRename()
		{
			if (pendingSettingsName is not null)
			{
				// With no previous record, cancelling falls back to the default record.
				string previous = previousSettingsName ?? StringResources.Lookup(2038905167);
				pendingSettingsName = null;
				FillSettingsChoices(previous);
			}

			// Reloads the selected record even when nothing was pending, which throws away unsaved
			// edits in the pane.
			LoadSelectedSettings();
			UpdateSettingsButtons();
			UpdateRenameHint();
		}

		/// <summary>Offers unsaved changes for saving – returns false when the caller should stay put.</summary>
		public bool ConfirmDiscardChanges()
		{
			if (!HasUnsavedChanges())
				return true;

			// Yes saves, No drops the pending name and reloads the record, and Cancel tells the
			// caller to stay.
			string question = IsPendingSelected() ? Localizer.FormatText(StringResources.Lookup(2038908735), [pendingSettingsName]) : Localizer.FormatText(StringResources.Lookup(2038908702), [activeSettingsName]);
			switch (MessageBox.Show(GetOwnerWindow(), question, Localizer.Translate(StringResources.Lookup(2038907133)), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
			{
			case MessageBoxResult.Yes:
				if (!SaveCurrentSettings())
					return false;
				UpdateRenameHint();
				return true;
			case MessageBoxResult.No:
				CancelRename();
				return true;
			default:
				return false;
			}
		}

		Window GetOwnerWindow()                                        // A hosted pane belongs to its host's window
		{
			// The host's window is used when there is one; otherwise this window.
			return hosted ? Window.GetWindow(settingsChoiceBox) ?? this : this;
		}

		/// <summary>Hands the outer, unnamed border of the content to a host.</summary>
		public FrameworkElement DetachFirstBorder()
		{
			// Call ExtractCompactContent first, since hostedContent is null before then. In the
			// XAML, the only unnamed Border among the content's children is the one holding the
			// option pages.
			Border border = hostedContent.Children.OfType<Border>().First(child => child.Name is null or "");
			hostedContent.Children.Remove(border);
			return border;
		}

		private bool SaveSettingsAs(bool asNew)      // Asks for a name – returns true if a settings record was saved
		{
			// Suggest the selected name, unless it is the default or a new record is wanted
			var selected = GetSelectedChoice();
			var names = GetSettingsStore().GetNames();
			// The selected name is suggested only when saving over an existing record; it is not
			// suggested for the default record or when a new record is wanted.
			string suggested = !asNew && selected is { Name: not null } && !ConversionSettingsStore.IsDefaultName(selected.Name) ? selected.Name : null;

			NameEntryDialog dialog = new NameEntryDialog(names, suggested, IsLicensed()) {
				Owner = GetOwnerWindow(),
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			// The negation applies to the nullable result first, so both false and null cancel;
			// only true goes on.
			if (!dialog.ShowDialog() ?? true)
				return false;
			if (!ValidateOptions())
				return false;

			var options = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
			SaveOptions(options);
			// A dialog that returns no name saves over the default record.
			string settingsName = dialog.GetEnteredName() ?? StringResources.Lookup(2038905167);
			try
			{
				GetSettingsStore().Save(settingsName, options);
			}
			catch (Exception ex)
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908704), [ex.Message]), Localizer.Translate(StringResources.Lookup(2038908744)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			// The list is rebuilt so a new name appears, and it is selected.
			FillSettingsChoices(settingsName);
			activeSettingsName = GetSelectedChoice().Name;
			return true;
		}

		void OnDeleteSettingsClick(object sender, System.Windows.RoutedEventArgs e)
		{
			var choice = GetSelectedChoice();
			if (choice is null || choice.Name is null)
				return;
			// A pending record has nothing stored yet, so deleting it just cancels the new name.
			if (IsPendingSelected())
			{
				CancelRename();
				return;
			}
			try
			{
				// The default record is reset rather than deleted; other records are deleted after
				// confirmation.
				if (ConversionSettingsStore.IsDefaultName(choice.Name))
				{
					if (MessageBox.Show(GetOwnerWindow(), Localizer.Translate(StringResources.Lookup(2038908779)), Localizer.Translate(StringResources.Lookup(2038908814)), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
						return;
					GetSettingsStore().ResetDefault();
				}
				else
				{
					if (MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908854), [choice.Name]), Localizer.Translate(StringResources.Lookup(2038908890)), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
						return;
					GetSettingsStore().Delete(choice.Name);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908867), [ex.Message]), Localizer.Translate(StringResources.Lookup(2038908905)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// After a reset or delete, the pane goes back to the default record.
			FillSettingsChoices(StringResources.Lookup(2038905167));
			LoadSelectedSettings();
			UpdateSettingsButtons();
		}

		void ConfirmAfterOption(RadioButton option, string warning)
		{
			// Loading or reverting code checks options itself; such checks update the fallback
			// without asking.
			if (restoringAfterOption)
			{
				lastAfterOption = option;
				return;
			}

			// The warning defaults to No. Answering Yes makes the new option the fallback.
			if (MessageBox.Show(GetOwnerWindow(), warning, Localizer.Translate(StringResources.Lookup(2038907916)), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				lastAfterOption = option;
				return;
			}

			restoringAfterOption = true;
			try
			{
				(lastAfterOption ?? keepOriginalRadio).IsChecked = true;
			}
			finally
			{
				restoringAfterOption = false;
			}
		}

		bool ValidateAfterFolder()
		{
			// Only copy-to-folder needs a folder, so the other options always pass.
			if (!(copyToFolderRadio.IsChecked ?? false))
				return true;

			string error = null;
			string folder = afterFolderBox.Text.Trim();
			if (folder.Length == 0)
				error = Localizer.Translate(StringResources.Lookup(2038907951));
			else if (!setupMode && !fixedSource && string.Equals(folder.TrimEnd('\\'), sourceFolderBox.Text.Trim().TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
				error = Localizer.Translate(StringResources.Lookup(2038907987));

			if (error is null)
				return true;

			SelectActionByTag(StringResources.Lookup(2038907485));
			MessageBox.Show(GetOwnerWindow(), error, Localizer.Translate(StringResources.Lookup(2038908016)), MessageBoxButton.OK, MessageBoxImage.Hand);
			afterFolderBox.Focus();
			return false;
		}

		bool ValidateOptions()
		{
			// The page range is checked first, so at most one error message appears.
			return ValidatePageRange() && ValidateAfterFolder();
		}

		bool ValidatePageRange()
		{
			// PageRange.TryParse supplies the error text that is shown to the user.
			if (PageRange.TryParse(pageRangeBox.Text, out _, out string error))
				return true;

			SelectActionByTag(StringResources.Lookup(2038895520));
			MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908054), [error]), Localizer.Translate(StringResources.Lookup(2038908016)), MessageBoxButton.OK, MessageBoxImage.Hand);
			pageRangeBox.Focus();
			return false;
		}

		internal bool HasUnsavedChanges()                               // The pane differs from the settings record it points at
		{
			// The unnamed row has no record, so its edits never count as unsaved here.
			if (activeSettingsName is null)
				return false;
			if (IsPendingSelected())
				return true;                           // An unnamed record is never saved yet
			var stored = GetSettingsStore().Get(activeSettingsName);
			// A record that has vanished from the store counts as saved.
			if (stored is null)
				return false;
			var paneOptions = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
			SaveOptions(paneOptions);
			return !ConversionSettingsStore.SameOptions(paneOptions, stored);
		}

		internal bool SaveCurrentSettings()                                // Writes the pane back onto its settings record
		{
			if (!ValidateOptions())
				return false;

			var options = new ObroTra.BaseTools.Rules.Actions.ConversionDetail();
			SaveOptions(options);
			try
			{
				GetSettingsStore().Save(activeSettingsName, options);
				// The pending check runs after the save, while the pending name is still set;
				// clearing it turns the row into a normal stored one.
				if (IsPendingSelected())
				{
					pendingSettingsName = null;                  // The pending record is now a stored one
					// The rebuilt list keeps the row the user has picked meanwhile, if any.
					FillSettingsChoices(GetSelectedChoice() is { } picked ? picked.Name : activeSettingsName);
					UpdateSettingsButtons();
				}
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908704), [ex.Message]), Localizer.Translate(StringResources.Lookup(2038908744)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
		}

		bool ResolveUnsavedChanges()                                           // Deals with unsaved settings before a selection change
		{
			if (!HasUnsavedChanges())
				return true;

			string question = IsPendingSelected() ? Localizer.FormatText(StringResources.Lookup(2038908735), [pendingSettingsName]) : Localizer.FormatText(StringResources.Lookup(2038908702), [activeSettingsName]);
			switch (MessageBox.Show(GetOwnerWindow(), question, Localizer.Translate(StringResources.Lookup(2038907133)), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
			{
			case MessageBoxResult.Yes:
				return SaveCurrentSettings();
			case MessageBoxResult.No:
				// Unlike ConfirmDiscardChanges, No only drops the pending name and does not
				// reload; the caller loads the newly selected record.
				pendingSettingsName = null;                          // Abandon the pending record
				return true;
			default:
				return false;
			}
		}

		public bool IsIncludeSubfolders()
		{
			return includeSubfoldersBox.IsChecked ?? false;
		}

		internal static string GetCommonFormat(IEnumerable<string> paths)      // One format for all paths, or "all" when they differ
		{
			HashSet<string> formats = new HashSet<string>();
			foreach (string path in paths)
			{
				// Trailing separators are trimmed, so a folder path is classified by its own name.
				string format = ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetDocConversionFromFilename(Path.GetFileName(path.TrimEnd('\\', '/')));
				// Paths classified as ALL_KEY are skipped unless they are existing folders.
				// Example: two files of one kind return that kind's key, a third of another kind
				// returns ALL_KEY, and no counted paths returns null.
				if (format != ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY || System.IO.Directory.Exists(path))
				{
					formats.Add(format);
					if (formats.Count > 1)
						return ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY;
				}
			}

			return formats.FirstOrDefault();
		}

		internal static bool MatchesFormat(string sourceType, string targetType)           // Whether the target type converts to the source type itself
		{
			// ALL_KEY never matches. The target is classified the same way as in UpdateActionItems
			// and compared with the source key.
			return sourceType != ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY && ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetDocConversionFromFilename(StringResources.Lookup(2038907086) + targetType) == sourceType;
		}

		void OnSourceTypeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Save the current selection before we destroy the list contents
			string previous = GetSelected(targetTypeBox);
			targetTypeBox.Items.Clear();
			string sourceType = actionTypeBox.SelectedItem as string;
			if (sourceType == null)
				return;

			// Any source offers the any-format targets; a specific source offers only its possible
			// conversions. Both lists are shown sorted.
			string[] targetTypes = sourceType == ObroTra.BaseTools.Rules.Actions.DocConversionAction.ALL_KEY ? ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetAnyFormatTypes() : ObroTra.BaseTools.Rules.Actions.DocConversionAction.GetPossibleConversionTypesFor(sourceType);
			Array.Sort(targetTypes);
			foreach (string targetType in targetTypes)
				targetTypeBox.Items.Add(targetType);

			// The previous selection may no longer be in this list
			targetTypeBox.SelectedIndex = Array.FindIndex(targetTypes, type => string.Equals(type, previous, StringComparison.InvariantCultureIgnoreCase));
		}

		void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Profile mode closes only after ApplyToProfile succeeds.
			if (editedProfile is not null)
			{
				if (ApplyToProfile())
					DialogResult = true;

				return;
			}

			if (setupMode)
			{
				// Unsaved changes of the selected settings record get saved first
				if (HasUnsavedChanges() && !SaveCurrentSettings())
					return;
				// A hosted pane has no dialog to close, so it only saves and refreshes its hint.
				if (hosted)
				{
					UpdateRenameHint();
					return;
				}

				DialogResult = true;
				return;
			}

			if (!ValidateOptions())
				return;

			// Trimmed values are written back so every check below and BuildEntry see the same
			// text.
			sourceFolderBox.Text = sourceFolderBox.Text.Trim();
			outputFolderBox.Text = outputFolderBox.Text.Trim();

			List<Control> requiredFields = new List<Control> { actionTypeBox, targetTypeBox };
			if (!IsSaveBesideSource())
				requiredFields.Add(outputFolderBox);
			if (!fixedSource)
				requiredFields.Add(sourceFolderBox);
			// Each field's automation name serves as its label in the empty-field message.
			if (FindEmptyField(requiredFields.ToArray()))
				return;

			// Create the destination, if it does not exist
			try
			{
				// A failed creation is only reported; the existence check below then blocks the
				// close.
				if (!IsSaveBesideSource() && !System.IO.Directory.Exists(outputFolderBox.Text))
					System.IO.Directory.CreateDirectory(outputFolderBox.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908032), [outputFolderBox.Text, ex.Message]), Title);
			}

			// Check that the source and destination folders exist
			List<string> folders = new List<string>();
			if (!fixedSource)
				folders.Add(sourceFolderBox.Text);
			if (!IsSaveBesideSource())
				folders.Add(outputFolderBox.Text);
			if (!CheckFoldersExist(folders.ToArray()))
				return;

			// Saving beside the source needs a target format other than the source format
			if (!fixedSource && IsSaveBesideSource() && MatchesFormat(GetSelected(actionTypeBox), GetSelected(targetTypeBox)))
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.Translate(StringResources.Lookup(2038908064)), Localizer.Translate(StringResources.Lookup(2038908104)), MessageBoxButton.OK, MessageBoxImage.Hand);
				SelectActionByTag(StringResources.Lookup(2038907895));
				return;
			}

			// Destination folder must differ from the source folder
			if (!fixedSource && !IsSaveBesideSource() && string.Equals(sourceFolderBox.Text.Trim().TrimEnd('\\'), outputFolderBox.Text.Trim().TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
			{
				MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908138), [Localizer.Translate(StringResources.Lookup(2038908178)), Localizer.Translate(StringResources.Lookup(2038908212))]), Localizer.Translate(StringResources.Lookup(2038908104)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			DialogResult = true;
		}

		bool CheckFoldersExist(string[] folders)
		{
			foreach (string folder in folders)
			{
				if (System.IO.Directory.Exists(folder))
					continue;
				string reason = string.Empty;

				try
				{
					// Only used to get the exception text for why the folder is not reachable; if
					// it does not throw, the plain not-found message is used.
					System.IO.Directory.GetCreationTime(folder);
				}
				catch (Exception ex)
				{
					reason = ex.Message;
				}

				string message = string.IsNullOrWhiteSpace(reason) ? Localizer.FormatText(StringResources.Lookup(2038908275), [folder]) : Localizer.FormatText(StringResources.Lookup(2038908242), [folder, reason]);
				MessageBox.Show(GetOwnerWindow(), message, Localizer.Translate(StringResources.Lookup(2038908310)), MessageBoxButton.OK, MessageBoxImage.Hand);
				// Stops at the first missing folder, so only one message is shown.
				return false;
			}

			return true;
		}

		bool FindEmptyField(Control[] fields)
		{
			foreach (Control field in fields)
			{
				// Every field must be a TextBox or a ComboBox; any other control fails the cast.
				string value = field is TextBox ? ((TextBox) field).Text : GetSelected((ComboBox) field);
				if (string.IsNullOrWhiteSpace(value))
				{
					MessageBox.Show(GetOwnerWindow(), Localizer.FormatText(StringResources.Lookup(2038908346), [AutomationProperties.GetName(field)]), Localizer.Translate(StringResources.Lookup(2038908016)), MessageBoxButton.OK, MessageBoxImage.Hand);
					field.Focus();
					return true;
				}
			}

			return false;
		}

		private System.Windows.Media.ImageSource ThemedIcon(IconName icon, string brushKey) {
			return IconFactory.Create(icon, ((System.Windows.Media.Brush)(this.FindResource(brushKey))), true);
		}
		
		private void OnFormatsChanged(object sender, System.EventArgs e)
		{
			this.UpdateResetButton();
			this.UpdateOutputOptions();
		}
		
		private void OnClearFormatsClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ResetFormats();
		}
		
		private void OnApplyClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Asks with the name from the box, or the profile's current name when the box is
			// blank.
			if ((System.Windows.MessageBox.Show(this, Localizer.FormatText(StringResources.Lookup(2038908387), new object[] {
									nameTextBox.Text.Trim().Length > 0 ? nameTextBox.Text.Trim() : editedProfile.Name}), Title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)) {
				return;
			}
			
			// Closes with a true result without running ApplyToProfile, so GetProfile stays null;
			// callers tell this close apart through IsEditing.
			this.SetEditing(true);
			
			this.DialogResult = true;
		}
		
		private void OnResetClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ResetToDefaults();
		}
		
		private bool IsKnownFormat(string format) {
			return knownFormats.Contains(format, System.StringComparer.OrdinalIgnoreCase);
		}
		
		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ClampPlacement();
		}
		
		private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			this.UpdateLayoutChrome();
		}
		
		private void OnLayoutToggleClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.StoreLayoutChoice(true);
		}
		
		private void OnProfileBarAction(object sender, System.EventArgs e)
		{
			this.StoreLayoutChoice(false);
		}
		
		private void OnBrowseSourceClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.BrowseFolder(sourceFolderBox, Localizer.Translate(StringResources.Lookup(2038909445)));
		}
		
		private void OnBrowseOutputClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.BrowseFolder(outputFolderBox, Localizer.Translate(StringResources.Lookup(2038909478)));
		}
		
		private void OnBrowseAfterClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.BrowseFolder(afterFolderBox, Localizer.Translate(StringResources.Lookup(2038909514)));
		}
		
		private void OnKeepOriginalChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			lastAfterOption = keepOriginalRadio;
		}
		
		private void OnMoveOriginalChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ConfirmAfterOption(moveOriginalRadio, Localizer.Translate(StringResources.Lookup(2038909550)));
		}
		
		private void OnCopyToFolderChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.ConfirmAfterOption(copyToFolderRadio, Localizer.Translate(StringResources.Lookup(2038909586)));
		}
		
		private void OnCopyToFolderShown(object sender, System.Windows.RoutedEventArgs e)
		{
			SetShown(copyFolderDock, true);
		}
		
		private void OnCopyToFolderHidden(object sender, System.Windows.RoutedEventArgs e)
		{
			SetShown(copyFolderDock, false);
		}
		
		private void OnEncryptChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			SetShown(encryptGrid, true);
		}
		
		private void OnEncryptUnchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			SetShown(encryptGrid, false);
		}
		
		private void OnAnyInputChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			// The refresh runs at Background priority, after the change has been applied to the
			// control.
			this.Dispatcher.BeginInvoke(new System.Action(this.RefreshAfterInput), System.Windows.Threading.DispatcherPriority.Background);
		}
		
		/// <summary>
		/// Each refresh re-derives the settings button, output options, reset button and action
		/// items from the current controls.
		/// </summary>
		private void RefreshAfterInput()
		{
			this.UpdateSettingsButtons();
			this.UpdateOutputOptions();
			this.UpdateResetButton();
			this.UpdateActionItems();
		}
		
		private void OnCancelRenameClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.CancelRename();
		}
		
		private void OnHostedInputChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new System.Action(this.RefreshHostedState), System.Windows.Threading.DispatcherPriority.Background);
		}
		
		/// <summary>
		/// A hosted pane refreshes only its rename hint and settings button.
		/// </summary>
		private void RefreshHostedState()
		{
			this.UpdateRenameHint();
			this.UpdateSettingsButtons();
		}
		
		private void OnActionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.ShowSelectedPage();
		}
		
		private System.Windows.Media.ImageSource TintedIcon(IconName icon, string brushKey) {
			return IconFactory.Create(icon, ((System.Windows.Media.Brush)(this.FindResource(brushKey))), true);
		}
		
		private void PromptNewSettings()
		{
			// Setup mode starts a pending record named first and saved later; the other modes save
			// the pane under a new name at once.
			if (setupMode) {
				this.StartNewSettings();
				return;
			}
			
			this.SaveSettingsAs(true);
		}
		
		private void RestoreSettingsChoice()
		{
			// Reselects the record that was active before the cancelled change.
			this.FillSettingsChoices(activeSettingsName);
		}
		
		/// <summary>
		/// One row of settingsChoiceBox: a null Name is the conversion's own options, and IsAction
		/// marks the new-record action rather than a record.
		/// </summary>
		private sealed class SettingsChoice {
			
			public string Name;
			
			public string Caption;
			
			public bool IsAction;
			
			/// <summary>
			/// The combo box shows this caption for the row.
			/// </summary>
			public override string ToString() {
				return this.Caption;
			}
		}
	}
}
