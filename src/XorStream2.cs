/*
 * Wraps a stream and XORs every byte with a mask built from the key, a fixed constant and that
 * byte's absolute position. XOR undoes itself and the mask depends only on position, so the same
 * transform encodes on Write and decodes on Read, and reads after a seek still come out right.
 * Every other member forwards to the inner stream.
 */
using System;
using System.IO;

internal sealed class XorStream2 : Stream
{
    private readonly int key;
    private Stream inner;
    public XorStream2(Stream stream, int key)
    {
        SetInnerStream(stream);
        this.key = key;
    }
    public Stream GetInnerStream() => inner;
    private void SetInnerStream(Stream stream)
    {
        inner = stream;
    }
    public override bool CanRead => GetInnerStream().CanRead;
    public override bool CanSeek => GetInnerStream().CanSeek;
    public override bool CanWrite => GetInnerStream().CanWrite;
    public override void Flush() => GetInnerStream().Flush();
    public override long Length => GetInnerStream().Length;
    public override long Position
    {
        get => GetInnerStream().Position;
        set => GetInnerStream().Position = value;
    }
    private byte Transform(byte value, long position)
    {
        // Only the low eight bits of the mask reach the byte, and the position is truncated to 32
        // bits before mixing.
        int mask = (int)(key ^ -559030707 ^ (int)(uint)position);
        return (byte)(value ^ mask);
    }
    /// <summary>
    /// Works on a copy so the caller's buffer is left unchanged. The start position must be read
    /// before the inner write advances it.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        byte[] data = new byte[count];
        Buffer.BlockCopy(buffer, offset, data, 0, count);
        long start = Position;
        for (int i = 0; i < count; i++)
        {
            data[i] = Transform(data[i], start + i);
        }

        GetInnerStream().Write(data, 0, count);
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        // Reads Position, which the inner stream must support. Only the bytes actually read are
        // transformed, each keyed to its absolute offset.
        long start = Position;
        byte[] data = new byte[count];
        int read = GetInnerStream().Read(data, 0, count);
        for (int i = 0; i < read; i++)
        {
            buffer[i + offset] = Transform(data[i], start + i);
        }

        return read;
    }
    public override long Seek(long offset, SeekOrigin origin) => GetInnerStream().Seek(offset, origin);
    public override void SetLength(long value) => GetInnerStream().SetLength(value);
}
