/*
 * Holds an image as a list of encoded image files, one byte array per page, read and replaced by
 * page number from 1. The SetImage overloads pass content through Frames and Detect. Frames splits
 * a multi-page TIFF into single-page TIFFs. Detect sets ImageFormat from the leading bytes of the
 * content. GetImage returns the stored bytes, and GetRasterImage decodes them with the LEADTOOLS
 * codecs given to the constructor. Pages are stored as given, except when a TIFF is split.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Leadtools;
using Leadtools.Codecs;

namespace cyviRix.ApplicationServer.Images
{
    /// <summary>
    /// An image of one or more pages (a multi-page TIFF has several), each kept as the bytes of an
    /// image file. Pages are numbered from 1.
    /// </summary>
    public class PrmImage : IDisposable
    {
        private readonly RasterCodecs codecs;
        /// <summary>
        /// Index i holds page i + 1, and each entry is the complete bytes of an encoded image file.
        /// </summary>
        private readonly List<byte[]> pages = new List<byte[]>();

        public PrmImage(RasterCodecs codecs)
        {
            // Only GetRasterImage uses the codecs, and Dispose does not release them.
            this.codecs = codecs;
        }

        /// <summary>The format of the image last set.</summary>
        public ImageFormats ImageFormat { get; private set; }

        public int PageCount => pages.Count;

        /// <summary>TIFF files hold several pages; other formats one.</summary>
        public static bool SupportsNativeMultiPage(ImageFormats format)
        {
            return format == ImageFormats.Tiff;
        }

        public static RasterImageFormat ConvertImageFormat(ImageFormats format)
        {
            switch (format)
            {
                case ImageFormats.Png:
                    return RasterImageFormat.Png;
                case ImageFormats.Bmp:
                    return RasterImageFormat.Bmp;
                case ImageFormats.Gif:
                    return RasterImageFormat.Gif;
                case ImageFormats.Tiff:
                    return RasterImageFormat.Tif;
                default:
                    // Both None and Jpeg reach this branch, so an image whose format was not
                    // detected is written as JPEG.
                    return RasterImageFormat.Jpeg;
            }
        }

        /// <summary>
        /// Sets a page. A file of several pages replaces the whole image, one page each.
        /// </summary>
        public void SetImage(int pageNumber, byte[] content)
        {
            List<byte[]> frames = Frames(content);
            ImageFormat = Detect(content);
            // A file with several pages ignores pageNumber and replaces every page.
            if (frames.Count > 1)
            {
                pages.Clear();
                pages.AddRange(frames);
                return;
            }

            // Gaps before the target page are filled with copies of the same content. For example,
            // setting page 3 on an empty image adds the content twice here and once below, which
            // gives three equal pages.
            while (pages.Count < pageNumber - 1)
            {
                pages.Add(content);
            }
            // A pageNumber below 1 gives a negative index, and the list indexer then throws
            // ArgumentOutOfRangeException.
            if (pageNumber - 1 < pages.Count)
            {
                pages[pageNumber - 1] = content;
            }
            else
            {
                pages.Add(content);
            }
        }

        /// <summary>Replaces the image with these pages.</summary>
        public void SetImage(byte[][] pageContents)
        {
            pages.Clear();
            pages.AddRange(pageContents);
            // Only the first page decides the format. An empty array leaves no pages and the
            // format None.
            ImageFormat = pageContents.Length > 0 ? Detect(pageContents[0]) : ImageFormats.None;
        }

        /// <summary>Replaces the image with the pages of this file.</summary>
        public void SetImage(byte[] content)
        {
            pages.Clear();
            pages.AddRange(Frames(content));
            ImageFormat = Detect(content);
        }

        public byte[] GetImage(int pageNumber)
        {
            // A page number outside 1 to PageCount throws ArgumentOutOfRangeException.
            return pages[pageNumber - 1];
        }

        public RasterImage GetRasterImage(int pageNumber)
        {
            using (var stream = new MemoryStream(pages[pageNumber - 1]))
            {
                return codecs.Load(stream);
            }
        }

        public void Dispose()
        {
            pages.Clear();
        }

        private static List<byte[]> Frames(byte[] content)
        {
            // Only TIFF content is split, so any other format stays a single page.
            if (Detect(content) != ImageFormats.Tiff)
            {
                return new List<byte[]> { content };
            }

            var frames = new List<byte[]>();
            using (var stream = new MemoryStream(content))
            using (Image image = Image.FromStream(stream))
            {
                int count = image.GetFrameCount(FrameDimension.Page);
                if (count < 2)
                {
                    // A TIFF with one page keeps its original bytes and is not re-encoded.
                    return new List<byte[]> { content };
                }
                for (int i = 0; i < count; i++)
                {
                    image.SelectActiveFrame(FrameDimension.Page, i);
                    using (var frame = new Bitmap(image))
                    using (var output = new MemoryStream())
                    {
                        // The copy is given the source page's resolution before it is saved as a
                        // separate single-page TIFF.
                        frame.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                        frame.Save(output, System.Drawing.Imaging.ImageFormat.Tiff);
                        frames.Add(output.ToArray());
                    }
                }
            }
            return frames;
        }

        private static ImageFormats Detect(byte[] content)
        {
            // Null content, or content shorter than four bytes, gives None, which also keeps the
            // two-byte reads below within range.
            if (content == null || content.Length < 4)
            {
                return ImageFormats.None;
            }
            if (content[0] == 0xFF && content[1] == 0xD8)
            {
                return ImageFormats.Jpeg;
            }
            if (content[0] == 0x89 && content[1] == 0x50)
            {
                return ImageFormats.Png;
            }
            if (content[0] == 0x42 && content[1] == 0x4D)
            {
                return ImageFormats.Bmp;
            }
            if (content[0] == 0x47 && content[1] == 0x49)
            {
                return ImageFormats.Gif;
            }
            // Two different leading pairs are accepted as TIFF.
            if ((content[0] == 0x49 && content[1] == 0x49) || (content[0] == 0x4D && content[1] == 0x4D))
            {
                return ImageFormats.Tiff;
            }
            return ImageFormats.None;
        }
    }
}
