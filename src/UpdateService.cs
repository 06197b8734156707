/*
 * The update controller behind the banner and the update settings: it keeps the saved
 * UpdateSettings, answers the update to install (the exact update of the last manifest) and the
 * latest known one (its first update), checks the manifest on a worker thread and reports every
 * change of that state to the StateChanged handlers.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObroTra.Updates;

public static class UpdateService
{
    private static UpdateSettings settings;
    private static EventHandler stateChanged;

    public sealed class ServiceState
    {
        public SemanticVersion CurrentVersion => SemanticVersion.FromAssembly(typeof(UpdateService).Assembly);

        /// <summary>
        /// Removes update downloads left over from earlier runs.
        /// </summary>
        public void DeleteStaleDownloads()
        {
            UpdateDownloader.DeleteStaleDirectories(UpdateDownloader.GetDefaultDownloadPath(), DateTime.Now);
        }
    }

    private static readonly ServiceState state = new ServiceState();

    public static ServiceState GetState() => state;

    public static UpdateSettings GetSettings()
    {
        return settings ?? (settings = UpdateSettings.Load(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.Lookup(2038909646))));
    }

    public static void AddStateChanged(EventHandler handler) => stateChanged += handler;

    /// <summary>
    /// Reports the saved state, so a cached update shows at once, then starts the automatic check
    /// when it is on and due.
    /// </summary>
    public static void Initialize()
    {
        OnStateChanged();
        if (UpdateChecker.IsCheckDue(GetSettings(), DateTime.UtcNow))
            CheckNow(null);
    }

    public static UpdateEntry GetPendingUpdate() => UpdateChecker.GetCachedUpdate(DocumentLabel.CreateDefault(), GetSettings());

    public static UpdateEntry GetLatestInfo() => UpdateChecker.GetCachedLatest(DocumentLabel.CreateDefault(), GetSettings());

    /// <summary>
    /// Turns the automatic check on or off.
    /// </summary>
    public static void SetAutoCheck(bool autoCheck)
    {
        GetSettings().Enabled = autoCheck;
        GetSettings().Save();
        OnStateChanged();
    }

    /// <summary>
    /// Checks the manifest on a worker thread; onDone runs on the caller's synchronization context.
    /// </summary>
    public static void CheckNow(Action<UpdateCheckResult> onDone)
    {
        DocumentLabel label = DocumentLabel.CreateDefault();
        TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
        Task.Run(() => UpdateChecker.CheckForUpdates(label, GetSettings(), null, DateTime.UtcNow)).ContinueWith(task =>
        {
            UpdateCheckResult result = task.IsFaulted ? new UpdateCheckResult { ErrorMessage = task.Exception.InnerException.Message } : task.Result;
            // The state goes first, so the text that onDone writes is what stays.
            OnStateChanged();
            onDone?.Invoke(result);
        }, scheduler);
    }

    /// <summary>
    /// Offers the skipped version again.
    /// </summary>
    public static void ClearSkippedVersion()
    {
        GetSettings().SkippedVersion = null;
        GetSettings().Save();
        OnStateChanged();
    }

    private static void OnStateChanged() => stateChanged?.Invoke(null, EventArgs.Empty);
}
