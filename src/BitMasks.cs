/// <summary>
/// Keeps only the top eight bits of an int and clears the low 24, so 0x12345678 becomes 0x12000000.
/// </summary>
static class BitMasks
{
	internal static int MaskHighByte(int ext)
	{
		return ext & unchecked((int)0xff000000);
	}
}
