/*
 * Saves GDI+ images as PNG, GIF, BMP or TIFF, and builds multi-page TIFF files whose pages become
 * 1-bit black and white when a bilevel compression is chosen. Raw four-byte-per-pixel buffers turn
 * into 24-bit bitmaps blended over white. Before BMP, TIFF or black-and-white output, CloneToRgb24
 * flattens the image onto a white 24-bit canvas, so transparency always ends up white.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

internal static partial class ImageFrameReader
{
    private static readonly string[] supportedFormats = new[]
    {
        "png",
        "tif",
        "tiff",
        "gif",
        "bmp",
        StringResources.Lookup(2038895518)
    };

    /// <summary>
    /// The argument is lower-cased and compared whole, so ".png" with a leading dot does not match.
    /// </summary>
    public static bool IsSupportedFormat(string extension)
    {
        return supportedFormats.Contains((extension ?? string.Empty).ToLowerInvariant());
    }

    /// <summary>
    /// The format is matched case-insensitively. Quality is used only for TIFF and is clamped to
    /// 1..100, so 0 becomes 1 and 250 becomes 100. Any other format name throws ArgumentException.
    /// </summary>
    public static void SaveImage(Image image, string path, string format, int quality)
    {
        switch ((format ?? string.Empty).ToLowerInvariant())
        {
            case "tif":
            case "tiff":
                // The 24-bit copy is disposed here, but the caller's image is not.
                using (var bitmap = CloneToRgb24(image))
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, Math.Max(1, Math.Min(100, quality)));
                    bitmap.Save(path, FindEncoder("image/tiff"), parameters);
                }

                break;
            case "bmp":
                using (var bitmap = CloneToRgb24(image))
                    bitmap.Save(path, ImageFormat.Bmp);

                break;
            // GIF and PNG are written straight from the caller's image, keeping its own pixel
            // format and transparency.
            case "gif":
                image.Save(path, ImageFormat.Gif);
                break;
            case "png":
                image.Save(path, ImageFormat.Png);
                break;
            default:
                throw new ArgumentException("不支持的图片输出格式：" + format, nameof(format));
        }
    }

    /// <summary>
    /// Takes ownership of every page and disposes each one: after conversion, after it is appended,
    /// or, for the first frame, in the finally block. Callers must not touch the bitmaps
    /// afterwards. Returns the frame count, and throws InvalidDataException on an empty sequence,
    /// in which case no file was written.
    /// </summary>
    public static int SaveMultiPageTiff(IEnumerable<Bitmap> pages, string path, string compression)
    {
        Bitmap first = null;
        var compressionValue = ParseCompression(compression);
        // CCITT3, CCITT4 and RLE are bilevel codecs, so pages are reduced to 1-bit first. LZW and
        // None keep each page as given.
        var bilevel = compressionValue == EncoderValue.CompressionCCITT3 || compressionValue == EncoderValue.CompressionCCITT4 ||
                      compressionValue == EncoderValue.CompressionRle;
        var encoder = FindEncoder("image/tiff");
        var count = 0;
        try
        {
            foreach (var page in pages)
            {
                Bitmap frame = page;
                if (bilevel)
                {
                    frame = ToBlackAndWhite(page);
                    page.Dispose();
                }

                using (var parameters = new EncoderParameters(2))
                {
                    parameters.Param[1] = new EncoderParameter(Encoder.Compression, (int) compressionValue);
                    // The first frame opens the file with Save and stays alive as the target of
                    // every later SaveAdd. Later frames only need to live until their SaveAdd
                    // returns.
                    if (first == null)
                    {
                        first = frame;
                        parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, 18L);
                        first.Save(path, encoder, parameters);
                    }
                    else
                    {
                        parameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, 23L);
                        using (frame)
                            first.SaveAdd(frame, parameters);
                    }

                    count++;
                }
            }

            // The closing SaveAdd, which takes only a parameter set, ends the multi-frame
            // sequence. It must run before first is disposed.
            if (first != null)
                using (var flushParameters = new EncoderParameters(1))
                {
                    flushParameters.Param[0] = new EncoderParameter(Encoder.SaveFlag, 20L);
                    first.SaveAdd(flushParameters);
                }
        }
        finally
        {
            first?.Dispose();
        }

        if (count == 0)
            throw new InvalidDataException("输入内容不包含可保存的 TIFF 页：" + path);
        return count;
    }

    /// <summary>
    /// Trimmed and case-insensitive, so " ccitt4 " gives CCITT4. Null, empty and unknown names fall
    /// back to LZW.
    /// </summary>
    internal static EncoderValue ParseCompression(string compression)
    {
        switch ((compression ?? string.Empty).Trim().ToUpperInvariant())
        {
            case "NONE":
                return EncoderValue.CompressionNone;
            case "CCITT3":
                return EncoderValue.CompressionCCITT3;
            case "CCITT4":
                return EncoderValue.CompressionCCITT4;
            case "RLE":
                return EncoderValue.CompressionRle;
            default:
                return EncoderValue.CompressionLZW;
        }
    }

    /// <summary>
    /// Expects a tightly packed buffer of width × height × 4 bytes, with the fourth byte of each
    /// pixel as alpha. The first three bytes are blended and copied in order, so they are blue
    /// first, as Docnet's page images and the bitmap's memory both have them. The caller must
    /// dispose the result.
    /// </summary>
    public static Bitmap CreateBitmapFromRgba(byte[] rgba, int width, int height, int dpi)
    {
        var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        bitmap.SetResolution(dpi, dpi);
        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        try
        {
            // Rows go to Scan0 + y × Stride one at a time because GDI+ pads rows to four bytes:
            // width 5 needs 15 bytes but has a stride of 16.
            var row = new byte[width * 3];
            for (var y = 0; y < height; y++)
            {
                var offset = y * width * 4;
                for (var x = 0; x < width; x++)
                {
                    var alpha = rgba[offset + 3];
                    row[x * 3] = BlendChannel(rgba[offset], alpha);
                    row[x * 3 + 1] = BlendChannel(rgba[offset + 1], alpha);
                    row[x * 3 + 2] = BlendChannel(rgba[offset + 2], alpha);
                    offset += 4;
                }

                System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        return bitmap;
    }

    /// <summary>
    /// Composites over white with integer arithmetic: alpha 255 returns the value, alpha 0 returns
    /// 255, and value 0 at alpha 128 gives 255 × 127 / 255 = 127.
    /// </summary>
    private static byte BlendChannel(byte value, int alpha)
    {
        return (byte) ((value * alpha + 255 * (255 - alpha)) / 255);
    }

    public static Bitmap CloneToRgb24(Image image)
    {
        var result = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
        result.SetResolution(NormalizeResolution(image.HorizontalResolution), NormalizeResolution(image.VerticalResolution));
        using (var graphics = Graphics.FromImage(result))
        {
            graphics.Clear(Color.White);
            // Drawing into a pixel-sized rectangle keeps the pixel dimensions whatever the source
            // dpi.
            graphics.DrawImage(image, new Rectangle(0, 0, result.Width, result.Height));
        }
        return result;
    }

    public static Bitmap ToBlackAndWhite(Image image)
    {
        using (var source = CloneToRgb24(image))
        {
            var width = source.Width;
            var height = source.Height;
            var result = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
            result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            var bounds = new Rectangle(0, 0, width, height);
            var sourceData = source.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            var resultData = result.LockBits(bounds, ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            try
            {
                var sourceRow = new byte[width * 3];
                var bits = new byte[resultData.Stride];
                for (var y = 0; y < height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(sourceData.Scan0 + y * sourceData.Stride, sourceRow, 0, sourceRow.Length);
                    Array.Clear(bits, 0, bits.Length);
                    for (var x = 0; x < width; x++)
                    {
                        var offset = x * 3;
                        // 24-bit memory holds blue, green, red, so index 2 takes the 299 weight. A
                        // pixel with red 200, green 100, blue 50 gives (59800 + 58700 + 5700) /
                        // 1000 = 124 and stays 0. For pixel 10, the code sets mask 128 >> 2 in
                        // byte 1.
                        if ((sourceRow[offset + 2] * 299 + sourceRow[offset + 1] * 587 + sourceRow[offset] * 114) / 1000 >= 128)
                            bits[x >> 3] |= (byte) (128 >> (x & 7));
                    }

                    System.Runtime.InteropServices.Marshal.Copy(bits, 0, resultData.Scan0 + y * resultData.Stride, bits.Length);
                }
            }
            finally
            {
                source.UnlockBits(sourceData);
                result.UnlockBits(resultData);
            }

            return result;
        }
    }

    /// <summary>
    /// The whole file is read first so the file is not kept open. The MemoryStream stays undisposed
    /// because GDI+ needs it for the lifetime of the Image.
    /// </summary>
    public static Image LoadImage(string path)
    {
        return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
    }

    private static float NormalizeResolution(float resolution)
    {
        // Any value not above 1, including 0, negatives and NaN (for which the comparison is
        // false), becomes 96 dpi.
        if (!(resolution > 1f))
            return 96f;
        return resolution;
    }

    private static ImageCodecInfo FindEncoder(string mimeType)
    {
        // First throws InvalidOperationException when no installed encoder has this MIME type.
        return ImageCodecInfo.GetImageEncoders().First(item => item.MimeType == mimeType);
    }
}
