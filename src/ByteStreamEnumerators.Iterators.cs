/*
 * Streams a binary reader as bytes and replaces every occurrence of a byte pattern in a byte
 * sequence; both work lazily.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static partial class ByteStreamEnumerators
{

	public static IEnumerable<byte> ReadBytes(BinaryReader br)
	{
		byte[] bytes;
		// A short read means end of stream. When the length is a multiple of 1024, one extra empty
		// read ends the loop.
		do
		{
			bytes = br.ReadBytes(1024);
			foreach (byte bite in bytes)
			{
				yield return bite;
			}
		}
		while (1024 == bytes.Length);
	}

	public static IEnumerable<byte> ReplacePattern(IEnumerable<byte> source,
		IEnumerable<byte> pattern, IEnumerable<byte> replacement)
	{
		var patternArr = pattern.ToArray();
		var replacementArr = replacement.ToArray();
		if (patternArr.Length == 0)
		{
			//nothing to be replaced, return everything
			foreach (byte bite in source)
			{
				yield return bite;
			}
			yield break;
		}
		// Holds a candidate match. Leading bytes are emitted while BytesEqual rejects the buffer,
		// and a buffer that reaches pattern length is swapped for the replacement.
		var buffer = new List<byte>(patternArr.Length);

		foreach (byte b in source)
		{
			buffer.Add(b);
			while (buffer.Count > 0 && !BytesEqual(buffer, patternArr))
			{
				yield return buffer[0];
				buffer.RemoveAt(0);
			}
			if (buffer.Count == patternArr.Length)
			{
				foreach (byte b1 in replacementArr)
				{
					yield return b1;
				}
				buffer.Clear();
			}
		}

		// Return the remaining unmatched bytes.
		foreach (byte b in buffer)
		{
			yield return b;
		}
	}

}
