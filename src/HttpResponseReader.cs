/*
 * Reads an HttpWebResponse body into a string. It picks a decompressor from the Content-Encoding
 * header, copies the decoded bytes into memory and decodes them as UTF-8. GetEmptyBody returns a
 * fixed looked-up string.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using BrotliSharpLib;

public static class HttpResponseReader
{
    public static string GetEmptyBody()
    {
        return StringResources.Lookup(2038765987);
    }

    public static string ReadBody(HttpWebResponse response)
    {
        // The header is compared lowercased and trimmed. A missing header yields null and falls
        // through to a plain copy, as does a header that lists several encodings.
        string contentEncoding = response.ContentEncoding?.ToLowerInvariant().Trim();

        // The response is disposed here, so callers must not use it afterwards.
        using (response)
        using (Stream responseStream = response.GetResponseStream())
        using (var buffer = new MemoryStream())
        {
            if (contentEncoding == StringResources.Lookup(2038766027))
            {
                using (var brotli = new BrotliStream(responseStream, CompressionMode.Decompress))
                {
                    brotli.CopyTo(buffer);
                }
            }
            else if (contentEncoding == StringResources.Lookup(2038766016))
            {
                using (var gzip = new GZipStream(responseStream, CompressionMode.Decompress))
                {
                    gzip.CopyTo(buffer);
                }
            }
            else if (contentEncoding == StringResources.Lookup(2038766071))
            {
                using (var deflate = new DeflateStream(responseStream, CompressionMode.Decompress))
                {
                    deflate.CopyTo(buffer);
                }
            }
            else
            {
                responseStream.CopyTo(buffer);
            }

            // Always decoded as UTF-8, whatever charset the response declares.
            return Encoding.UTF8.GetString(buffer.ToArray());
        }
    }
}
