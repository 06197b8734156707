/*
 * Holds a private copy of a byte array, either the whole input or a checked range of it. GetBytes
 * returns a fresh copy each time, so neither the caller's array nor a returned array can change
 * the stored bytes.
 */
using System;

internal sealed class ByteArraySource : CipherParameters
{
    private readonly byte[] _bytes;

    public ByteArraySource(byte[] bytes)
    {
        if (bytes == null)
        {
            throw new ArgumentNullException(StringResources.Lookup(2038891986));
        }
        _bytes = (byte[])bytes.Clone();
    }

    public ByteArraySource(byte[] bytes, int offset, int length)
    {
        if (bytes == null)
        {
            throw new ArgumentNullException(StringResources.Lookup(2038891977));
        }
        if (offset < 0 || offset > bytes.Length)
        {
            throw new ArgumentOutOfRangeException(StringResources.Lookup(2038892028));
        }
        // Offset equal to the array length with length zero passes and yields an empty copy.
        if (length < 0 || offset + length > bytes.Length)
        {
            throw new ArgumentOutOfRangeException(StringResources.Lookup(2038892019));
        }
        _bytes = new byte[length];
        Array.Copy(bytes, offset, _bytes, 0, length);
    }

    public byte[] GetBytes()
    {
        return (byte[])_bytes.Clone();
    }
}
