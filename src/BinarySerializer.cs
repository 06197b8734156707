/*
 * Copies a file through ByteStreamEnumerators.TransformStream with one ASCII
 * search-and-replacement pair. It also round-trips objects to byte arrays with BinaryFormatter,
 * through a MemoryStream that is disposed on every path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

public static class BinarySerializer
{
	public static void ReplaceBytesInFile(string sourcePath, string searchText, string replacementText, string destinationPath)
	{
		// Encoding.ASCII turns characters above 127 into '?', so non-ASCII text is searched for
		// and written as '?' bytes.
		List<Tuple<byte[], byte[]>> repList = new List<Tuple<byte[], byte[]>>
		{
			Tuple.Create(Encoding.ASCII.GetBytes(searchText), Encoding.ASCII.GetBytes(replacementText))
		};
		using BinaryReader source = new BinaryReader(new FileStream(sourcePath, FileMode.Open));
		using BinaryWriter destination = new BinaryWriter(new FileStream(destinationPath, FileMode.Create));
		ByteStreamEnumerators.TransformStream(source, destination, repList);
	}

	public static byte[] Serialize(object value)
	{
		BinaryFormatter binaryFormatter = new BinaryFormatter();
		MemoryStream memoryStream = new MemoryStream();
		try
		{
			binaryFormatter.Serialize(memoryStream, value);
			return memoryStream.ToArray();
		}
		finally
		{
			memoryStream?.Dispose();
		}
	}

	public static object Deserialize(byte[] data)
	{
		MemoryStream memoryStream = new MemoryStream();
		try
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			memoryStream.Write(data, 0, data.Length);
			// Write leaves the position at the end; rewinding lets Deserialize read from the first
			// byte.
			memoryStream.Seek(0L, SeekOrigin.Begin);
			return binaryFormatter.Deserialize(memoryStream);
		}
		finally
		{
			memoryStream?.Dispose();
		}
	}
}
