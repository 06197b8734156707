/*
 * Decodes Ascii85 text into bytes. Characters '!' through 'u' are read five at a time as base-85
 * digits into a 32-bit value, which is written as four bytes, high byte first. A 'z' at a group
 * boundary stands for four zero bytes, and a final partial group is padded with the highest digit
 * and trimmed. Any other character, including whitespace and delimiters, throws.
 */
using System.IO;

internal static class Ascii85Decoder
{
    private static readonly uint[] Powers = {
        52200625,  // 85^4
        614125,    // 85^3
        7225,      // 85^2
        85,        // 85^1
        1          // 85^0
    };

    public static byte[] Decode(string text)
    {
        if (text == null)
            throw new System.Exception();

        // The capacity is only an estimate; the stream grows as needed.
        using (var output = new MemoryStream(text.Length * 4 / 5))
        {
            int count = 0;
            uint value = 0;

            foreach (char character in text)
            {
                // A 'z' counts only between groups, where value is zero, so four zero bytes are
                // written. Inside a group it fails the range check below.
                if (character == 'z' && count == 0)
                {
                    WriteGroup(output, value, 0);
                    continue;
                }

                if (character < '!' || character > 'u')
                    throw new System.Exception();

                // A group whose value exceeds 32 bits raises OverflowException.
                value = checked(value + (uint)(Powers[count] * (character - 33)));

                if (++count != 5)
                    continue;

                WriteGroup(output, value, 0);
                count = 0;
                value = 0;
            }

            // A single leftover digit cannot encode even one byte, so it is rejected.
            if (count == 1)
                throw new System.Exception();

            // Missing digits are filled with 84, the value of 'u', and 5 - count bytes are
            // dropped. So two digits yield one byte, three yield two and four yield three.
            if (count > 1)
            {
                for (int i = count; i < 5; i++)
                {
                    value = checked(value + (84 * Powers[i]));
                }

                WriteGroup(output, value, 5 - count);
            }

            return output.ToArray();
        }
    }

    /// <summary>
    /// Writes the group high byte first and stops early by the number of missing bytes.
    /// </summary>
    private static void WriteGroup(Stream output, uint value, int missing)
    {
        output.WriteByte((byte)(value >> 24));

        if (missing == 3)
            return;

        output.WriteByte((byte)((value >> 16) & 0xFF));

        if (missing == 2)
            return;

        output.WriteByte((byte)((value >> 8) & 0xFF));

        if (missing == 1)
            return;

        output.WriteByte((byte)(value & 0xFF));
    }
}
