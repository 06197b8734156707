/*
 * Window mode: only one process owns the window. A later launch forwards its request through
 * ConvertRequestChannel and exits once the primary accepts it.
 */
using System;
using System.Windows.Forms;
using System.Windows.Threading;
using App.Attachments;

internal static partial class Startup
{
    static partial void RunWindow(string[] args)
    {
        var context = new StartupContext();
        ConversionOptions options;
        ObroTra.Diagnostics.BugReports.CatchUnhandledErrors();
        options = ConversionOptions.FromArguments(args);
        bool claimed = ObroTra.ShellIntegration.ConvertRequestChannel.ClaimPrimary();
        // Secondary conversion launches hand their already-expanded items to the primary
        // session.  Only if no primary answers does this process become the window owner.
        if (!claimed && ObroTra.ShellIntegration.ConvertRequestChannel.TrySend(options != null ? options.ToArguments() : new[] { StringResources.Lookup(2038935324) })) return;
        // Visual styles and the text rendering default must be set before any Windows Forms
        // control is created.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        IconFactory.Initialize();
        ObroTra.Diagnostics.BugReports.CatchWindowErrors(System.Windows.Application.Current);
        // The window is told whether this process holds the primary claim and whether it was
        // started with a request.
        context.Window = new MainWindow(claimed, options != null);
        if (options != null) context.Window.EnqueueRequest(options);
        context.Window.ShowMainWindow();
        // Queued at ApplicationIdle, so it runs only once Run has started the loop and the
        // dispatcher has no other pending work.
        context.Window.Dispatcher.BeginInvoke(new Action(context.OfferCrashReport), DispatcherPriority.ApplicationIdle);
        System.Windows.Application.Current.Run();
    }

    private sealed partial class StartupContext
    {
        public MainWindow Window;

        /// <summary>
        /// Once the main screen is ready, a crash of the last run is offered for a report.
        /// </summary>
        public void OfferCrashReport()
        {
            ObroTra.Diagnostics.BugReports.OfferAfterCrash(Window);
        }
    }
}
