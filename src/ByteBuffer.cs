/*
 * A stream-like cursor over a byte array. It either owns a growable array (the capacity
 * constructors) or wraps a caller's array without copying it, optionally limited to a window of
 * count bytes starting at index. Origin, position and length are absolute indices into the backing
 * array, so public getters such as GetLength and GetRelativePosition subtract the origin. Reads
 * and writes move the shared position, and writes past the length extend it, growing the array
 * through EnsureCapacity and SetCapacity when the buffer is expandable. After Close or Dispose,
 * most members throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// In-memory byte buffer with stream-like access
/// </summary>
internal sealed class ByteBuffer : IDisposable
{
    /// <summary>
    /// Wrapping constructors store the caller's array itself, so writes through this buffer change
    /// that array.
    /// </summary>
    private byte[] _buffer;
    /// <summary>
    /// Absolute index where the visible data starts; only the window constructor makes it nonzero,
    /// and seeks never go below it.
    /// </summary>
    private int _origin;
    private int _position;
    /// <summary>
    /// Absolute end of the data, not a count; for example, index 4 and count 10 give origin 4,
    /// length 14 and GetLength 10.
    /// </summary>
    private int _length;
    private int _capacity;
    /// <summary>
    /// Only the capacity constructor sets this; wrapped arrays keep the default false, so any
    /// capacity change on them throws.
    /// </summary>
    private bool _expandable;
    private bool _writable;
    private bool _isOpen;
    /// <summary>
    /// Lets the dispose step run once; later calls do nothing.
    /// </summary>
    private bool _disposed;

    public ByteBuffer() : this(0)
    {
    }

    public ByteBuffer(int capacity)
    {
        if (capacity < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        _buffer = new byte[capacity];
        _capacity = capacity;
        _expandable = true;
        _writable = true;
        _origin = 0;
        _isOpen = true;
    }

    public ByteBuffer(byte[] buffer) : this(buffer, true)
    {
    }

    public ByteBuffer(byte[] buffer, bool writable)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }
        _buffer = buffer;
        _length = _capacity = buffer.Length;
        _writable = writable;
        _origin = 0;
        _isOpen = true;
    }

    public ByteBuffer(byte[] buffer, int index, int count) : this(buffer, index, count, true)
    {
    }

    public ByteBuffer(byte[] buffer, int index, int count, bool writable)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (buffer.Length - index < count)
        {
            throw new ArgumentException();
        }
        _buffer = buffer;
        _origin = _position = index;
        _length = _capacity = index + count;
        _writable = writable;
        _expandable = false;
        _isOpen = true;
    }

    public bool CanRead()
    {
        return _isOpen;
    }

    public bool IsOpen()
    {
        return _isOpen;
    }

    public bool CanWrite()
    {
        return _writable;
    }

    public void Close()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
        Close();
    }

    /// <summary>
    /// Clearing the flags makes later reads, writes and capacity changes throw, while the array
    /// stays referenced for GetBuffer and ToArray.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _isOpen = false;
                _writable = false;
                _expandable = false;
            }
            _disposed = true;
        }
    }

    /// <summary>
    /// Grows only when value exceeds capacity, choosing the largest of value, 256 and twice the old
    /// capacity: capacity 100 and value 150 give 256, while capacity 300 and value 310 give 600.
    /// Returns true when a fresh, zero-filled array was allocated, which lets callers skip clearing
    /// gaps.
    /// </summary>
    private bool EnsureCapacity(int value)
    {
        if (value < 0)
        {
            throw new IOException();
        }
        if (value > _capacity)
        {
            int newCapacity = value;
            if (newCapacity < 256)
            {
                newCapacity = 256;
            }
            if (newCapacity < _capacity * 2)
            {
                newCapacity = _capacity * 2;
            }
            SetCapacity(newCapacity);
            return true;
        }
        return false;
    }

    public void Flush()
    {
    }

    internal byte[] GetBuffer()
    {
        return _buffer;
    }

    /// <summary>
    /// Both outputs are absolute indices; length is the end of the data, not a count.
    /// </summary>
    internal void GetBufferRange(out int origin, out int length)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        origin = _origin;
        length = _length;
    }

    /// <summary>
    /// Absolute index into the backing array, unlike GetRelativePosition.
    /// </summary>
    internal int GetPosition()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        return _position;
    }

    /// <summary>
    /// Moves forward by at most the bytes left and returns the distance moved; a negative count or
    /// a position past the end moves nothing. Example: length 10, position 7 and count 5 move 3.
    /// </summary>
    public int Advance(int count)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        int available = _length - _position;
        if (available > count)
        {
            available = count;
        }
        if (available < 0)
        {
            available = 0;
        }
        _position += available;
        return available;
    }

    public int GetCapacity()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        return _capacity - _origin;
    }

    /// <summary>
    /// Reallocates to exactly value bytes and copies the first _length bytes from index zero, and a
    /// value of zero drops the array. Asking for the current capacity does nothing, even on a fixed
    /// buffer.
    /// </summary>
    public void SetCapacity(int value)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (value != _capacity)
        {
            if (!_expandable)
            {
                throw new Exception();
            }
            if (value < _length)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (value > 0)
            {
                byte[] newBuffer = new byte[value];
                if (_length > 0)
                {
                    Buffer.BlockCopy(_buffer, 0, newBuffer, 0, _length);
                }
                _buffer = newBuffer;
            }
            else
            {
                _buffer = null;
            }
            _capacity = value;
        }
    }

    public long GetLength()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        return _length - _origin;
    }

    public long GetRelativePosition()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        return _position - _origin;
    }

    /// <summary>
    /// Value is relative to the origin and may point past the end; a later write then fills the gap
    /// with zeros.
    /// </summary>
    public void SetPosition(long value)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (value < 0L)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (value > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException();
        }
        _position = _origin + (int)value;
    }

    public int Read([In, Out] byte[] buffer, int offset, int count)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (buffer.Length - offset < count)
        {
            throw new ArgumentException();
        }
        // Only bytes between the position and the length are available, so a read at or past the
        // end returns 0.
        int bytesToRead = _length - _position;
        if (bytesToRead > count)
        {
            bytesToRead = count;
        }
        if (bytesToRead <= 0)
        {
            return 0;
        }
        // Up to 8 bytes are copied in a loop from the last index down; larger amounts go through
        // Buffer.BlockCopy.
        if (bytesToRead <= 8)
        {
            int index = bytesToRead;
            while (--index >= 0)
            {
                buffer[offset + index] = _buffer[_position + index];
            }
        }
        else
        {
            Buffer.BlockCopy(_buffer, _position, buffer, offset, bytesToRead);
        }
        _position += bytesToRead;
        return bytesToRead;
    }

    /// <summary>
    /// Returns -1 at the end instead of throwing; otherwise it returns the byte value, 0 to 255.
    /// </summary>
    public int ReadByte()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (_position >= _length)
        {
            return -1;
        }
        return _buffer[_position++];
    }

    /// <summary>
    /// Returns the new absolute position, which includes the origin, not the relative one.
    /// </summary>
    public long Seek(long offset, SeekOrigin origin)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (offset > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException();
        }
        switch (origin)
        {
            case SeekOrigin.Begin:
                if (offset < 0L)
                {
                    throw new IOException();
                }
                _position = _origin + (int)offset;
                break;
            case SeekOrigin.Current:
                // Rejects moves that would land before the origin; moving past the end is allowed.
                if (offset + _position < _origin)
                {
                    throw new IOException();
                }
                _position += (int)offset;
                break;
            case SeekOrigin.End:
                // Counts from the data end, so a negative offset steps back into the data.
                if (_length + offset < _origin)
                {
                    throw new IOException();
                }
                _position = _length + (int)offset;
                break;
            default:
                throw new ArgumentException();
        }
        return _position;
    }

    public void SetLength(long value)
    {
        if (!_writable)
        {
            throw new Exception();
        }
        if (value > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (value < 0L || value > int.MaxValue - _origin)
        {
            throw new ArgumentOutOfRangeException();
        }
        // Value is relative to the origin, while newLength is absolute.
        int newLength = _origin + (int)value;
        // If the array was not reallocated and the length grows, the bytes between the old and new
        // length may still hold data from an earlier shrink. For example, SetLength(4) on 10 bytes
        // followed by SetLength(10) zeroes bytes 4 to 9 instead of exposing the old ones.
        if (!EnsureCapacity(newLength) && newLength > _length)
        {
            Array.Clear(_buffer, _length, newLength - _length);
        }
        _length = newLength;
        // Shrinking pulls a position beyond the new end back to it.
        if (_position > newLength)
        {
            _position = newLength;
        }
    }

    public byte[] ToArray()
    {
        // Copies only the visible window from the origin to the length.
        byte[] copy = new byte[_length - _origin];
        Buffer.BlockCopy(_buffer, _origin, copy, 0, _length - _origin);
        return copy;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (!_writable)
        {
            throw new Exception();
        }
        if (buffer == null)
        {
            throw new ArgumentNullException();
        }
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException();
        }
        if (buffer.Length - offset < count)
        {
            throw new ArgumentException();
        }
        int end = _position + count;
        // A negative end means position plus count overflowed int.
        if (end < 0)
        {
            throw new IOException();
        }
        if (end > _length)
        {
            // A position past the length, reached by seeking, leaves a gap that must read as
            // zeros; an array freshly allocated by EnsureCapacity is already zeroed.
            bool mustZero = _position > _length;
            if (end > _capacity && EnsureCapacity(end))
            {
                mustZero = false;
            }
            if (mustZero)
            {
                // Clears from the old length up to end, covering the gap; the part from the
                // position onward is then overwritten.
                Array.Clear(_buffer, _length, end - _length);
            }
            _length = end;
        }
        if (count <= 8)
        {
            int index = count;
            while (--index >= 0)
            {
                _buffer[_position + index] = buffer[offset + index];
            }
        }
        else
        {
            Buffer.BlockCopy(buffer, offset, _buffer, _position, count);
        }
        _position = end;
    }

    public void WriteByte(byte value)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (!_writable)
        {
            throw new Exception();
        }
        if (_position >= _length)
        {
            int newLength = _position + 1;
            // Same gap handling as Write, but only the bytes between the old length and the
            // position are cleared, because the new byte fills the position itself.
            bool mustZero = _position > _length;
            if (newLength >= _capacity && EnsureCapacity(newLength))
            {
                mustZero = false;
            }
            if (mustZero)
            {
                Array.Clear(_buffer, _length, _position - _length);
            }
            _length = newLength;
        }
        _buffer[_position++] = value;
    }

    public void WriteTo(Stream stream)
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        if (stream == null)
        {
            throw new ArgumentNullException();
        }
        // Writes only the visible window, not the whole backing array.
        stream.Write(_buffer, _origin, _length - _origin);
    }

    internal int ReadInt32()
    {
        if (!_isOpen)
        {
            throw new Exception();
        }
        // The position moves by 4 before the bounds check, so when fewer than 4 bytes remain it is
        // left at the end and the call throws.
        int end = _position += 4;
        if (end > _length)
        {
            _position = _length;
            throw new Exception();
        }
        // The byte at position+2 becomes the lowest byte, then position, then position+1, with
        // position+3 the highest; bytes 01 02 03 04 give 0x04020103.
        return _buffer[end - 1] << 24 | _buffer[end - 2] | _buffer[end - 4] << 8 | _buffer[end - 3] << 16;
    }
}
