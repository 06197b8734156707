/*
 * Keeps a growable byte array inside a SecureString, one char per byte. Writes go through
 * UpdateByte, which grows the buffer as needed. Reads through TryGetByte copy the string into
 * unmanaged memory just long enough to read one char, then zero and free that copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal sealed class SecureByteBuffer : IStreamCipher, IDisposable
{
    private SecureString characters = new SecureString();

    public SecureByteBuffer()
    {
    }
    public int Length => characters.Length;
    /// <summary>
    /// Returns a new, empty buffer; the stored bytes are not copied.
    /// </summary>
    public IStreamCipher Clone() => new SecureByteBuffer();
    /// <summary>
    /// Throws ArgumentOutOfRangeException outside 0..Length-1. Each char takes two bytes in the
    /// unmanaged copy, hence the offset index * 2.
    /// </summary>
    public void TryGetByte(int index, out byte value)
    {
        if (index < 0 || index >= Length)
        {
            throw new ArgumentOutOfRangeException();
        }

        IntPtr pointer = IntPtr.Zero;
        char character = '\0';
        try
        {
            pointer = Marshal.SecureStringToGlobalAllocUnicode(characters);
            character = (char)Marshal.ReadInt16(pointer, index * 2);
            value = Decode(character, index);
        }
        finally
        {
            VolatileOps.VolatileCopy(ref character);
            if (pointer != IntPtr.Zero)
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
    /// <summary>
    /// An index at or past the end grows the buffer. For length 2 and index 4, zeros are appended
    /// at 2 and 3 before the value at 4.
    /// </summary>
    public void UpdateByte(int index, ref byte value)
    {
        int length = characters.Length;
        while (true)
        {
            if (length > index)
            {
                characters.SetAt(index, Encode(value, index));
                return;
            }

            if (length == index)
            {
                characters.AppendChar(Encode(value, length));
                return;
            }

            characters.AppendChar(Encode((byte)0, length));
            length++;
        }
    }
    /// <summary>
    /// Stores byte values shifted up by one, so 0..255 maps to chars 1..256 and no stored char is
    /// '\0'. Decode undoes the shift. The index argument does not affect either result.
    /// </summary>
    private static char Encode(byte value, int index) => (char)(value + 1);
    private static byte Decode(char value, int index) => (byte)(value - 1);
    public void Clear() => characters.Clear();
    /// <summary>
    /// After Dispose the field is null, so the instance must not be used again.
    /// </summary>
    public void Dispose()
    {
        characters.Dispose();
        characters = null;
    }
}
