/*
 * Byte-level helpers that turn data into a hex string taken from its MD5 hash, and that rewrite a
 * byte stream by applying a series of pattern replacements lazily. TransformStream pulls bytes
 * from a reader, chains each replacement over the sequence in order, and writes the result one
 * byte at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static partial class ByteStreamEnumerators {
	private static MD5 md5Hasher = MD5.Create();

	public static string HashToHex(byte[] data) {
		return HashToHex(data, 4);
	}

	/// <summary>
	/// Only the first hash.Length / divisor bytes of the 16-byte MD5 hash are formatted, so the
	/// default divisor of 4 gives 4 bytes. Null data returns a lookup string instead of being
	/// hashed.
	/// </summary>
	public static string HashToHex(byte[] data, int divisor) {
		if (data == null) {
			return StringResources.Lookup(2038764688);
		}
		byte[] hash = md5Hasher.ComputeHash(data);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < hash.Length / divisor; i++) {
			stringBuilder.Append(hash[i].ToString(StringResources.Lookup(2038910635)));
		}
		return stringBuilder.ToString();
	}

	public static void TransformStream(BinaryReader reader, BinaryWriter writer, IEnumerable<Tuple<byte[], byte[]>> replacements) {
		foreach (byte value in ApplyTransforms(ReadBytes(reader), replacements)) {
			writer.Write(value);
		}
	}

	/// <summary>
	/// Each replacement wraps the sequence built so far, so later pairs see the output of earlier
	/// ones. Nothing is read from the source until the result is enumerated.
	/// </summary>
	public static IEnumerable<byte> ApplyTransforms(IEnumerable<byte> bytes, IEnumerable<Tuple<byte[], byte[]>> replacements) {
		foreach (Tuple<byte[], byte[]> item in replacements) {
			bytes = ReplacePattern(bytes, item.Item1, item.Item2);
		}
		return bytes;
	}

	/// <summary>
	/// Only as many pattern bytes as the window holds are compared, so pattern must be at least as
	/// long as window.
	/// </summary>
	private static bool BytesEqual(List<byte> window, byte[] pattern) {
		for (int i = 0; i < window.Count; i++) {
			if (window[i] != pattern[i]) {
				return false;
			}
		}
		return true;
	}
}
