/*
 * Sets up the last line of defence against errors. CatchUnhandledErrors and CatchWindowErrors hook
 * the Windows Forms, app-domain, task and WPF dispatcher events and hand each exception to Catch.
 * ShowError takes a screenshot, asks the user and opens the report window through Show, while the
 * reporting flag keeps a second error from nesting another report inside the first. RememberCrash
 * writes a crash that ends the program to a file under local application data. On the next start
 * TakeLastCrash reads and deletes that file, so OfferAfterCrash offers each crash only once.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Microsoft.Win32;

namespace ObroTra.Diagnostics
{
    /// <summary>
    /// Catches exceptions that would otherwise kill the whole program, keeps them in the log, and gives the
    /// user a way to send the report to the maker. Per-file steps already catch their own errors; this backstops
    /// the general design.
    /// </summary>
    public static partial class BugReports
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BugReports));
        /// <summary>
        /// True only while ShowError is running; it is checked at the start, so an error raised
        /// from the message box or the report window is logged but not shown again.
        /// </summary>
        private static bool reporting;
        internal static string CrashLogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Constants.AppName, "lastcrash.txt");

        public static void CatchUnhandledErrors()
        {
            try
            {
                // This must run before any Windows Forms control exists; otherwise it throws the
                // InvalidOperationException caught below.
                System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
                System.Windows.Forms.Application.ThreadException += (s, e) => Catch(e.Exception);
            }
            catch (InvalidOperationException expected)
            {
                // The WPF shell owns its own loop, so this simply does not apply there.
                log.Warn("Windows Forms did not take over the exception handling.", expected);
            }

            // ExceptionObject is not always an Exception; anything else reaches Catch as null.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Catch(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                Catch(e.Exception);
                // Marks the exception as observed, so the runtime's policy for unobserved task
                // exceptions does not act on it a second time.
                e.SetObserved();
            };
        }

        /// <summary>Anything that goes wrong on a screen too.</summary>
        public static void CatchWindowErrors(System.Windows.Application application)
        {
            application.DispatcherUnhandledException += (s, e) =>
            {
                Catch(e.Exception);
                // Marking the error as handled keeps the dispatcher running, so the program
                // survives an error raised on a screen.
                e.Handled = true;
            };
        }

        /// <summary>
        /// The one sink of the hooks above: an error on a screen is shown at once; any other error
        /// ends the program, so it is kept for the next start.
        /// </summary>
        private static void Catch(Exception exception)
        {
            if (exception == null) return;
            System.Windows.Application application = System.Windows.Application.Current;
            if (application != null && application.Dispatcher.CheckAccess()) ShowError(application.MainWindow, exception);
            else RememberCrash(exception);
        }

        /// <summary>Explicit, so an error the code already catches can be reported too.</summary>
        public static void ShowError(Window owner, Exception exception)
        {
            log.Error("The user asked for this error message", exception);
            if (reporting) return;  // an error while reporting an error must not start another report.

            reporting = true;
            try
            {
                // The screenshot is taken before the message box opens, so the picture shows the
                // window as it was and not the question on top of it.
                byte[] screenshot = Capture(owner);
                string prompt = Localizer.FormatText("The message was: {0}\r\nReport the problem now?",
                    new object[] { exception.Message });

                // The box is tied to the owner only when that window is on screen; otherwise it is
                // shown on its own.
                MessageBoxResult answer = owner != null && owner.IsVisible
                    ? MessageBox.Show(owner, prompt, Constants.AppName, MessageBoxButton.YesNo,
                        MessageBoxImage.Error, MessageBoxResult.Yes)
                    : MessageBox.Show(prompt, Constants.AppName, MessageBoxButton.YesNo,
                        MessageBoxImage.Error, MessageBoxResult.Yes);

                if (answer == MessageBoxResult.Yes) Show(owner, "ui", exception.ToString(), screenshot);
            }
            catch (Exception ex)
            {
                // The error screen itself must never be the thing that crashes.
                log.Error("The problem report itself failed", ex);
            }
            finally
            {
                reporting = false;
            }
        }

        /// <summary>
        /// After a crash. The program has restarted by then, so the report is offered when the main screen is
        /// ready, together with the message that was kept when it happened.
        /// </summary>
        public static void OfferAfterCrash(Window owner)
        {
            // TakeLastCrash deletes the file as it reads it, so answering No also drops the report
            // and it is not offered again.
            string last = TakeLastCrash();
            if (last == null) return;

            MessageBoxResult answer = MessageBox.Show(owner,
                Localizer.Translate("The program had stopped last time"),
                Constants.AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (answer == MessageBoxResult.Yes) Show(owner, "crash", last, null);
        }

        public static void RememberCrash(Exception exception)
        {
            log.Fatal("The program could not continue", exception);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CrashLogPath));
                // The file holds the local time in Constants.DateTimeFormate on its first line,
                // followed by the full exception text with its stack trace. An earlier crash file
                // is overwritten, and any failure to write is swallowed, so recording a crash
                // cannot raise a new error.
                File.WriteAllText(CrashLogPath, DateTime.Now.ToString(Constants.DateTimeFormate) +
                    Environment.NewLine + exception);
            }
            catch (Exception)
            {
            }
        }

        public static string TakeLastCrash()
        {
            // Any failure to read or delete gives null, the same as no crash, so a locked file
            // only means there is no offer this time.
            try
            {
                if (!File.Exists(CrashLogPath)) return null;

                string text = File.ReadAllText(CrashLogPath);
                File.Delete(CrashLogPath);
                return text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the window. It uses its own window so the message can be read, typed and sent as one piece.
        /// </summary>
        /// <param name="owner">The window the user is looking at, so the report opens against it.</param>
        /// <param name="source">Which part of the program was showing.</param>
        /// <param name="context">The error and where it came from, if there is one.</param>
        /// <param name="screenshot">An already taken screen photo, or null to take one here.</param>
        public static void Show(Window owner, string source, string context = null, byte[] screenshot = null)
        {
            try
            {
                App.Attachments.AttachmentDialog window = new App.Attachments.AttachmentDialog(source, context, screenshot);
                if (owner != null && owner.IsVisible) window.Owner = owner;
                else window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // ShowDialog blocks until the report window is closed.
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // If even this fails, say so rather than failing silently.
                log.Error("The problem report window could not be shown", ex);
                // This fallback box has no owner, so it needs nothing from the window that just
                // failed.
                MessageBox.Show(Localizer.FormatText(
                        "The problem report window could not be shown. The report was not sent.\r\n{0}\r\n{1}",
                        new object[] { ex.Message, "You can also report it through the mail program." }),
                    Localizer.Translate("A PROBLEM OCCURRED"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>Grab of what is on the screen, in case the user wants to show where it goes wrong.</summary>
        public static byte[] Capture(Window window)
        {
            try
            {
                // With no window given, the main window is used; a hidden window, or one less than
                // a pixel wide, gives null because there would be nothing to draw.
                window = window ?? System.Windows.Application.Current?.MainWindow;
                if (window == null || !window.IsVisible || window.ActualWidth < 1) return null;

                FrameworkElement content = window.Content as FrameworkElement;
                if (content == null) return null;

                // The bitmap is sized in device pixels: content of 800 by 600 at 150 percent
                // scaling becomes 1200 by 900. The DPI passed along lets drawing stay in
                // device-independent units.
                DpiScale scale = VisualTreeHelper.GetDpi(content);
                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    (int)Math.Ceiling(content.ActualWidth * scale.DpiScaleX),
                    (int)Math.Ceiling(content.ActualHeight * scale.DpiScaleY),
                    scale.PixelsPerInchX, scale.PixelsPerInchY, PixelFormats.Pbgra32);

                DrawingVisual backdrop = new DrawingVisual();
                using (DrawingContext paint = backdrop.RenderOpen())
                {
                    // The window background may be a transparent brush theme; a picture with a hole is no use.
                    paint.DrawRectangle(window.Background ?? Brushes.White, null,
                        new Rect(0, 0, content.ActualWidth, content.ActualHeight));
                }

                // The backdrop is rendered first and the content over it, both into the same
                // bitmap.
                bitmap.Render(backdrop);
                bitmap.Render(content);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    // The result is the PNG file as bytes, ready to attach.
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // This is logged only as information; the missing picture comes back as null and
                // the report goes on without it.
                log.Info("The screenshot for the problem report could not be taken: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The first visible window, or else the main window.
        /// </summary>
        private static Window OwnerOnScreen()
        {
            System.Windows.Application application = System.Windows.Application.Current;
            if (application == null) return null;

            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsVisible) ?? application.MainWindow;
        }
    }
}
