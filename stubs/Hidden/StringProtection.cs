/*
 * Stand-in for the obfuscator's hidden string protection (kh, SecretEncoder, BlockTransform,
 * CodecOptions), which is not part of this build. It hides and decodes nothing: SecretEncoder
 * gives the text's plain UTF-8 bytes, and BlockTransform hands back a copy of its input unchanged,
 * so an InternedString reads back the string it was given.
 */
using System;
using System.Text;

sealed class kh
{
    public readonly WeakLinks bnv;

    public kh(string value, WeakLinks links, ContextData context)
    {
        bnv = links;
    }
}

static class SecretEncoder
{
    public static byte[] Encode(string text)
    {
        return text == null ? null : Encoding.UTF8.GetBytes(text);
    }
}

sealed class CodecOptions
{
    public static CodecOptions GetDefault()
    {
        return new CodecOptions();
    }
}

static class BlockTransform
{
    // The callers clear their own buffer after the call, hence the copy.
    public static byte[] Transform(byte[] data, CodecOptions options, Func<byte[]> getKey)
    {
        return (byte[])data.Clone();
    }

    // Only byte[] results are asked for; any other T fails the cast.
    public static T[] TransformTyped<T>(byte[] data, int offset, CodecOptions options, Func<byte[]> getKey, bool compressed)
    {
        var copy = new byte[data.Length - offset];
        Array.Copy(data, offset, copy, 0, copy.Length);
        return (T[])(object)copy;
    }
}
