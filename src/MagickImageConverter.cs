/*
 * Bridges ImageMagick and GDI+ bitmaps: it reads files whose extension is listed in ReadFormats
 * and writes bitmaps in the formats listed in SaveFormats. LoadBitmap decodes only the first frame
 * and passes it through an in-memory PNG. It returns a GDI+ Bitmap that carries the source
 * resolution. SaveBitmap makes the same PNG hop in reverse before writing the target format. Both
 * call EnsureInitialized first. That method writes ImageMagick's configuration files into
 * CacheDirectory and initializes the library once per process under InitLock. A failed attempt is
 * remembered, and every later call then throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ImageMagick;
using ImageMagick.Configuration;
using log4net;

internal static class MagickImageConverter
{
    /// <summary>
    /// Three states: null means initialization has not been tried, true means it succeeded, and
    /// false means it failed and must not be retried.
    /// </summary>
    private static bool? initialized;
    private static readonly ILog Log = LogManager.GetLogger(typeof(MagickImageConverter));
    /// <summary>
    /// Keyed by extension as Path.GetExtension returns it, compared without regard to case; several
    /// extensions may map to one format. A format found here is tried first, and ReadImage falls
    /// back to content detection.
    /// </summary>
    private static readonly Dictionary<string, MagickFormat> ReadFormats = new Dictionary<string, MagickFormat>(StringComparer.OrdinalIgnoreCase)
    {
        { StringResources.Lookup(2038894995), MagickFormat.Psd },
        { StringResources.Lookup(2038895066), MagickFormat.Psb },
        { StringResources.Lookup(2038895057), MagickFormat.WebP },
        { StringResources.Lookup(2038895045), MagickFormat.Heic },
        { StringResources.Lookup(2038895097), MagickFormat.Heic },
        { StringResources.Lookup(2038895085), MagickFormat.Avif },
        { StringResources.Lookup(2038895073), MagickFormat.Jp2 },
        { StringResources.Lookup(2038896148), MagickFormat.Jp2 },
        { StringResources.Lookup(2038896139), MagickFormat.Jp2 },
        { StringResources.Lookup(2038896190), MagickFormat.J2k },
        { StringResources.Lookup(2038896181), MagickFormat.Tga },
        { StringResources.Lookup(2038896168), MagickFormat.Rsvg },
        { StringResources.Lookup(2038919574), MagickFormat.Rsvg }
    };
    /// <summary>
    /// Keyed by the format name a caller passes to SaveBitmap, not by extension. Check IsSaveFormat
    /// first, because SaveBitmap indexes this table directly.
    /// </summary>
    private static readonly Dictionary<string, MagickFormat> SaveFormats = new Dictionary<string, MagickFormat>(StringComparer.OrdinalIgnoreCase)
    {
        { StringResources.Lookup(2038897860), MagickFormat.WebP },
        { StringResources.Lookup(2038897960), MagickFormat.Jp2 },
        { StringResources.Lookup(2038897902), MagickFormat.Psd },
        { StringResources.Lookup(2038897936), MagickFormat.Tga },
        { StringResources.Lookup(2038897926), MagickFormat.Svg },
        { StringResources.Lookup(2038919562), MagickFormat.Eps3 }
    };
    private static readonly object InitLock = new object();
    /// <summary>
    /// Read when EnsureInitialized first runs; changing it after a successful initialization does
    /// not move the library's configuration.
    /// </summary>
    internal static string CacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringResources.Lookup(2038909646), StringResources.Lookup(2038914857));
    public static bool IsSupportedExtension(string path)
    {
        // A null path is passed on as an empty string, so null does not throw here.
        return ReadFormats.ContainsKey(Path.GetExtension(path ?? string.Empty));
    }
    public static bool IsSaveFormat(string formatName)
    {
        return SaveFormats.ContainsKey(formatName ?? string.Empty);
    }
    /// <summary>
    /// Returns a new Bitmap that the caller owns and must dispose.
    /// </summary>
    public static Bitmap LoadBitmap(string path)
    {
        EnsureInitialized();
        byte[] data = File.ReadAllBytes(path);
        // An unlisted extension leaves the format Unknown, so ImageMagick detects the type from
        // the file's bytes.
        if (!ReadFormats.TryGetValue(Path.GetExtension(path), out MagickFormat format))
        {
            format = MagickFormat.Unknown;
        }

        using (var image = ReadImage(data, format))
        {
            // Applies the orientation stored in the image's metadata, so the pixels come out
            // upright before the PNG hop.
            image.AutoOrient();
            using (var stream = new MemoryStream())
            {
                // PNG32 keeps the alpha channel when the source has one; otherwise PNG24 avoids an
                // unused channel.
                image.Write(stream, image.HasAlpha ? MagickFormat.Png32 : MagickFormat.Png24);
                stream.Position = 0;
                using (var source = Image.FromStream(stream))
                {
                    // Copies the pixels so the returned bitmap does not depend on the memory
                    // stream. GDI+ needs that stream kept open for an image loaded from it, and
                    // this block disposes it on exit.
                    var bitmap = new Bitmap(source);
                    var resolution = GetResolution(image.Density);
                    bitmap.SetResolution(resolution.Width, resolution.Height);
                    return bitmap;
                }
            }
        }
    }

    /// <summary>
    /// A known format is tried first, and on a MagickException the bytes are read again with format
    /// detection. An Unknown format gets only the detection attempt, so its errors reach the
    /// caller.
    /// </summary>
    private static MagickImage ReadImage(byte[] data, MagickFormat format)
    {
        if (format == MagickFormat.Unknown)
        {
            return new MagickImage(data, CreateReadSettings(format));
        }

        try
        {
            return new MagickImage(data, CreateReadSettings(format));
        }
        catch (MagickException exception)
        {
            Log.Info(StringResources.Lookup(2038919552) + format + StringResources.Lookup(2038902627) + exception.Message + StringResources.Lookup(2038919637));
            return new MagickImage(data, CreateReadSettings(MagickFormat.Unknown));
        }
    }

    private static MagickReadSettings CreateReadSettings(MagickFormat format)
    {
        // Only the first frame is read, so layered or multi-frame files yield a single image, and
        // transparent areas stay transparent instead of being filled.
        var settings = new MagickReadSettings
        {
            FrameIndex = 0,
            FrameCount = 1,
            BackgroundColor = MagickColors.Transparent
        };
        if (format != MagickFormat.Unknown)
        {
            settings.Format = format;
        }

        return settings;
    }
    /// <summary>
    /// Throws KeyNotFoundException for a formatName not in SaveFormats. The bitmap is encoded to
    /// PNG in memory and reread by ImageMagick, which then writes the requested format.
    /// </summary>
    public static void SaveBitmap(Bitmap bitmap, string path, string formatName, int quality)
    {
        EnsureInitialized();
        MagickFormat format = SaveFormats[formatName];
        byte[] pngData;
        MagickImage image;
        using (var buffer = new MemoryStream())
        {
            bitmap.Save(buffer, System.Drawing.Imaging.ImageFormat.Png);
            pngData = buffer.ToArray();
        }
        image = new MagickImage(pngData, CreateReadSettings(MagickFormat.Png));
        using (image)
        {
            // Carries the bitmap's DPI into the output so the saved file keeps the same physical
            // size.
            image.Density = new Density(bitmap.HorizontalResolution, bitmap.VerticalResolution, DensityUnit.PixelsPerInch);
            if (format == MagickFormat.WebP || format == MagickFormat.Jp2)
            {
                // Quality is clamped to 1..100, so 0 becomes 1 and 150 becomes 100. Other formats
                // ignore the quality argument.
                image.Quality = (uint)Math.Max(1, Math.Min(100, quality));
            }

            // EPS output gets a white background with alpha flattened away, and Zip compression
            // for the embedded image data.
            if (format == MagickFormat.Eps3)
            {
                image.BackgroundColor = MagickColors.White;
                image.Alpha(AlphaAction.Remove);
                image.Settings.Compression = CompressionMethod.Zip;
            }

            DocumentConverter.DeleteIfExists(path);
            using (var output = File.Create(path))
            {
                image.Write(output, format);
            }
        }
    }
    /// <summary>
    /// Converts ImageMagick density to dots per inch for GDI+. A missing density, or one of 1 or
    /// less, falls back to 96 by 96. Pixels per centimeter are scaled by 2.54, so 118.11 becomes
    /// about 300, and any other unit is used as is.
    /// </summary>
    private static SizeF GetResolution(Density density)
    {
        if (density == null || density.X <= 1 || density.Y <= 1)
        {
            return new SizeF(96f, 96f);
        }

        double factor = density.Units == DensityUnit.PixelsPerCentimeter ? 2.54 : 1;
        return new SizeF((float)(density.X * factor), (float)(density.Y * factor));
    }

    private static void EnsureInitialized()
    {
        lock (InitLock)
        {
            if (initialized == true)
            {
                return;
            }

            if (initialized == false)
            {
                throw new InvalidOperationException(StringResources.Lookup(2038919664));
            }

            try
            {
                var files = ConfigurationFiles.Default;
                // The policy file's content is replaced before the files are written, so the
                // policy file in CacheDirectory carries this content.
                files.Policy.Data = StringResources.Lookup(2038920766);
                Directory.CreateDirectory(CacheDirectory);
                foreach (var file in files.All)
                {
                    WriteConfigFile(Path.Combine(CacheDirectory, file.FileName), file.Data);
                }

                // Initialize must come after the writes so ImageMagick finds every configuration
                // file in CacheDirectory.
                MagickNET.Initialize(CacheDirectory);
                initialized = true;
                Log.Info(StringResources.Lookup(2038921143) + MagickNET.ImageMagickVersion + StringResources.Lookup(2038921122) + MagickNET.Version + StringResources.Lookup(2038921166) + CacheDirectory);
            }
            catch (Exception exception)
            {
                // Recording the failure makes later calls throw at once instead of repeating a
                // setup that already failed; the original exception is rethrown to this caller.
                initialized = false;
                Log.Error(StringResources.Lookup(2038921197), exception);
                throw;
            }
        }
    }
    /// <summary>
    /// Rewrites a configuration file only when its content differs, so a file that is already
    /// correct is left untouched.
    /// </summary>
    private static void WriteConfigFile(string path, string content)
    {
        if (File.Exists(path) && File.ReadAllText(path) == content)
        {
            return;
        }

        try
        {
            File.WriteAllText(path, content);
        }
        catch (IOException)
        {
            // An IOException on write is ignored as long as the file already holds the expected
            // content, for example when another process wrote it first; otherwise it is rethrown.
            if (File.ReadAllText(path) != content)
            {
                throw;
            }
        }
    }
}
