/*
 * Copies the frames of a multi-frame image into separate 32-bit ARGB bitmaps, or copies only the
 * first frame when allFrames is false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

internal static partial class ImageFrameReader
{
    internal static IEnumerable<Bitmap> ExtractFrames(Image image, bool allFrames)
    {
        FrameDimension dimension = FrameDimension.Page;
        int frameCount = 1;
        // Any error while reading frame dimensions falls back to a single frame in the Page
        // dimension.
        try
        {
            if (image.FrameDimensionsList.Length != 0)
            {
                dimension = new FrameDimension(image.FrameDimensionsList[0]);
            }
            frameCount = Math.Max(1, image.GetFrameCount(dimension));
        }
        catch (Exception)
        {
        }
        if (!allFrames)
        {
            // The first frame is selected again, since an earlier call may have left another one
            // active.
            if (frameCount > 1)
            {
                image.SelectActiveFrame(dimension, 0);
            }
            frameCount = 1;
        }
        for (int i = 0; i < frameCount; i++)
        {
            if (frameCount > 1)
            {
                image.SelectActiveFrame(dimension, i);
            }
            // Each bitmap is a fresh copy drawn at the source size, so it stays valid after the
            // next frame is selected. Disposing it is left to the caller.
            Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(NormalizeResolution(image.HorizontalResolution), NormalizeResolution(image.VerticalResolution));
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }
            yield return bitmap;
        }
    }
}
