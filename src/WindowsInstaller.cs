/*
 * Declares bindings to the msi.dll functions MsiGetProductInfo and MsiEnumProducts, plus a logger,
 * a cached date that starts at DateTime.MinValue, and a lock object.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public sealed class WindowsInstaller
{
    [DllImport("msi.dll", EntryPoint = "MsiGetProductInfo", CharSet = CharSet.Unicode)]
    private static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder value, ref int length);

    [DllImport("msi.dll", EntryPoint = "MsiEnumProducts", SetLastError = true)]
    private static extern int MsiEnumProducts(int index, StringBuilder productCode);

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ObroTra.Utils.FileHelper));
    private static DateTime _cachedDate = DateTime.MinValue;
    private static readonly object _lock = new object();
}
