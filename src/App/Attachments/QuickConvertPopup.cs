/*
 * One floating drop window per enabled quick-convert profile: files dropped on one of its format
 * buttons go to the callbacks' OnConvertWithOptions with that format, a click on the name edits
 * the profile. The window shows the profile's colour, the progress of a run and its result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ObroTra.Conversions;

namespace App.Attachments
{
    public sealed class QuickConvertPopup : Window
    {
        private readonly QuickConvertProfile profile;
        private readonly ConvertCallbacks callbacks;
        private readonly int index;
        private readonly Border frame = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(8), BorderThickness = new Thickness(2) };
        private readonly TextBlock nameText = new TextBlock { FontWeight = FontWeights.SemiBold, Cursor = System.Windows.Input.Cursors.Hand };
        private readonly WrapPanel formatPanel = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        private readonly ProgressBar progress = new ProgressBar { Height = 6, Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed };
        private readonly TextBlock stateText = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };

        public QuickConvertPopup(QuickConvertProfile profile, ConvertCallbacks callbacks, int index)
        {
            this.profile = profile;
            this.callbacks = callbacks;
            this.index = index;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            nameText.MouseLeftButtonUp += (sender, e) => callbacks.OnProfileSelected?.Invoke(profile);
            StackPanel content = new StackPanel();
            content.Children.Add(nameText);
            content.Children.Add(formatPanel);
            content.Children.Add(progress);
            content.Children.Add(stateText);
            frame.Child = content;
            Content = frame;
            MouseLeftButtonDown += (sender, e) => DragMove();
            ApplyAppearance();
            CheckScreenPlacement();
        }

        /// <summary>
        /// Name, colour and one drop button per format of the profile.
        /// </summary>
        public void ApplyAppearance()
        {
            Title = nameText.Text = profile.Name;
            Brush colour = new SolidColorBrush((Color)ColorConverter.ConvertFromString(profile.Colour ?? "#0078D4"));
            frame.BorderBrush = colour;
            frame.SetResourceReference(Border.BackgroundProperty, "WindowBackground");
            formatPanel.Children.Clear();
            foreach (string format in profile.Formats)
            {
                Button button = new Button { Content = format.ToUpperInvariant(), Margin = new Thickness(0, 0, 4, 4), MinWidth = 48, MinHeight = 36, AllowDrop = true, Background = colour, Foreground = Brushes.White };
                button.Drop += (sender, e) => OnDropped(e, format);
                button.Click += (sender, e) => ShowDetails();
                formatPanel.Children.Add(button);
            }
        }

        private void OnDropped(DragEventArgs e, string format)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0)
                return;
            profile.LastFormat = format;
            callbacks.OnConvertWithOptions?.Invoke(profile, files, format, false);
        }

        /// <summary>
        /// New windows line up down the right edge of the work area; a window off every screen
        /// comes back to its place there.
        /// </summary>
        public void CheckScreenPlacement()
        {
            Rect area = SystemParameters.WorkArea;
            if (!double.IsNaN(Left) && area.Contains(new Point(Left, Top)))
                return;
            Left = area.Right - 220;
            Top = area.Top + 20 + index * 130;
        }

        public void ShowDetails()
        {
            Show();
            Activate();
            PlayPulse(1);
        }

        public void PlayPulse(int count)
        {
            frame.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.4, TimeSpan.FromMilliseconds(200)) { AutoReverse = true, RepeatBehavior = new RepeatBehavior(count) });
        }

        public void ShowProgress(double value, int count)
        {
            progress.Visibility = Visibility.Visible;
            progress.Value = value * 100;
            stateText.Text = Localizer.FormatText("{0}", count);
        }

        public void ShowState(bool remaining, bool failed)
        {
            progress.Visibility = Visibility.Collapsed;
            stateText.SetResourceReference(TextBlock.ForegroundProperty, failed ? "ErrorColor" : remaining ? "WarningColor" : "SuccessColor");
            stateText.Text = failed || remaining ? "!" : "\u2713";
        }

        public void HideProgress()
        {
            progress.Visibility = Visibility.Collapsed;
            stateText.Text = string.Empty;
        }
    }
}
