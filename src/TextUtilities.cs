/*
 * Provides string helpers: list joining, base64 decoding, blank-to-null normalization, and a
 * segment encoding for text. EncodeUnicodeSegments keeps printable ASCII as text and packs each
 * run of other characters into base64 of its big-endian UTF-16 bytes. DecodeUnicodeSegments reads
 * segments that start with '&' and end with '-' and turns them back into characters.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

public static class TextUtilities
{
    /// <summary>
    /// A null list yields one fixed text. A single item is returned bare, with null replaced by a
    /// fixed text. Zero or several items are wrapped in a fixed prefix and suffix, and the index
    /// count puts the separator between items but not after the last.
    /// </summary>
    public static string JoinValues(IList values, string separator)
    {
        if (values == null)
        {
            return StringResources.Lookup(2038771821);
        }

        if (values.Count == 1)
        {
            return values[0] != null ? values[0].ToString() : StringResources.Lookup(2038771866);
        }

        var result = StringResources.Lookup(2038771855);
        int index = 0;
        int count = values.Count;
        foreach (object value in values)
        {
            result = result + (value == null ? StringResources.Lookup(2038771866) : value.ToString()) + (++index < count ? separator : string.Empty);
        }

        result += StringResources.Lookup(2038771847);
        return result;
    }
    internal static byte[] DecodeBase64(string text) => Convert.FromBase64String(text);
    internal static string EncodeUnicodeSegments(string text)
    {
        StringReader reader = new StringReader(text);
        StringBuilder result = new StringBuilder();
        while (reader.Peek() != -1)
        {
            char character = (char)reader.Read();
            int code = Convert.ToInt32(character);
            // Codes 32 through 127 pass through unchanged, except '&', which is replaced by a
            // fixed escape text.
            if (code > 31 && code < 128)
            {
                result.Append(character == '&' ? StringResources.Lookup(2038771903) : character.ToString());
                continue;
            }

            // Collects the whole run of consecutive characters outside that range so the run is
            // encoded as one segment.
            StringBuilder segment = new StringBuilder(character.ToString());
            while (reader.Peek() != -1)
            {
                code = Convert.ToInt32((char)reader.Peek());
                if (code > 31 && code < 128)
                {
                    break;
                }

                segment.Append((char)reader.Read());
            }

            // Each UTF-16 code unit becomes two bytes, high byte first. Then '/' is swapped for
            // ',' and the '=' padding is dropped; the decoder restores both.
            string encoded = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(segment.ToString())).Replace('/', ',').TrimEnd('=');
            result.Append(StringResources.Lookup(2038890550) + encoded + StringResources.Lookup(2038900572));
        }

        return result.ToString();
    }
    internal static string DecodeUnicodeSegments(string text)
    {
        StringReader reader = new StringReader(text);
        char character;
        string encoded;
        StringBuilder result = new StringBuilder();
        while (reader.Peek() != -1)
        {
            character = (char)reader.Read();
            // An '&' not followed by '-' opens a segment that runs to the next '-' or to the end
            // of the text.
            if (character == '&' && reader.Peek() != '-')
            {
                StringBuilder segment = new StringBuilder();
                while (reader.Peek() != -1)
                {
                    character = (char)reader.Read();
                    if (character == '-')
                    {
                        break;
                    }

                    segment.Append(character);
                }

                encoded = segment.ToString().Replace(',', '/');
                // Restores the stripped padding to a multiple of four. For example, "AGQ" becomes
                // "AGQ=", which decodes to bytes 00 64, the character 'd'. A remainder of 1 cannot
                // be valid base64, so it ends in the FormatException below.
                int remainder = encoded.Length % 4;
                if (remainder > 0)
                {
                    encoded = encoded.PadRight(encoded.Length + (4 - remainder), '=');
                }

                try
                {
                    byte[] bytes = Convert.FromBase64String(encoded);
                    result.Append(Encoding.BigEndianUnicode.GetString(bytes));
                }
                catch (Exception exception)
                {
                    throw new FormatException(StringResources.Lookup(2038771892), exception);
                }

                continue;
            }

            // The pair '&-' stands for a literal '&': the '-' is consumed and the '&' is appended
            // below.
            if (character == '&' && reader.Peek() == '-')
            {
                reader.Read();
            }

            result.Append(character);
        }

        return result.ToString();
    }

    /// <summary>
    /// Blank or null text returns null. Only the lowercasing path trims; otherwise the text comes
    /// back as given, surrounding spaces included.
    /// </summary>
    public static string NormalizeText(string text, bool toLower)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        return toLower ? text.Trim().ToLowerInvariant() : text;
    }
}
