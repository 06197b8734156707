/*
 * Shows the system folder picker through COM. It creates the dialog, adds option bits, an optional
 * title, button text and start folder, shows it modally over the owner window and reads back the
 * chosen path. Cancelling returns null, and any other failing result becomes an exception. Every
 * COM object and the native path string are released in finally blocks, so an exception does not
 * leak them.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

#pragma warning disable 1591
public static partial class FolderDialog
{
	#region DllImport
	[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
	static extern int SHCreateItemFromParsingName(string path, IntPtr pbc, ref Guid riid, out IShellItem ppv);
	#endregion

	public static string PickFolder(
		Window owner,
		string dialogTitle,
		string initialDirectory,
		string title)
	{
		var fileDialog = (IFileDialog)new FileOpenDialogRCW();
		int hr;
		IShellItem option;
		string result;
		try
		{
			uint options;
			fileDialog.GetOptions(out options);
			// Keeps the dialog's current options and ORs four fixed bits onto them.
			fileDialog.SetOptions(
				options |
				0x00000020 |
				0x00000040 |
				0x00000800 |
				0x00000008
				);
			if (!string.IsNullOrEmpty(dialogTitle))
				fileDialog.SetTitle(dialogTitle);
			if (!string.IsNullOrEmpty(title))
				fileDialog.SetOkButtonLabel(title);
			if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
			{
				var guid = typeof(IShellItem).GUID;
				// The start folder is set only when the path exists, the call returns a
				// non-negative HRESULT and the item is non-null. The item is released right after
				// SetFolder.
				if (SHCreateItemFromParsingName(Path.GetFullPath(initialDirectory), IntPtr.Zero, ref guid, out option) >= 0 && option != null)
				{
					// set current directory
					fileDialog.SetFolder(option);
					Marshal.ReleaseComObject(option);
				}
			}
			// A null owner passes a zero handle, so the dialog has no owner window.
			var handle = owner == null ?
				IntPtr.Zero :
				new WindowInteropHelper(owner).Handle;
			hr = fileDialog.Show(handle);
			if (hr == -2147023673)
			{
				// Canceled
				result = null;
			}
			else
			{
				// Any other failing HRESULT throws here, and a success code passes through to
				// GetResult.
				Marshal.ThrowExceptionForHR(hr);
				fileDialog.GetResult(out option);
				try
				{
					// The shell allocates the returned string, so it is copied into a managed
					// string before FreeCoTaskMem releases it.
					option.GetDisplayName(2147844096u, out var path);
					try
					{
						result = Marshal.PtrToStringUni(path);
					}
					finally
					{
						Marshal.FreeCoTaskMem(path);
					}
				}
				finally
				{
					Marshal.ReleaseComObject(option);
				}
			}
		}
		finally
		{
			Marshal.ReleaseComObject(fileDialog);
		}
		return result;
	}

	/// <summary>
	/// COM calls go by vtable slot, so these members must keep this exact order, and none may be
	/// removed, even unused ones.
	/// </summary>
	[ComImport]
	[Guid("D57C7288-D4AD-4768-BE02-9D969532D960")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	private interface IFileDialog
	{
		/// <summary>
		/// PreserveSig hands back the raw HRESULT instead of throwing, which lets the caller tell a
		/// cancel from a failure.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Show(IntPtr hwndOwner);
		void SetFileTypes(uint count, IntPtr fileTypes);
		void SetFileTypeIndex(uint index);
		void GetFileTypeIndex(out uint index);
		void Advise(IntPtr events, out uint cookie);
		void Unadvise(uint cookie);
		void SetOptions(uint fos);
		void GetOptions(out uint pfos);
		void SetDefaultFolder(IShellItem shellItem);
		void SetFolder(IShellItem shellItem);
		void GetFolder(out IShellItem shellItem);
		void GetCurrentSelection(out IShellItem shellItem);
		void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
		void GetFileName(out IntPtr name);
		void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
		void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string text);
		void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
		void GetResult(out IShellItem shellItem);
		void AddPlace(IShellItem shellItem, int placement);
		void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string defaultExtension);
		void Close(int hr);
		void SetClientGuid(ref Guid guid);
		void ClearClientData();
		void SetFilter(IntPtr filter);
		void GetFilterText(out IntPtr value);
		void GetResultName(out IntPtr value);
	}

	/// <summary>
	/// The same slot-order rule holds here; only GetDisplayName is called.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
	private interface IShellItem
	{
		void BindToHandler(
			IntPtr pbc,
			ref Guid rbhid,
			ref Guid riid,
			out IntPtr ppvOut);
		void GetParent(out IShellItem ppsi);
		void GetDisplayName(uint sigdnName, out IntPtr ppszName);
		void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
		void Compare(IShellItem psiOther, uint hint, out int piOrder);
	}
}
#pragma warning restore 1591
