/*
 * Entry point that picks a mode from the command line: register or remove the Explorer context
 * menu, run the command-line converter, or open the conversion window. In window mode only one
 * process owns the window. A later launch forwards its request through ConvertRequestChannel and
 * exits once the primary accepts it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ObroTra.ShellIntegration;
using log4net.Config;

internal static partial class Startup
{
    [STAThread]
    private static void Main(string[] args)
    {
        // The saved language is applied before any mode runs.
        Localizer.SetLanguage(Localizer.GetSavedLanguage());
        if (args.Length == 1 && ConversionOptions.IsSwitchMatch(args[0], StringResources.Lookup(2038937555)))
        {
            var settings = ExplorerMenuSettings.Load();
            // Registration happens only when the saved settings enable it. The preset prompt is
            // requested only if AskPreset is on and at least one saved preset name exists.
            if (settings.Enabled) ExplorerContextMenu.Register(Application.ExecutablePath, settings, settings.AskPreset && new ObroTra.Conversions.ConversionSettingsStore(null).GetNames().Count > 0);
            return;
        }
        if (args.Length == 1 && ConversionOptions.IsSwitchMatch(args[0], StringResources.Lookup(2038937596))) { ExplorerContextMenu.Unregister(); return; }
        // Every argument after the switch goes to the command-line runner, and its return value
        // becomes the process exit code.
        if (args.Length >= 1 && ConversionOptions.IsSwitchMatch(args[0], StringResources.Lookup(2038937575))) { Environment.ExitCode = Program.RunCli(args.Skip(1).ToArray()); return; }
        RunWindow(args);
    }

    /// <summary>
    /// Window mode, in Startup.Window.cs: Mono, which has no WPF, runs the other modes without it.
    /// </summary>
    static partial void RunWindow(string[] args);

    /// <summary>
    /// log4net is configured only when the named file sits beside the executable; otherwise logging
    /// stays unconfigured.
    /// </summary>
    public static void ConfigureLogging()
    {
        var file = new System.IO.FileInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), StringResources.Lookup(2038936602)));
        if (file.Exists) XmlConfigurator.Configure(file);
    }
}
