/*
 * Combo box whose drop-down holds a search box and a list filtered from the control's own Items.
 * Typed characters go into the search box, and each change refills the list as ranked by
 * SearchMatcher. Arrow, page, Home, End and Enter keys move through the list or pick from it. A
 * first character typed while the box is closed is held in typedFirst until the drop-down opens,
 * because opening resets the search text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObroTra.UIComponents
{
    public class SearchComboBox : ComboBox
    {
        TextBox search;
        ListBox list;
        TextBlock noMatch;
        /// <summary>
        /// Kept as a field so the same delegate instance can be removed when a template is applied
        /// again.
        /// </summary>
        readonly MouseButtonEventHandler listClicked;
        readonly SelectionChangedEventHandler listSelected;
        string typedFirst;

        public SearchComboBox()
        {
            listClicked = ListClicked;
            listSelected = (sender, e) => { };
            // Built-in text search is off so that typing feeds the search box instead of jumping
            // between items.
            IsTextSearchEnabled = false;
        }

        /// <summary>
        /// Empty until a template supplies the search box.
        /// </summary>
        public string SearchText => search?.Text ?? string.Empty;

        public override void OnApplyTemplate()
        {
            // Detaches from the previous template's list before the parts are looked up again, so
            // handlers do not pile up.
            if (list != null)
            {
                list.RemoveHandler(MouseLeftButtonUpEvent, listClicked);
                list.SelectionChanged -= listSelected;
            }

            base.OnApplyTemplate();

            search = GetTemplateChild("PART_Search") as TextBox;
            list = GetTemplateChild("PART_List") as ListBox;
            noMatch = GetTemplateChild("PART_NoMatch") as TextBlock;
            if (search != null)
            {
                search.Tag = Localizer.Translate(StringResources.Lookup(2038762935));
                AutomationProperties.SetName(search, Localizer.Translate(StringResources.Lookup(2038762935)));
            }
            if (noMatch != null)
            {
                noMatch.Text = Localizer.Translate(StringResources.Lookup(2038762912));
            }
            if (list != null)
            {
                // handledEventsToo is true so clicks still arrive after the list or its items have
                // marked the event handled.
                list.AddHandler(MouseLeftButtonUpEvent, listClicked, true);
                list.SelectionChanged += listSelected;
            }
        }

        protected override void OnDropDownOpened(System.EventArgs e)
        {
            base.OnDropDownOpened(e);
            if (search == null || list == null)
            {
                return;
            }

            // Example: typing "p" on a closed box opens it, and the search starts as "p" instead
            // of empty.
            search.Text = typedFirst ?? string.Empty;
            typedFirst = null;
            Fill();
        }

        protected override void OnDropDownClosed(System.EventArgs e)
        {
            base.OnDropDownClosed(e);
            if (search != null)
            {
                search.Text = string.Empty;
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // Control characters such as backspace go to the base class; backspace is handled in
            // OnPreviewKeyDown.
            if (search == null || list == null || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
            {
                base.OnTextInput(e);
                return;
            }

            e.Handled = true;
            if (IsDropDownOpen)
            {
                Type(search.Text + e.Text);
            }
            else
            {
                typedFirst = e.Text;
                IsDropDownOpen = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Keys pressed with Alt, and all keys while the drop-down is closed, are left to the
            // base class.
            if (IsDropDownOpen && search != null && list != null && (Keyboard.Modifiers & ModifierKeys.Alt) == 0)
            {
                var handled = true;
                switch (e.Key)
                {
                    case Key.Back:
                        if (search.Text.Length > 0)
                        {
                            // Ctrl+Backspace clears the search; plain Backspace removes the last
                            // character.
                            Type((Keyboard.Modifiers & ModifierKeys.Control) != 0 ? string.Empty : search.Text.Substring(0, search.Text.Length - 1));
                        }
                        break;
                    case Key.Down: Move(1); break;
                    case Key.Up: Move(-1); break;
                    // Key.Next and Key.Prior are Page Down and Page Up, which move eight items.
                    case Key.Next: Move(8); break;
                    case Key.Prior: Move(-8); break;
                    // Home and End move by the whole count and rely on Move to clamp it.
                    case Key.Home: Move(-list.Items.Count); break;
                    case Key.End: Move(list.Items.Count); break;
                    case Key.Return: Pick(list.SelectedItem); break;
                    default: handled = false; break;
                }

                if (handled)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        void Type(string text)
        {
            search.Text = text;
            Fill();
        }

        void Fill()
        {
            // Only the query is trimmed; the text in the box stays as typed.
            var query = search.Text.Trim();
            var items = SearchMatcher.FilterAndRank(Items.Cast<object>(), NameOf, query);
            list.ItemsSource = items;
            // With an empty query the current selection is kept while it is still listed.
            // Otherwise the first ranked item is selected, or nothing when no item matches.
            var selected = query.Length == 0 && SelectedItem != null && items.Contains(SelectedItem) ? SelectedItem : FirstElements.FirstOrDefault(items);
            list.SelectedItem = selected;
            if (selected != null)
            {
                list.ScrollIntoView(selected);
            }
            if (noMatch != null)
            {
                noMatch.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// String items are treated as file types and matched by their display name; null gives an
        /// empty name.
        /// </summary>
        static string NameOf(object item) => item is string type ? FileTypeNameConverter.NameOf(type) : item?.ToString() ?? string.Empty;

        void Move(int by)
        {
            if (list.Items.Count == 0)
            {
                return;
            }

            // Clamps into range. Example: with 3 items at index 1, Move(8) gives min(2, 9) = 2;
            // with nothing selected (-1), Move(1) gives 0.
            list.SelectedIndex = System.Math.Max(0, System.Math.Min(list.Items.Count - 1, list.SelectedIndex + by));
            list.ScrollIntoView(list.SelectedItem);
        }

        void ListClicked(object sender, MouseButtonEventArgs e)
        {
            // Maps the click source to the item container that holds it, so clicks outside any
            // item pick nothing.
            if (list.ContainerFromElement(e.OriginalSource as DependencyObject) is ListBoxItem clicked)
            {
                Pick(list.ItemContainerGenerator.ItemFromContainer(clicked));
            }
        }

        void Pick(object item)
        {
            // ItemFromContainer can return DependencyProperty.UnsetValue, which must not become
            // the selection; the drop-down closes either way.
            if (item != null && item != DependencyProperty.UnsetValue)
            {
                SelectedItem = item;
            }
            IsDropDownOpen = false;
        }
    }
}
