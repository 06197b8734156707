/*
 * Wraps a stream and XORs each byte with a mask built from the key and the byte's absolute
 * position. The same transform masks on write and unmasks on read. Length, seeking and flushing
 * pass straight through.
 */
using System;
using System.IO;

internal sealed class XorStream : Stream
{
    private readonly int key;

    private Stream innerStream;

    public XorStream(Stream stream, int key)
    {
        SetInnerStream(stream);
        this.key = key;
    }

    public Stream GetInnerStream()
    {
        return innerStream;
    }

    private void SetInnerStream(Stream stream)
    {
        innerStream = stream;
    }

    public override bool CanRead => GetInnerStream().CanRead;

    public override bool CanSeek => GetInnerStream().CanSeek;

    public override bool CanWrite => GetInnerStream().CanWrite;

    public override void Flush()
    {
        GetInnerStream().Flush();
    }

    public override long Length => GetInnerStream().Length;

    public override long Position
    {
        get => GetInnerStream().Position;
        set => GetInnerStream().Position = value;
    }

    private byte Transform(byte value, long position)
    {
        // The mask is the low byte of key OR position. Key 0x10 at position 3 gives 0x13, so 0x41
        // becomes 0x52, and XOR with 0x13 again restores 0x41.
        return (byte) (value ^ (byte) ((uint) key | position));
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // A copy is masked, so the caller's buffer is unchanged. The position is read before the
        // inner write advances it.
        var array = new byte[count];
        Buffer.BlockCopy(buffer, offset, array, 0, count);
        var position = Position;
        for (var i = 0; i < count; i++) array[i] = Transform(array[i], position + i);
        GetInnerStream().Write(array, 0, count);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // The position is taken before the read moves it, and only the bytes actually read are
        // unmasked into buffer from offset.
        var position = Position;
        var array = new byte[count];
        var read = GetInnerStream().Read(array, 0, count);
        for (var i = 0; i < read; i++) buffer[i + offset] = Transform(array[i], position + i);
        return read;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return GetInnerStream().Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        GetInnerStream().SetLength(value);
    }
}
