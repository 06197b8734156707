/// <summary>
/// Packs and unpacks a 32-bit unsigned integer as four bytes in little-endian order, lowest byte
/// first, starting at a given offset. For example, 0x01020304 is written as 04 03 02 01. The caller
/// must leave four bytes of room.
/// </summary>
internal sealed class LittleEndian {
	private LittleEndian() {
	}

	internal static void WriteUInt32(uint value, byte[] buffer, int offset) {
		buffer[offset] = (byte)value;
		int second = ++offset;
		buffer[second] = (byte)(value >> 8);
		int third = ++second;
		buffer[third] = (byte)(value >> 16);
		int fourth = ++third;
		buffer[fourth] = (byte)(value >> 24);
	}

	internal static uint ReadUInt32(byte[] buffer, int offset) {
		int lowTwo = buffer[offset] | (buffer[offset = offset + 1] << 8);
		int lowThree = lowTwo | (buffer[offset = offset + 1] << 16);
		return (uint)lowThree | ((uint)buffer[offset = offset + 1] << 24);
	}
}
