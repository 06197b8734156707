/*
 * The WPF application and its pictures: Initialize creates the Application with the theme
 * dictionary once; Create draws an IconName in a brush from the path data IconNameTable holds;
 * the program icon comes from the executable for the tray and the windows; ShowDialog opens a
 * dialog over an owner, or centred on the screen without one.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brush = System.Windows.Media.Brush;

internal static class IconFactory
{
    public static void Initialize()
    {
        if (Application.Current != null)
            return;
        new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/ObroTraConverter;component/Theme.xaml", UriKind.Relative) });
    }

    /// <summary>
    /// The icon at size 20; direct picks the table's second drawing of the name. A name the table
    /// lacks gives no picture.
    /// </summary>
    public static ImageSource Create(IconName name, Brush brush, bool direct)
    {
        string data;
        if (!IconNameTable.IconNames.TryGetValue(IconNameTable.ToIconKey(name, 20, direct), out data))
            return null;
        DrawingImage image = new DrawingImage(new GeometryDrawing(brush, null, Geometry.Parse(data)));
        image.Freeze();
        return image;
    }

    public static Icon CreateAppIcon() => Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);

    public static ImageSource FromIcon(Icon icon) => Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

    public static ImageSource GetWindowIcon() => FromIcon(CreateAppIcon());

    public static bool ShowDialog(Window dialog, Window owner)
    {
        dialog.Owner = owner;
        dialog.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        return dialog.ShowDialog() == true;
    }
}

/// <summary>
/// The dialogs take the theme's window colours.
/// </summary>
internal static class ThemeHelper
{
    public static void Apply(Window window)
    {
        window.SetResourceReference(Window.BackgroundProperty, "WindowBackground");
        window.SetResourceReference(Window.ForegroundProperty, "TextBrush");
    }
}

internal static class WindowPlacement
{
    /// <summary>
    /// Moves the window back inside the work area, its top left corner first.
    /// </summary>
    public static void ClampToWorkArea(Window window)
    {
        Rect area = SystemParameters.WorkArea;
        window.Left = Math.Max(area.Left, Math.Min(window.Left, area.Right - window.ActualWidth));
        window.Top = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - window.ActualHeight));
    }
}
