/*
 * Asks before an update is installed: Install downloads and checks the package with
 * UpdateDownloader and closes with the installer's path; Skip records the version as skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace App.Attachments
{
    /// <summary>
    /// A modal prompt for one pending update whose download runs on a worker thread while the
    /// window stays responsive. Progress callbacks are marshalled back through the dispatcher.
    /// Closing the window by any route cancels the token source that the download polls, and a
    /// successful run closes the dialog with true so the caller can then read GetInstallerPath.
    /// </summary>
    public sealed class InstallPrompt : Window
    {
        private readonly UpdateEntry pending;
        private readonly ProgressBar progress = new ProgressBar { Height = 8, Margin = new Thickness(0, 8, 0, 8), Visibility = Visibility.Collapsed };
        private readonly Button installButton = new Button { Content = Localizer.Translate("update.install"), IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
        /// <summary>
        /// Signalled by the Closed handler; the download sees it only through the polled
        /// IsCancellationRequested delegate.
        /// </summary>
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        /// <summary>
        /// Stays null unless DownloadAndExtract returns, so it is meaningful only after the dialog
        /// returned true.
        /// </summary>
        private string installerPath;

        public InstallPrompt(UpdateEntry pending)
        {
            this.pending = pending;
            Title = Localizer.Translate("app.title");
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            Button skipButton = new Button { Content = Localizer.Translate("update.skip"), Margin = new Thickness(0, 0, 6, 0) };
            Button cancelButton = new Button { Content = Localizer.Translate("Cancel"), IsCancel = true };
            installButton.Click += (sender, e) => Install();
            skipButton.Click += (sender, e) =>
            {
                UpdateService.GetSettings().SkippedVersion = pending.GetVersion().ToString();
                UpdateService.GetSettings().Save();
                DialogResult = false;
            };
            Closed += (sender, e) => cancel.Cancel();
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(installButton);
            buttons.Children.Add(skipButton);
            buttons.Children.Add(cancelButton);
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(new TextBlock { Text = Localizer.FormatText("update.available_fmt", new object[] { pending.FormatVersion() }), TextWrapping = TextWrapping.Wrap });
            content.Children.Add(progress);
            content.Children.Add(buttons);
            Content = content;
            ThemeHelper.Apply(this);
        }

        public string GetInstallerPath() => installerPath;

        private async void Install()
        {
            installButton.IsEnabled = false;
            progress.Visibility = Visibility.Visible;
            // Built on the UI thread before Task.Run, so the worker only receives the finished
            // string.
            string agent = DocumentLabel.CreateDefault().ToString();
            try
            {
                // The callback runs on the worker, hence BeginInvoke; for example done=50 and
                // total=200 give 25, and a total of 0 gives 0 instead of a division by zero.
                installerPath = await Task.Run(() => UpdateDownloader.DownloadAndExtract(pending, UpdateDownloader.GetDefaultDownloadPath(), agent,
                    (done, total) => Dispatcher.BeginInvoke(new Action(() => progress.Value = total > 0 ? done * 100.0 / total : 0)), () => cancel.IsCancellationRequested));
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // A window already closed means the failure came from the cancellation, so no
                // message is shown.
                if (!IsVisible)
                    return;
                MessageBox.Show(this, Localizer.FormatText("update.open_error", new object[] { ex.Message }), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Restores the idle state so the user can try Install again.
                installButton.IsEnabled = true;
                progress.Visibility = Visibility.Collapsed;
            }
        }
    }
}
