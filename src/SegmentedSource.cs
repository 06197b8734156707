/*
 * Keeps a private copy of a byte range next to another CipherParameters object, returning the
 * inner object as is and the bytes only as fresh copies.
 */
using System;

/// <summary>Wraps <see cref="CipherParameters"/> together with a copy of
/// a segment of bytes.</summary>
internal sealed class SegmentedSource : CipherParameters
{
    public SegmentedSource(CipherParameters innerSource, byte[] data)
        : this(innerSource, data, 0, data.Length)
    { }

    public SegmentedSource(CipherParameters innerSource,
        byte[] data, int offset, int length)
    {
        if (innerSource == null)
        { throw new ArgumentNullException(StringResources.Lookup(2038892006)); }
        if (data == null)
        { throw new ArgumentNullException(StringResources.Lookup(2038893079)); }
        _innerSource = innerSource;
        // Copying means later changes to the caller's array don't reach this object; a range that
        // runs past the end of data makes Array.Copy throw.
        _data = new byte[length];
        Array.Copy(data, offset, _data, 0, length);
    }

    public byte[] CopyBytes()
        => (byte[])_data.Clone();

    public CipherParameters GetInnerSource()
        => _innerSource;

    readonly CipherParameters _innerSource;
    readonly byte[] _data;
}
