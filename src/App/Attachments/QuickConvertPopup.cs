/*
 * One floating drop window per enabled quick-convert profile: files dropped on one of its format
 * buttons go to the callbacks' OnConvertWithOptions with that format, a click on the name edits
 * the profile, and its context menu hands on the other callbacks. The window shows the saved
 * profile's colour, the progress of a run and its result.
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
        private QuickConvertProfile profile;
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
            nameText.MouseLeftButtonUp += (sender, e) => callbacks.OnProfileSelected?.Invoke(this.profile);
            ContextMenu = new ContextMenu();
            AddMenuItem("New quick-convert window", callbacks.OnClear);
            AddMenuItem("Show window", callbacks.OnStart);
            AddMenuItem("Turn off quick convert", callbacks.OnFinish);
            AddMenuItem("Reset", callbacks.OnReset);
            AddMenuItem("Remove", () => callbacks.OnProfileChanged?.Invoke(this.profile));
            StackPanel content = new StackPanel();
            content.Children.Add(nameText);
            content.Children.Add(formatPanel);
            content.Children.Add(progress);
            content.Children.Add(stateText);
            frame.Child = content;
            Content = frame;
            // A press on the name is left to its click, which DragMove would swallow.
            MouseLeftButtonDown += (sender, e) => { if (!nameText.IsMouseOver) DragMove(); };
            ApplyAppearance();
            CheckScreenPlacement();
        }

        private void AddMenuItem(string text, Action action)
        {
            MenuItem item = new MenuItem { Header = Localizer.Translate(text) };
            item.Click += (sender, e) => action?.Invoke();
            ContextMenu.Items.Add(item);
        }

        /// <summary>
        /// Name, colour and one drop button per format of the profile as it is saved now.
        /// </summary>
        public void ApplyAppearance()
        {
            profile = QuickConverts.All.FirstOrDefault(p => p.Id == profile.Id) ?? profile;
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

        /// <summary>
        /// value files of count are done.
        /// </summary>
        public void ShowProgress(double value, int count)
        {
            progress.Visibility = Visibility.Visible;
            progress.Maximum = Math.Max(count, 1);
            progress.Value = value;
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
