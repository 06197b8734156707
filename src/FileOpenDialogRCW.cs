using System.Runtime.InteropServices;

/// <summary>
/// The shell's FileOpenDialog coclass (CLSID_FileOpenDialog), used through IFileDialog.
/// </summary>
[ComImport]
[Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
internal class FileOpenDialogRCW
{
}
