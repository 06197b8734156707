/*
 * Stand-in for the paid Aspose.Imaging library, which is not part of this build. The program
 * lists the format names (by reflection), builds save options and names the image type; the
 * option classes are plain data, and nothing here loads or saves an image.
 */
namespace Aspose.Imaging
{
    public enum FileFormat
    {
        Undefined,
        Custom,
        Bmp,
        Gif,
        Jpeg,
        Png,
        Tiff,
        Psd,
        Pdf,
        Ico,
        Jpeg2000,
        Djvu,
        Webp,
        Emf,
        Dicom,
        Svg,
        Wmf,
        Dng,
        Odg,
        Eps,
        Cdr,
        Cmx,
        Otg,
        Html5Canvas,
        Apng,
        Tga,
        Dxf,
        Emz,
        Wmz,
        Svgz,
        FOdg,
        Avif,
        BigTiff
    }

    public abstract class Image
    {
    }

    public abstract class ImageOptionsBase
    {
    }
}

namespace Aspose.Imaging.FileFormats.Jpeg2000
{
    public enum Jpeg2000Codec
    {
        Jp2
    }
}

namespace Aspose.Imaging.ImageOptions
{
    public class ApngOptions : ImageOptionsBase
    {
    }

    public class BmpOptions : ImageOptionsBase
    {
    }

    public class DicomOptions : ImageOptionsBase
    {
    }

    public class EmfOptions : ImageOptionsBase
    {
    }

    public class GifOptions : ImageOptionsBase
    {
    }

    public class Html5CanvasOptions : ImageOptionsBase
    {
    }

    public class Jpeg2000Options : ImageOptionsBase
    {
        public Aspose.Imaging.FileFormats.Jpeg2000.Jpeg2000Codec Codec { get; set; }
    }

    public class JpegOptions : ImageOptionsBase
    {
        public int Quality { get; set; }
    }

    public class PngOptions : ImageOptionsBase
    {
    }

    public class PsdOptions : ImageOptionsBase
    {
    }

    public class SvgOptions : ImageOptionsBase
    {
    }

    public class TgaOptions : ImageOptionsBase
    {
    }

    public class WebPOptions : ImageOptionsBase
    {
    }

    public class WmfOptions : ImageOptionsBase
    {
    }
}
