// Stand-in for TX Text Control (a commercial document engine that cannot be had): images in the text, kept as PNG or JPEG data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TXTextControl
{
    public class Image
    {
        internal readonly Span Span;
        internal byte[] Data;
        internal int PixelWidth;
        internal int PixelHeight;
        internal int WidthTwips;
        internal int HeightTwips;

        public Image()
        {
            Span = new Span(SpanKind.Object, this);
            HorizontalScaling = 100;
            VerticalScaling = 100;
        }

        /// <summary>Takes a copy of the picture as PNG, sized by its resolution.</summary>
        public Image(System.Drawing.Image image)
            : this()
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                Data = stream.ToArray();
            }
            float dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 96f;
            float dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : 96f;
            SetSize(image.Width, image.Height, (int)Math.Round(image.Width * 1440 / dpiX), (int)Math.Round(image.Height * 1440 / dpiY));
        }

        /// <summary>The 0-based position of the image in the text.</summary>
        public int TextPosition => Span.Part != null ? Span.Pos : -1;

        /// <summary>In twips, before scaling.</summary>
        public System.Drawing.Size Size => new System.Drawing.Size(WidthTwips, HeightTwips);

        /// <summary>In percent.</summary>
        public int HorizontalScaling { get; set; }

        /// <summary>In percent.</summary>
        public int VerticalScaling { get; set; }

        public ImageSaveMode SaveMode { get; set; }

        /// <summary>The file the image is read from when it is added.</summary>
        public string FileName { get; set; }

        public int FilterIndex { get; set; }

        public int ExportFilterIndex { get; set; }

        public int ExportCompressionQuality { get; set; }

        public int ExportMaxResolution { get; set; }

        internal void SetSize(int pixelWidth, int pixelHeight, int widthTwips, int heightTwips)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            WidthTwips = widthTwips;
            HeightTwips = heightTwips;
        }

        /// <summary>Takes image data (PNG or JPEG) at 96 dpi unless the size in twips is known.</summary>
        internal void SetData(byte[] data, int widthTwips, int heightTwips)
        {
            Data = data;
            int w, h;
            if (!ImageHeader.TryReadSize(data, out w, out h))
            {
                w = widthTwips > 0 ? widthTwips / 15 : 1;
                h = heightTwips > 0 ? heightTwips / 15 : 1;
            }
            SetSize(w, h, widthTwips > 0 ? widthTwips : w * 15, heightTwips > 0 ? heightTwips : h * 15);
        }

        internal void LoadFile()
        {
            if (Data == null && !string.IsNullOrEmpty(FileName))
            {
                if (!File.Exists(FileName))
                    throw new FileNotFoundException("The image file was not found.", FileName);
                SetData(File.ReadAllBytes(FileName), 0, 0);
            }
            // Data that is neither PNG nor JPEG throws here. TX Text Control, by contrast, also
            // loads other formats such as BMP, GIF and TIFF.
            if (Data == null || !ImageHeader.IsPngOrJpeg(Data))
                throw new InvalidOperationException("The TX Text Control stand-in takes PNG and JPEG images only.");
        }
    }

    public class ImageCollection : IEnumerable
    {
        private readonly ServerTextControl control;

        internal ImageCollection(ServerTextControl control)
        {
            this.control = control;
        }

        internal List<Image> Items()
        {
            return control.Body.Owners<Image>(SpanKind.Object);
        }

        public int Count => Items().Count;

        public IEnumerator GetEnumerator()
        {
            return Items().GetEnumerator();
        }

        /// <summary>The image file types that can be added.</summary>
        public string ImportFilters => "PNG|*.png|JPG|*.jpg;*.jpeg";

        /// <summary>Adds the image at a 0-based text position, or at the input position for -1 (the caret then ends after it).</summary>
        public bool Add(Image image, int textPosition)
        {
            image.LoadFile();
            TextPart body = control.Body;
            int at = textPosition < 0 ? body.SelStart : TextPart.Clamp(textPosition, 0, body.Length);
            body.Insert(at, TextPart.ObjectChar.ToString(), body.FormatAt(at));
            body.AddSpan(image.Span, at, 1);
            if (textPosition < 0)
                body.SetSelection(at + 1, 0);
            return true;
        }

        /// <summary>
        /// This stub ignores alignment and insertionMode and always puts the image inline at
        /// textPosition. TX Text Control uses both arguments to place the image relative to the
        /// text.
        /// </summary>
        public bool Add(Image image, HorizontalAlignment alignment, int textPosition, ImageInsertionMode insertionMode)
        {
            return Add(image, textPosition);
        }
    }

    /// <summary>Reads the pixel size from a PNG or JPEG header.</summary>
    internal static class ImageHeader
    {
        internal static bool IsPngOrJpeg(byte[] data)
        {
            return IsPng(data) || IsJpeg(data);
        }

        internal static bool IsPng(byte[] data)
        {
            return data != null && data.Length > 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
        }

        internal static bool IsJpeg(byte[] data)
        {
            return data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8;
        }

        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (IsPng(data))
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return width > 0 && height > 0;
            }
            if (IsJpeg(data))
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}
