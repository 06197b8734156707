/*
 * Lets the user pick one target type for the given files and, optionally, a stored settings
 * profile. The constructor fills the profile list and splits the types available for the first
 * file's source type into radio buttons and a sorted, searchable list, then preselects a type. The
 * buttons and the list clear each other, so ToType reads a single choice. The OK handler loads the
 * profile from the store. Only if that succeeds does it remember the choices in static fields that
 * the next dialog in the process reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using ObroTra.Conversions;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.ShellIntegration;

namespace App.Attachments
{
    /// <summary>
    /// Interaction logic for ConvertDialog.xaml
    /// </summary>
    public sealed partial class ConvertDialog : System.Windows.Window
    {
        readonly ConversionSettingsStore _store;
        readonly string _fromType;
        readonly List<RadioButton> _quickTypeButtons = new List<RadioButton>();
        /// <summary>
        /// Static, so the choices outlive the dialog: keyed by source type, they are shared by
        /// every later ConvertDialog in the process.
        /// </summary>
        static Dictionary<string, string> _rememberedSelectionByFromType = new Dictionary<string, string>();
        static string _rememberedConversionName = null;
        /// <summary>
        /// Stays null until the OK handler finds the selected profile in the store.
        /// </summary>
        ConversionDetail _conversionDetail;

        public ConvertDialog(
            ConversionSettingsStore store,
            IList<string> filenames,
            bool offerStoredSettings,
            string initialConvertType = null)
        {
            IconFactory.Initialize();
            InitializeComponent();
            ThemeHelper.Apply(this);

            _store = store;

            // Set the icons
            Icon = IconFactory.GetWindowIcon();
            docIcon.Source = IconFactory.Create(IconName.DocumentArrowRight, Brushes.White, true);
            // Only the first file sets the icon and the source type, so filenames must hold at
            // least one entry.
            targetIcon.Source = FileIcons.GetIcon(Path.GetExtension(filenames[0]));

            // Set the descriptive texts
            headerText.Text = filenames.Count == 1 ?
                Localizer.FormatText(StringResources.Lookup(2038927454), new object[] { Path.GetFileName(filenames[0]) }) :
                Localizer.FormatText(StringResources.Lookup(2038927415), new object[] { filenames.Count });
            detailText.Text = filenames.Count == 1 ?
                Localizer.Translate(StringResources.Lookup(2038927476)) : // singular
                Localizer.Translate(StringResources.Lookup(2038927432)); // plural

            var userConversions = new List<string>();
            if (offerStoredSettings)
            {
                userConversions = store.GetNames();
            }
            // The fixed first entry always sits at index 0, so stored names begin at index 1.
            profileBox.Items.Add(StringResources.Lookup(2038905167));
            foreach (string userConversion in userConversions)
            {
                profileBox.Items.Add(userConversion);
            }
            int preferred =
                _rememberedConversionName == null ? -1 : profileBox.Items.IndexOf(_rememberedConversionName);
            // Example: with stored names A and B and B remembered, index 2 is chosen; with nothing
            // remembered, index 1 (A); with no stored names, index 0 and the box is disabled.
            profileBox.SelectedIndex = preferred >= 0 ? preferred : (userConversions.Count > 0 ? 1 : 0);
            profileBox.IsEnabled = userConversions.Count > 0;

            // Get the "from" type and make a list of conversion types.
            _fromType = DocConversionAction.GetDocConversionFromFilename(filenames[0]);
            List<string> pupularApplicableConversions = DocConversionAction.GetPossibleConversionTypesFor(_fromType).Distinct().ToList();
            // Quick types keep the order ConvertHereTypesFor gives them but are limited to types
            // available for the source type, and Distinct above keeps duplicates out.
            List<string> possibleConversionsFromQuickTypes = ExplorerContextMenu
                .ConvertHereTypesFor(_fromType)
                .Where(pupularApplicableConversions.Contains)
                .ToList();

            // Add the quick types and generate buttons for them.
            foreach (var quicktype in possibleConversionsFromQuickTypes)
            {
                RadioButton tyButton = new RadioButton
                {
                    Content = quicktype,
                    ContentTemplate = (DataTemplate)FindResource(StringResources.Lookup(2038927459)),
                    GroupName = StringResources.Lookup(2038927502),
                    Style = (Style)FindResource(StringResources.Lookup(2038927491))
                };
                tyButton.Checked += QuickTypeButtonSelected;
                _quickTypeButtons.Add(tyButton);
                radioPanel.Children.Add(tyButton);
            }
            // Example: available types pdf, docx and txt with quick type docx leave pdf and txt
            // for the list, sorted ignoring case.
            var remainingTypes = pupularApplicableConversions.Except(possibleConversionsFromQuickTypes).ToList();
            remainingTypes.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string thisType in remainingTypes)
            {
                otherTypesBox.Items.Add(thisType);
            }

            // Add the handler once the types are added
            otherTypesBox.SelectionChanged += OtherTypeCombo_SelectionChanged;
            otherTypesBox.Visibility = remainingTypes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            string preferredTyName;
            _rememberedSelectionByFromType.TryGetValue(_fromType, out var rememberedDocConversionName);
            // A null initial type becomes an empty string, so the Contains check simply fails; an
            // initial type that is not available is ignored in favor of the remembered type, then
            // the first quick type, then the first listed type.
            if (pupularApplicableConversions.Contains(initialConvertType ?? string.Empty))
            {
                preferredTyName = initialConvertType;
            }
            else
            {
                preferredTyName = rememberedDocConversionName
                                  ?? possibleConversionsFromQuickTypes.FirstOrDefault()
                                  ?? remainingTypes.FirstOrDefault();
            }

            setType(preferredTyName);
            // With no available types nothing is selected, the convert button is disabled and the
            // explanatory text is shown instead.
            convertButton.IsEnabled = pupularApplicableConversions.Count > 0;
            noConversionText.Visibility = pupularApplicableConversions.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            convertButton.Click += OKbutton_Click;
        }

        public string ToType
        {
            get
            {
                // A checked radio button wins over the list; with neither chosen the result is
                // null.
                var selectedTypeButton = _quickTypeButtons.FirstOrDefault(b => b.IsChecked == true);
                if (selectedTypeButton == null) return otherTypesBox.SelectedItem as string;
                else return (string)(selectedTypeButton.Content);
            }
        }

        public string GetSelectedProfile()
        {
            return profileBox.SelectedItem as string;
        }

        public ConversionDetail GetConversionDetail()
        {
            return _conversionDetail;
        }

        private void setConversionDetail(ConversionDetail conversionDetail)
        {
            _conversionDetail = conversionDetail;
        }

        private void setType(string preferredTypeName)
        {
            if (preferredTypeName == null)
            {
                return;
            }

            RadioButton preferredTypeButton = _quickTypeButtons.FirstOrDefault(typeControl => (string)(typeControl.Content) == preferredTypeName);
            if (preferredTypeButton != null)
            {
                preferredTypeButton.IsChecked = true;
            }
            else
            {
                // Setting SelectedItem raises OtherTypeCombo_SelectionChanged, which unchecks the
                // buttons; a name found in neither place leaves nothing selected.
                otherTypesBox.SelectedItem = otherTypesBox.Items.Contains(preferredTypeName) ? preferredTypeName : null;
            }
        }

        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            setConversionDetail(_store.Get(GetSelectedProfile()));
            // A missing profile shows a message and returns without setting DialogResult, so the
            // dialog stays open and nothing is remembered.
            if (GetConversionDetail() == null)
            {
                MessageBox.Show(this, Localizer.FormatText(StringResources.Lookup(2038927536), new object[] { GetSelectedProfile() }), Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Choices are remembered only here, after a successful load, so a cancelled dialog
            // leaves the earlier choices in place.
            _rememberedConversionName = GetSelectedProfile();
            _rememberedSelectionByFromType[_fromType] = ToType;
            DialogResult = true;
        }

        private void QuickTypeButtonSelected(object sender, RoutedEventArgs e)
        {
            otherTypesBox.SelectedIndex = -1;
        }

        private void OtherTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 comes from QuickTypeButtonSelected clearing the list; skipping it stops
            // that clearing from unchecking the button the user just checked.
            if (otherTypesBox.SelectedIndex >= 0)
            {
                foreach (var button in _quickTypeButtons)
                {
                    button.IsChecked = false;
                }
            }
        }
    }
}
