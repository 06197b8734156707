/*
 * Turns the text in NameBox, a list of attachment paths and the option checkboxes into a report
 * archive, then delivers it through the desktop mail client, a mailto link or a saved copy on
 * disk. BuildOptions takes a snapshot of the controls into a CipherOptions, PrepareFileAsync
 * builds the archive on a worker thread, and Send_Click or SaveAs_Click decides where the result
 * goes. The files field and FileList.Items are parallel lists, so every add or remove touches both
 * at the same index. SetBusy and UpdateSendState apply the same rule for enabling the Send button.
 */
using ObroTra.Diagnostics;
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Attachments
{
    /// <summary>
    /// "Send Mail":
    /// - attaches pasted content (Ctrl+V of an image / files / [Paste from clipboard])
    /// - MAPI send fails → copies to the Desktop, opens Explorer, mailto
    /// - large files (>20 MB) → copies to the Desktop, opens Explorer, pastes the body into mailto
    /// </summary>
    public sealed partial class AttachmentDialog : Window
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AttachmentDialog));
        /// <summary>
        /// Full paths of the attachments, index-aligned with the file names shown in FileList.Items
        /// and compared case-insensitively when adding.
        /// </summary>
        private readonly System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
        private readonly string pageTitle;
        private readonly string format;
        /// <summary>
        /// Optional bytes handed in by the caller; when null the attach checkbox stays hidden,
        /// otherwise OpenSample_Click writes them out and BuildOptions includes them if the box is
        /// ticked.
        /// </summary>
        private readonly byte[] output;

        public AttachmentDialog(string format, string pageTitle = null, byte[] output = null)
        {
            // Runs before GetWindowIcon below, which reads from the same factory.
            IconFactory.Initialize();
            InitializeComponent();
            ThemeHelper.Apply(this);
            Icon = IconFactory.GetWindowIcon();
            this.format = format;
            this.pageTitle = pageTitle;
            this.output = output;
            TitleText.Text = Localizer.FormatText("Mail by {0}", new object[] { StringResources.Lookup(2038899093) });
            if (pageTitle != null)
            {
                DetailsPanel.Visibility = Visibility.Visible;
                ExistingPathBox.Text = pageTitle;
                if (format == StringResources.Lookup(2038900400))
                    DetailsText.Text = Localizer.Translate("Upload file and attach to Mail");
            }
            // The attach option only makes sense when there are bytes to attach.
            AttachCheckBox.Visibility = output != null ? Visibility.Visible : Visibility.Collapsed;
            PreviewKeyDown += Window_PreviewKeyDown;
            UpdateSendState();
            // Clamped once now and again on Loaded, because with SizeToContent the final height is
            // only known after layout.
            WindowPlacement.ClampToWorkArea(this);
            Loaded += delegate (object _, RoutedEventArgs __) { WindowPlacement.ClampToWorkArea(this); NameBox.Focus(); };
        }

        private void NameBox_TextChanged(object sender, TextChangedEventArgs e) { UpdateSendState(); }
        private void UpdateSendState()
        {
            // Sending is allowed when NameBox has non-whitespace text, or always when a pageTitle
            // was given; SetBusy repeats this rule.
            bool can = NameBox.Text.Trim().Length > 0 || pageTitle != null;
            SaveButton.IsEnabled = can;
            StatusText.Text = can ? string.Empty : Localizer.Translate("At least one recipient is required");
        }

        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true, Title = Localizer.Translate("Attach files") };
            if (dialog.ShowDialog(this) == true) AddFiles(dialog.FileNames);
        }
        private void AddFiles(System.Collections.Generic.IEnumerable<string> paths)
        {
            // The filter is evaluated lazily while files grows, so a path repeated within the same
            // batch is also skipped, e.g. adding "A.txt" and "a.TXT" together keeps only the
            // first.
            foreach (string f in paths.Where(p => !files.Contains(p, StringComparer.OrdinalIgnoreCase)))
            {
                files.Add(f);
                FileList.Items.Add(new ListBoxItem { Content = Path.GetFileName(f) });
            }
        }

        private void Paste_Click(object sender, RoutedEventArgs e) { PasteClipboard(); }
        private void PasteClipboard()
        {
            try
            {
                // A file drop list takes priority over an image, and only paths that still exist
                // are added.
                if (System.Windows.Clipboard.ContainsFileDropList())
                {
                    AddFiles(System.Windows.Clipboard.GetFileDropList().Cast<string>().Where(File.Exists));
                    return;
                }
                BitmapSource image = System.Windows.Clipboard.ContainsImage() ? System.Windows.Clipboard.GetImage() : null;
                if (image == null) { StatusText.Text = Localizer.Translate("Clipboard has no image nor files"); return; }
                System.IO.Directory.CreateDirectory(SupportBundle.GetTempFolderPath());
                // The timestamp has one-second resolution, so the suffix count+1 keeps two pastes
                // in the same second from overwriting each other.
                string path = Path.Combine(SupportBundle.GetTempFolderPath(), "PastedImage_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + (files.Count + 1) + ".png");
                using (FileStream stream = File.Create(path))
                    new PngBitmapEncoder { Frames = { BitmapFrame.Create(image) } }.Save(stream);
                AddFiles(new[] { path });
            }
            catch (Exception ex) { StatusText.Text = Localizer.FormatText("Could not paste: {0}", new object[] { ex.Message }); }
        }

        private void RemoveSelected_Click(object sender, RoutedEventArgs e)
        {
            // Indices are removed highest first so that removing one entry doesn't shift the
            // positions of those still to be removed; files and FileList.Items stay aligned.
            foreach (int index in FileList.SelectedItems.Cast<object>().Select(x => FileList.Items.IndexOf(x)).OrderByDescending(i => i).ToList())
            {
                files.RemoveAt(index);
                FileList.Items.RemoveAt(index);
            }
        }

        private void OpenSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.IO.Directory.CreateDirectory(SupportBundle.GetTempFolderPath());
                string path = Path.Combine(SupportBundle.GetTempFolderPath(), "Screenshot.png");
                // Writes the screenshot (PNG bytes from BugReports.Capture) to a fixed temp name and
                // opens it with the shell's default program; any failure ends up in StatusText.
                File.WriteAllBytes(path, output);
                System.Diagnostics.Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex) { StatusText.Text = Localizer.FormatText("Could not open the sample: {0}", new object[] { ex.Message }); }
        }

        private void Website_Click(object sender, RoutedEventArgs e)
        {
            try { System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.ObroTra.com") { UseShellExecute = true }); }
            catch (Exception) { }
        }

        /// <summary>
        /// Every call creates a new report id through CreateReportId, so each send or save produces
        /// a new key name.
        /// </summary>
        private CipherOptions BuildOptions()
        {
            CipherOptions options = new CipherOptions();
            options.SetKeyName(SupportBundle.CreateReportId());
            options.SetSalt(NameBox.Text);
            options.SetHint(pageTitle);
            options.Source = format;
            options.SetRawBytes(AttachCheckBox.IsChecked.GetValueOrDefault() ? output : null);
            // Maps the combo position to a round count: 0→1, 1→3, 2→7, 3→int.MaxValue, 4→0; no
            // selection (-1) is treated as position 0.
            options.SetRounds(new int[] { 1, 3, 7, int.MaxValue, 0 }[Math.Max(0, FormatCombo.SelectedIndex)]);
            options.SetEnabled(OptionCheckBox.IsChecked.GetValueOrDefault());
            // Copies the current attachment paths, so later edits to the list don't change this
            // snapshot.
            options.GetEntries().AddRange(files);
            return options;
        }

        /// <summary>
        /// Returns the archive path, or null after logging and showing the error; callers must stop
        /// on null.
        /// </summary>
        private async Task<string> PrepareFileAsync(CipherOptions options, string label)
        {
            SetBusy(true, Localizer.Translate("Sending…"));
            // Stays null on success so the finally block clears the busy status text.
            string failure = null;
            try
            {
                // The diagnostic report is gathered on the UI thread before the archive work moves
                // to a worker thread.
                string report = options.IsEnabled() ? SupportBundle.BuildSupportReport() : null;
                return await Task.Run(() => SupportBundle.CreateReportArchive(options, label, options.GetEntries(), report));
            }
            catch (Exception ex)
            {
                logger.Error("Mail send failed", ex);
                failure = Localizer.FormatText("Mail send failed: {0}", new object[] { ex.Message });
                return null;
            }
            finally { SetBusy(false, failure); }
        }

        /// <summary>
        /// Files larger than 20 MiB skip the mail client. Smaller ones go through MapiMail, where
        /// Sent closes the dialog, Cancelled leaves it open, and any other result falls back to a
        /// desktop copy plus a mailto link.
        /// </summary>
        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            CipherOptions options = BuildOptions();
            string archive = await PrepareFileAsync(options, null);
            if (archive == null) return;
            long size = new FileInfo(archive).Length;
            string subject = StringResources.Lookup(2038899128) + options.GetKeyName();
            string body = SupportBundle.BuildReadme(options);
            // 20971520 = 20 × 1024 × 1024 bytes.
            if (size > 20971520L)
            {
                string copy = CopyToDesktop(archive);
                RevealInExplorer(copy);
                bool opened = OpenMailto(subject, body, Localizer.FormatText(StringResources.Lookup(2038899157), new object[] { Path.GetFileName(copy), FormatSize(size) }));
                // The closing message differs depending on whether the mailto link could be
                // started.
                CloseWithMessage(opened
                    ? Localizer.FormatText(StringResources.Lookup(2038899169), new object[] { FormatSize(size), copy })
                    : Localizer.FormatText(StringResources.Lookup(2038899195), new object[] { FormatSize(size), copy, StringResources.Lookup(2038899093) }));
                return;
            }
            SetBusy(true, Localizer.Translate(StringResources.Lookup(2038900232)));
            MailResult result;
            // The finally block re-enables the UI even if SendAsync throws.
            try
            {
                result = await MapiMail.SendAsync(StringResources.Lookup(2038899093), subject, body, new string[] { archive });
            }
            finally { SetBusy(false, null); }
            if (result == MailResult.Sent)
            {
                CloseWithMessage(Localizer.FormatText(StringResources.Lookup(2038900275), new object[] { options.GetKeyName() }));
                return;
            }
            // Only a cancel keeps the dialog open so the user can try again.
            if (result == MailResult.Cancelled)
            {
                StatusText.Text = Localizer.Translate(StringResources.Lookup(2038900258));
                return;
            }
            // Any result other than Sent or Cancelled takes the same route as a large file: copy
            // it to the desktop, show it in Explorer and open a mailto link naming the file.
            string fallback = CopyToDesktop(archive);
            RevealInExplorer(fallback);
            bool mailto = OpenMailto(subject, body, Localizer.FormatText(StringResources.Lookup(2038900304), new object[] { Path.GetFileName(fallback), Path.GetDirectoryName(fallback) }));
            CloseWithMessage(mailto
                ? Localizer.FormatText(StringResources.Lookup(2038900383), new object[] { fallback })
                : Localizer.FormatText(StringResources.Lookup(2038900342), new object[] { fallback, StringResources.Lookup(2038899093) }));
        }

        private async void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            CipherOptions options = BuildOptions();
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = Localizer.Translate("Save eml message");
            saveFileDialog.FileName = SupportBundle.WrapForDisplay(options.GetKeyName());
            saveFileDialog.Filter = Localizer.Translate("eml files (*.eml)|*.eml");
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The save dialog is shown before the archive is built, so a cancel costs no work.
            if (!saveFileDialog.ShowDialog(this).GetValueOrDefault())
                return;
            string tempo = await PrepareFileAsync(options, null);
            if (tempo == null) return;
            // Overwrites the target, since the user has already chosen that name in the save
            // dialog.
            try { File.Copy(tempo, saveFileDialog.FileName, true); }
            catch (Exception ex) { StatusText.Text = Localizer.FormatText("Failed to save the file {0}", new object[] { ex.Message }); return; }
            RevealInExplorer(saveFileDialog.FileName);
            CloseWithMessage(Localizer.FormatText(StringResources.Lookup(2038899045), new object[] { saveFileDialog.FileName, StringResources.Lookup(2038899093), options.GetKeyName() }));
        }

        private void CloseWithMessage(string message)
        {
            MessageBox.Show(this, message, Localizer.Translate(StringResources.Lookup(2038900689)), MessageBoxButton.OK, MessageBoxImage.Information);
            // Setting DialogResult closes a window that was opened with ShowDialog.
            DialogResult = true;
        }

        private void SetBusy(bool busy, string status)
        {
            SaveButton.IsEnabled = !busy && (NameBox.Text.Trim().Length > 0 || pageTitle != null);
            Cursor = busy ? Cursors.Wait : null;
            // While busy, a null status keeps the current text; when not busy, the text becomes
            // the status, or is cleared if the status is null.
            if (status != null || !busy)
                StatusText.Text = status ?? string.Empty;
        }

        private static string CopyToDesktop(string path)
        {
            try
            {
                string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileName(path));
                File.Copy(path, target, true);
                return target;
            }
            catch (Exception ex)
            {
                logger.Info(StringResources.Lookup(2038900673) + ex.Message);
                // Falls back to the original path so callers can still show and name a file that
                // exists.
                return path;
            }
        }

        /// <summary>
        /// Starts a process built from looked-up strings around the path; failures are ignored
        /// because this step is only a convenience.
        /// </summary>
        private static void RevealInExplorer(string path)
        {
            try
            {
                Process.Start(StringResources.Lookup(2038899725), StringResources.Lookup(2038899768) + path + StringResources.Lookup(2038899752));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a mailto URI from the subject, the note and the body, shortens it to roughly 2000
        /// characters, starts it through the shell and reports whether the start succeeded.
        /// </summary>
        private static bool OpenMailto(string subject, string body, string note)
        {
            string prefix = StringResources.Lookup(2038899744) + Uri.EscapeDataString(subject) + StringResources.Lookup(2038899831);
            // The text goes through two replacements with looked-up strings before it is escaped.
            string text = (note + StringResources.Lookup(2038899816) + body)
                .Replace(StringResources.Lookup(2038899809), StringResources.Lookup(2038899862))
                .Replace(StringResources.Lookup(2038899862), StringResources.Lookup(2038899809));
            string uri = prefix + Uri.EscapeDataString(text);
            // Each pass trims max(50, excess/3) characters, measured on the escaped URI. For
            // example, a 2600-character URI has an excess of 600 and loses 200 characters.
            // Trimming stops once the text is down to 200 characters, and no pass cuts below that.
            while (uri.Length > 2000 && text.Length > 200)
            {
                text = text.Substring(0, Math.Max(200, text.Length - Math.Max(50, (uri.Length - 2000) / 3)));
                // Dropping a trailing high surrogate keeps a surrogate pair from being split
                // before escaping.
                if (char.IsHighSurrogate(text[text.Length - 1]))
                    text = text.Substring(0, text.Length - 1);
                // The looked-up suffix is added only to the shortened text, never to the untrimmed
                // one.
                uri = prefix + Uri.EscapeDataString(text + StringResources.Lookup(2038899854));
            }
            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                logger.Info(StringResources.Lookup(2038899903) + ex.Message);
                return false;
            }
        }

        private static string FormatSize(long bytes)
        {
            // Converts bytes to MiB, for example 31457280 / 1048576.0 = 30, then formats the
            // number with a looked-up format string.
            return Localizer.FormatText(StringResources.Lookup(2038899922), new object[] { (bytes / 1048576.0).ToString(StringResources.Lookup(2038899966)) });
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only handled when the clipboard holds an image and NameBox doesn't have focus, so a
            // normal text paste into NameBox still works; Handled stops the default paste.
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && !NameBox.IsKeyboardFocusWithin && System.Windows.Clipboard.ContainsImage())
            {
                PasteClipboard();
                e.Handled = true;
            }
        }
    }
}
