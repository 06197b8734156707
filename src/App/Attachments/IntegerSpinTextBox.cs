/*
 * A TextBox that holds an int kept between Minimum and Maximum. The Up/Down keys and the mouse
 * wheel (while focused) change it by Step. Typed text is parsed back in Revalidate, which runs
 * when focus is lost and before every step. If the text can't be parsed, it is rewritten from the
 * last good value held in current.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Attachments
{
    /// <summary>
    /// Numeric TextBox: arrow keys and the mouse wheel while focused,
    /// limited to Min..Max and revalidated when focus is lost.
    /// </summary>
    public sealed class IntegerSpinTextBox : TextBox
    {
        private int current;
        private int minimum;
        private int maximum = 100;
        private int step = 1;

        public IntegerSpinTextBox()
            : base()
        {
            // Points at the plain TextBox style, so this subclass looks like the other text boxes
            // instead of searching for a style keyed to its own type.
            this.SetResourceReference(FrameworkElement.StyleProperty, typeof(System.Windows.Controls.TextBox));
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
            // The first Revalidate can't parse this text, so it falls back to current (0), clamped
            // to the bounds.
            Text = "undefined";
            LostKeyboardFocus += OnLostKeyboardFocus;
            PreviewTextInput += (object _, System.Windows.Input.TextCompositionEventArgs ev) =>
            {
                // Rejects any typed input that contains a non-digit, including a minus sign, so
                // negative values only come from stepping or ApplyValue.
                ev.Handled = System.Text.RegularExpressions.Regex.IsMatch(ev.Text, "[^0-9]+");
            };
        }

        /// <summary>
        /// Changing a bound doesn't re-clamp the current value; the new bounds take effect on the
        /// next ApplyValue or Revalidate.
        /// </summary>
        public int Minimum { get { return minimum; } set { minimum = value; } }
        public int Maximum { get { return maximum; } set { maximum = value; } }
        public int Step { get { return step; } set { step = value; } }

        public int ReadValue()
        {
            // Revalidates first so text that was typed but not yet committed is included.
            Revalidate();
            return current;
        }

        public void ApplyValue(int value)
        {
            // Clamps to the bounds, e.g. with Minimum 0 and Maximum 100, 120 becomes 100 and -5
            // becomes 0.
            current = System.Math.Max(Minimum, System.Math.Min(Maximum, value));
            Text = current.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        private void Revalidate()
        {
            int parsed;
            if (int.TryParse(Text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out parsed))
            {
                ApplyValue(parsed);
            }
            else
            {
                ApplyValue(current);
            }
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs a)
        {
            base.OnPreviewKeyDown(a);
            if (a.Key == System.Windows.Input.Key.Up || a.Key == System.Windows.Input.Key.Down)
            {
                // Steps from the revalidated value, e.g. text "42" with Step 5 and Up gives 47,
                // capped at Maximum.
                ApplyValue(ReadValue() + (a.Key == System.Windows.Input.Key.Up ? Step : -Step));
                SelectAll();
                a.Handled = true;
            }
        }

        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs a)
        {
            base.OnMouseWheel(a);
            // Only reacts with keyboard focus, so scrolling a page over the box leaves the value
            // unchanged; each wheel event moves exactly one Step in the direction of Delta's sign.
            if (!IsKeyboardFocusWithin) return;
            ApplyValue(ReadValue() + (a.Delta > 0 ? Step : -Step));
            a.Handled = true;
        }

        private void OnLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            Revalidate();
        }
    }
}
