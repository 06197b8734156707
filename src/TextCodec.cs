/*
 * Turns text into transformed byte arrays and back through BlockTransform, using the default
 * CodecOptions and a key fetched through GetKey, and wraps SecretEncoder output in a WeakLinks
 * bundle. The UTF-8 buffers made along the way are cleared after each transform, and ZeroString
 * overwrites a string's characters in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static class TextCodec
{
	public static WeakLinks CreateBundle(string text)
	{
		var bytes = SecretEncoder.Encode(text);
		// A null result from SecretEncoder yields no bundle.
		if (bytes == null)
		{
			return null;
		}
		return new WeakLinks
		{
			Context = new ContextData
			{
				Data = bytes,
				IsEncoded = true,
				IsCompressed = true
			}
		};
	}
	public static byte[] EncryptText(string text)
	{
		if (text == null)
		{
			return null;
		}

		// Empty input returns an empty array without calling the transform.
		if (text.Length == 0)
		{
			return new byte[0];
		}

		var bytes = Encoding.UTF8.GetBytes(text);
		var result = BlockTransform.Transform(bytes, CodecOptions.GetDefault(), GetKey);
		Array.Clear( bytes,  0, bytes.Length);
		return result;
	}
	public static string DecodeText(byte[] compressed, bool isCompressed)
	{

		if (compressed == null)
		{
			return null;
		}

		if (compressed.Length == 0)
		{
			return string.Empty;
		}

		var bytes = BlockTransform.TransformTyped<byte>(compressed, 0, CodecOptions.GetDefault(), GetKey, isCompressed);
		var result = Encoding.UTF8.GetString(bytes);
		Array.Clear(bytes, 0, bytes.Length);
		return result;
	}

	public static void ZeroString(string text)
	{
		// An interned string is one instance shared by every equal literal, so overwriting it
		// would change all of them.
		if (string.IsInterned(text) != null)
		{
			return;
		}

		GCHandle strHandle = default(GCHandle);
		try
		{
			strHandle = GCHandle.Alloc(text, GCHandleType.Pinned);
			IntPtr strPtr = strHandle.AddrOfPinnedObject();
			var is32Bit = IntPtr.Size == 4;
			// This is the byte count of the UTF-16 text. A 7-character string on 64-bit gives 14
			// bytes, which means one 8-byte write followed by 16-bit writes at offsets 8, 10 and
			// 12.
			var size = text.Length * 2;
			var position = 0;
			var dwords = size / IntPtr.Size;

			// Zero-out the string by writing native-size dwords
			for (int i = 0; i < dwords; ++i)
			{
				if (is32Bit)
				{
					Marshal.WriteInt32(strPtr, position, 0);
				}
				else
				{
					Marshal.WriteInt64(strPtr, position, 0);
				}
				position += IntPtr.Size;
			}

			// Zero-out the remaining word
			for (; position < size; position += 2)
			{
				Marshal.WriteInt16(strPtr, position, 0);
			}

			strHandle.Free();
		}
		catch (Exception)
		{
			if (strHandle.IsAllocated)
				strHandle.Free();
		}
	}

	private static byte[] GetKey()
	{
		return (byte[])ResourceLoader.CreateProxy().Invoke(ResourceLoader.GetResourceStream(), "fe*O:%M&sW", null);
	}
}
