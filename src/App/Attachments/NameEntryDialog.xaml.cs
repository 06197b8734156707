/*
 * Lets the user keep the default output name or type a custom one, and offers each existing name
 * as a button that fills the text box. The constructor copies the names, builds those buttons and
 * picks the starting radio button from hasFileName and currentName. On confirm, the typed name is
 * checked first, then compared with the existing names, with a Yes/No question before one is
 * reused. Only after both steps pass is the name stored and DialogResult set. Callers read the
 * result through GetEnteredName after the dialog closes, where null means the default name was
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObroTra.Conversions;

namespace App.Attachments
{
    public sealed partial class NameEntryDialog : Window
    {
        /// <summary>
        /// A copy of the constructor's list, so later conflict checks don't depend on the caller's
        /// collection.
        /// </summary>
        private readonly List<string> existingNames;
        private readonly string originalName;
        /// <summary>
        /// Stays null until a confirm succeeds, and is also null when the default radio button was
        /// chosen.
        /// </summary>
        private string selectedName;

        public NameEntryDialog(IList<string> names, string currentName, bool hasFileName)
        {
            IconFactory.Initialize();
            InitializeComponent();
            ThemeHelper.Apply(this);
            existingNames = names.ToList();
            originalName = currentName;
            Icon = IconFactory.GetWindowIcon();
            saveIcon.Source = IconFactory.Create(IconName.Save, Brushes.White, true);
            keyIcon.Source = IconFactory.Create(IconName.Key, (Brush)FindResource(StringResources.Lookup(2038929062)), true);
            nameTextBox.MaxLength = 60;
            foreach (string item in names)
            {
                Button nameButton = new Button
                {
                    Content = item,
                    Style = (Style)FindResource(StringResources.Lookup(2038938216)),
                    ToolTip = Localizer.Translate(StringResources.Lookup(2038938265))
                };
                // Each button captures its own item, so clicking it fills exactly that name and
                // switches to the custom radio button when that is enabled.
                nameButton.Click += delegate
                {
                    FillName(item);
                };
                namesPanel.Children.Add(nameButton);
            }
            namesPanel.Visibility = ((names.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
            nameTextBox.GotKeyboardFocus += OnNameTextBoxGotFocus;
            // Without a file name only the default choice is possible: the custom radio button is
            // disabled and the options grid is shown instead.
            if (!hasFileName)
            {
                customNameRadio.IsEnabled = false;
                optionsGrid.Visibility = Visibility.Visible;
                defaultNameRadio.IsChecked = true;
            }
            else if (currentName != null)
            {
                nameTextBox.Text = currentName;
                customNameRadio.IsChecked = true;
            }
            else
            {
                defaultNameRadio.IsChecked = true;
            }
            Loaded += OnLoaded;
            confirmButton.Click += OnConfirmClick;
        }

        public string GetEnteredName()
        {
            return selectedName;
        }

        private void SetSelectedName(string name)
        {
            selectedName = name;
        }

        private void FillName(string name)
        {
            nameTextBox.Text = name;
            if (customNameRadio.IsEnabled)
            {
                customNameRadio.IsChecked = true;
            }
            nameTextBox.Focus();
            nameTextBox.SelectAll();
        }

        internal string GetCheckedName()
        {
            if (defaultNameRadio.IsChecked.GetValueOrDefault())
            {
                return null;
            }
            // A non-null result is an error text that OnConfirmClick shows. The name is trimmed
            // before it is checked.
            return ConversionSettingsStore.CheckName(nameTextBox.Text.Trim());
        }

        internal string FindConflictingName()
        {
            if (defaultNameRadio.IsChecked.GetValueOrDefault())
            {
                return null;
            }
            string typedName = nameTextBox.Text.Trim();
            string conflict = existingNames.FirstOrDefault((string name) => string.Equals(name, typedName, StringComparison.OrdinalIgnoreCase));
            // A match with the name the dialog opened with is not a conflict, so keeping the
            // current name needs no confirmation. For example, with "Report" both existing and
            // original, typing " report " gives null.
            if (conflict == null || string.Equals(conflict, originalName, StringComparison.CurrentCultureIgnoreCase))
            {
                return null;
            }
            return conflict;
        }

        private void OnConfirmClick(object _, RoutedEventArgs __)
        {
            string error = GetCheckedName();
            if (error != null)
            {
                MessageBox.Show(this, error, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                nameTextBox.Focus();
                return;
            }
            string conflict = FindConflictingName();
            // Only a Yes answer lets the confirm continue. Any other answer returns focus to the
            // text box and leaves the dialog open.
            if (conflict != null && MessageBox.Show(this, Localizer.FormatText(StringResources.Lookup(2038938244), new object[] { conflict }), Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                nameTextBox.Focus();
                return;
            }
            SetSelectedName(defaultNameRadio.IsChecked.GetValueOrDefault() ? null : nameTextBox.Text.Trim());
            // Setting DialogResult closes a dialog opened with ShowDialog, and ShowDialog returns
            // true.
            DialogResult = true;
        }

        private void OnNameTextBoxGotFocus(object _, KeyboardFocusChangedEventArgs __)
        {
            // Guarded so that focusing the box can't select the custom radio button while it is
            // disabled for lack of a file name.
            if (customNameRadio.IsEnabled)
            {
                customNameRadio.IsChecked = true;
            }
        }

        private void OnLoaded(object _, RoutedEventArgs __)
        {
            if (customNameRadio.IsChecked.GetValueOrDefault())
            {
                nameTextBox.Focus();
                nameTextBox.SelectAll();
            }
            else
            {
                defaultNameRadio.Focus();
            }
        }
    }
}
