// Stand-in for LEADTOOLS imaging (a commercial toolkit that cannot be had): the raster image, codecs and image-processing commands the attachment printing calls, working on System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Leadtools
{
    public enum RasterImageFormat
    {
        Jpeg,
        Png,
        Bmp,
        Gif,
        Tif
    }

    public enum RasterGrayscaleMode
    {
        None,
        OrderedNormal
    }

    public enum RasterSizeFlags
    {
        None
    }

    /// <summary>One page of an image, held as a bitmap.</summary>
    public class RasterImage : IDisposable
    {
        internal Bitmap Bitmap;
        private int bitsPerPixel;

        internal RasterImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
            bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
            GrayscaleMode = RasterGrayscaleMode.None;
        }

        public int Width => Bitmap.Width;

        public int Height => Bitmap.Height;

        public int XResolution
        {
            get { return (int)Math.Round(Bitmap.HorizontalResolution); }
            set { Bitmap.SetResolution(value, Bitmap.VerticalResolution); }
        }

        public int YResolution
        {
            get { return (int)Math.Round(Bitmap.VerticalResolution); }
            set { Bitmap.SetResolution(Bitmap.HorizontalResolution, value); }
        }

        public int BitsPerPixel
        {
            get { return bitsPerPixel; }
            internal set { bitsPerPixel = value; }
        }

        public RasterGrayscaleMode GrayscaleMode { get; internal set; }

        internal void Replace(Bitmap bitmap)
        {
            float x = Bitmap.HorizontalResolution;
            float y = Bitmap.VerticalResolution;
            Bitmap.Dispose();
            bitmap.SetResolution(x, y);
            Bitmap = bitmap;
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }
    }
}

namespace Leadtools.Codecs
{
    public enum CodecsSavePageMode
    {
        Append,
        Overwrite
    }

    /// <summary>Reads and writes images through System.Drawing's codecs.</summary>
    public class RasterCodecs : IDisposable
    {
        /// <summary>The first page of the image in the stream.</summary>
        public RasterImage Load(Stream stream)
        {
            using (Image image = Image.FromStream(stream))
            {
                var bitmap = new Bitmap(image);
                float x = image.HorizontalResolution, y = image.VerticalResolution;
                bitmap.SetResolution(x > 0 ? x : 96, y > 0 ? y : 96); // a file that names no resolution reads as 96 dpi
                return new RasterImage(bitmap);
            }
        }

        /// <summary>Writes the image in the format asked for; the page numbers and mode do not change the output.</summary>
        public void Save(RasterImage image, Stream stream, RasterImageFormat format, int bitsPerPixel, int firstPage, int lastPage, int firstSavePageNumber, CodecsSavePageMode pageMode)
        {
            // The bitsPerPixel argument is ignored here too, so the bitmap is written at its own
            // depth; in LEADTOOLS a nonzero value converts the image to that depth before writing
            // it.
            image.Bitmap.Save(stream, Format(format));
        }

        private static ImageFormat Format(RasterImageFormat format)
        {
            switch (format)
            {
                case RasterImageFormat.Png:
                    return ImageFormat.Png;
                case RasterImageFormat.Bmp:
                    return ImageFormat.Bmp;
                case RasterImageFormat.Gif:
                    return ImageFormat.Gif;
                case RasterImageFormat.Tif:
                    return ImageFormat.Tiff;
                default:
                    return ImageFormat.Jpeg;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Leadtools.ImageProcessing
{
    public enum ColorResolutionCommandPaletteFlags
    {
        None,
        Fixed
    }

    /// <summary>Resamples the image to a new pixel size.</summary>
    public class SizeCommand
    {
        private readonly int width;
        private readonly int height;

        public SizeCommand(int width, int height, RasterSizeFlags flags)
        {
            this.width = width;
            this.height = height;
        }

        public void Run(RasterImage image)
        {
            image.Replace(new Bitmap(image.Bitmap, Math.Max(1, width), Math.Max(1, height)));
        }
    }

    /// <summary>Turns the image into shades of grey.</summary>
    public class GrayscaleCommand
    {
        private readonly int bitsPerPixel;

        public GrayscaleCommand(int bitsPerPixel)
        {
            this.bitsPerPixel = bitsPerPixel;
        }

        public void Run(RasterImage image)
        {
            Bitmap source = image.Bitmap;
            var gray = new Bitmap(source.Width, source.Height);
            using (Graphics g = Graphics.FromImage(gray))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix(new[]
                {
                    new[] { 0.299f, 0.299f, 0.299f, 0f, 0f },
                    new[] { 0.587f, 0.587f, 0.587f, 0f, 0f },
                    new[] { 0.114f, 0.114f, 0.114f, 0f, 0f },
                    new[] { 0f, 0f, 0f, 1f, 0f },
                    new[] { 0f, 0f, 0f, 0f, 1f }
                }));
                g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            // Only the recorded depth changes below: the pixels stay in a 32-bit colour bitmap
            // with equal red, green and blue. LEADTOOLS' GrayscaleCommand converts the image data
            // itself to the grey depth asked for.
            image.Replace(gray);
            image.GrayscaleMode = RasterGrayscaleMode.OrderedNormal;
            image.BitsPerPixel = bitsPerPixel;
        }
    }

    /// <summary>Records the colour depth the image is to be written with.</summary>
    public class ColorResolutionCommand
    {
        public int BitsPerPixel { get; set; }

        public ColorResolutionCommandPaletteFlags PaletteFlags { get; set; }

        public void Run(RasterImage image)
        {
            // PaletteFlags are not used and no pixel changes, unlike LEADTOOLS, where the command
            // converts the image data to the new depth.
            image.BitsPerPixel = BitsPerPixel;
        }
    }
}
