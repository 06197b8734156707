/*
 * Stand-in for the paid Aspose.Slides library, which is not part of this build. The program only
 * lists these format names (by reflection), so the enums are all there is.
 */
namespace Aspose.Slides
{
    public enum LoadFormat
    {
        Auto,
        Ppt,
        Pps,
        Pptx,
        Ppsx,
        Odp,
        Potx,
        Pptm,
        Ppsm,
        Potm,
        Otp,
        Ppt95,
        Pot,
        Fodp,
        Unknown
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pdf,
        Xps,
        Pptx,
        Ppsx,
        Tiff,
        Odp,
        Pptm,
        Ppsm,
        Potx,
        Potm,
        Html,
        Swf,
        Otp,
        Pps,
        Pot,
        Fodp,
        Gif,
        Html5,
        Md,
        Xml
    }
}
