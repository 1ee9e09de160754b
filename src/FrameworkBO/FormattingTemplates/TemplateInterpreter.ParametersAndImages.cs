/*
 * Image, signature and page helpers for a template interpreter that fills a TXTextControl
 * document, plus a static utility class for field names, format conversion and ink markers.
 * Signature data arrives as base64 ink, comma-separated byte text or a base64 bitmap, is turned
 * into a bitmap, sized and inserted inline at the selection start. Two instance fields are shared
 * state. sizingFactor gets a default for each format and is then overridden from the field name by
 * IsolateSizingParameters. overrideScale feeds the RTF picture scaling, and
 * StreamLogoImageToRTFString changes it around its own call. Each TXTextControlUtil converter uses
 * its own short-lived ServerTextControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using cyviRix.Prm.BusinessObject;

using TextField = TXTextControl.TextField;
using InputPosition = TXTextControl.InputPosition;

namespace FrameworkBO.FormattingTemplates
{
    public partial class TemplateInterpreter
    {
        /// <summary>
        /// These are whole field texts that ClearInteractiveFields empties. Matching uses
        /// List.Contains, so a field's Text must equal an entry exactly, including case and any
        /// surrounding characters.
        /// </summary>
        private static readonly List<string> interactiveFieldList = new List<string>()
            {"[{[Signature]}]", "[{[EnterDateSigned]}]", "[{[DateSigned]}]"};

        private enum FontStyles { Bold, Underline, Strike, Italic }

        /// <summary>
        /// TemplateParameters are serializable parameters that aren't dependent on the UI framework (i.e. WinForms)
        /// </summary>
        [Serializable]
        public class TemplateParameters
        {
            public bool includeStrickenAttachments;
            public bool includePrivateVisits;

            /// <summary>
            /// Copies only the stricken-attachment choice; private visits are set to false for
            /// every instance built through this constructor.
            /// </summary>
            public TemplateParameters(ListCustomNotePrint.CustomNoteParameters cnp)
            {
                this.includeStrickenAttachments = cnp.includeStrickenAttachments;
                this.includePrivateVisits = false;
            }

            public bool IncludeStrickenAttachments
            {
                get
                {
                    return includeStrickenAttachments;
                }
            }

            public bool IncludePrivateVisits
            {
                get
                {
                    return includePrivateVisits;
                }
            }
        }

        /// <summary>
        /// A struct, so assigning it or passing it as an argument copies all six fields, and
        /// changing a copy leaves the original unchanged.
        /// </summary>
        public struct UIParameters
        {
            public PRMServerContext ServerContext;
            public bool UseContextObjects;
            public float xDPI;
            public float yDPI;
            public Guid MedicationFilterUid;
            public Guid UserUid;
        }

        /// <summary>
        /// Walks the pages with a single enumerator and deletes the text of each page whose text is
        /// blank, unless an image sits on that page. The enumerator moves on only when a page is
        /// kept. After a deletion the loop continues with e.Current unchanged while pageno
        /// advances. count starts from a fresh GetPages call and drops by one per deletion, so the
        /// loop bound follows the shrinking document.
        /// </summary>
        private static void RemoveEmptyPages(ITextControl textcontrol)
        {
            var pages = textcontrol.GetPages();
            if (pages == null)
            {
                return;
            }

            if (pages.Count < 2 && textcontrol.Images.Count > 0)
            {
                // There is an image in the document, which means pages
                // could be split on the image. So only remove an
                // empty page if there more than one is empty.
                return;
            }

            // Calling MoveNext once up front makes Current the first page before the first
            // iteration.
            var e = pages.GetEnumerator();
            e.MoveNext();
            var count = textcontrol.GetPages().Count;
            for (var pageno = 0; pageno < count; pageno++)
            {
                var currentpage = (TXTextControl.Page) e.Current;
                // The page's own selection supplies selText. The wider selection from Start - 1
                // then replaces it, with a zero length raised to 1 so the selection is never
                // empty.
                currentpage.Select();
                string selText = textcontrol.Selection?.Text;
                textcontrol.Select(currentpage.Start - 1, currentpage.Length != 0 ? currentpage.Length : 1);
                // A page is kept when its text has non-whitespace characters or its length is
                // exactly 1. For example, selText "\r\n" trims to empty, so a page of bare line
                // breaks goes on to the image check.
                if (currentpage.Length == 1 || !string.IsNullOrEmpty(selText?.Trim()))
                {
                    if (!e.MoveNext())
                        break;
                    continue;
                }

                // Removing empty pages got more complicated. Removing the page start to find
                // where the page starts with the page length no longer works if there
                // is an image on a page. Now find out if there is an image on the page,
                // and select the whole page text if an empty page with an image is found.
                bool skip = false;
                int lastImageStart = -1;
                foreach (TXTextControl.Image im in textcontrol.Images)
                {
                    // Moving the input position to each image is how its page number is found.
                    // Page is compared with pageno + 1 because pageno counts from zero. The caret
                    // stays wherever the last checked image put it.
                    textcontrol.InputPosition = new InputPosition(im.TextPosition);
                    if (textcontrol.InputPosition.Page == pageno + 1)
                    {
                        skip = true;
                        break;
                    }

                    // Updated only for images before the first one found on this page. So when no
                    // image is on the page, it holds the text position of the last image in the
                    // collection.
                    lastImageStart = im.TextPosition;
                }

                if (!skip)
                {
                    // The empty page does not have an image.
                    if (currentpage.Number == count && lastImageStart != -1)
                    {
                        // This was determined to be the last page and there is an
                        // image on a previous page, delete everything from
                        // after the image to the end of the text.
                        textcontrol.Select(lastImageStart, textcontrol.Text.Length - lastImageStart);
                    }
                    else
                    {
                        // Not the last page, but an empty page. Select this entire page.
                        textcontrol.Select(currentpage.Start - 1, currentpage.Length);
                    }

                    // Assigning empty text deletes the selection. For example, with count 3, a
                    // deletion at pageno 2 makes count 2, so pageno >= count ends the loop.
                    textcontrol.Selection.Text = "";
                    count--;
                    if (pageno >= count)
                        break;
                    continue;
                }

                // An image was found on this blank page, so the page is kept and the walk moves to
                // the next page.
                if (!e.MoveNext())
                    break;
            }
        }

        /// <summary>
        /// Stretches the whole source to exactly width by height, without keeping its aspect ratio,
        /// and copies the source resolution to the result. The returned bitmap is new and the
        /// caller owns it. A zero size makes the Bitmap constructor throw; for example, a
        /// 1-pixel-wide image scaled by 0.5 in TextToImageIntoField gives (int)0.5 = 0.
        /// </summary>
        public static System.Drawing.Bitmap ScaleBitmap(System.Drawing.Bitmap bitmap, int width, int height) 
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy writes source pixels over the new bitmap instead of blending with it.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.Default;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source beyond its edges, so high-quality sampling at
                    // the border picks up real pixels instead of fading into a transparent fringe.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(bitmap, destRect, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Empties the text of every TextField whose text equals an interactiveFieldList entry;
        /// other fields keep their text. ToList takes a snapshot of the matches before any text
        /// changes.
        /// </summary>
        public static void ClearInteractiveFields(ITextControl textControl)
        {
            var listFields = textControl.TextFields.OfType<TextField>()
                .Where(s => interactiveFieldList.Contains(s.Text)).ToList();

            listFields.ForEach(textField => { textField.Text = string.Empty; });
        }


        //Converts input data into signature ink into field
        private void TextToImageIntoField(string input, string inputFormat, ITextControl textControl,
            TextField field)
        {
            // A null or "ink" format means base64 serialized ink, drawn on white into a
            // DisplaySignatureInkWidth by DisplaySignatureInkHeight bitmap. Every branch inserts
            // its picture inline, centered, at the selection start. A format other than the three
            // handled here inserts nothing.
            if (inputFormat == null || inputFormat == "ink")
            {
                //Default sizing factor for isolating the format element parameter
                sizingFactor = 0.75f;
                // Must come after the default assignment, because IsolateSizingParameters only
                // overwrites sizingFactor when the field name carries a value. For example,
                // SizingFactor="150" turns 0.75 into 1.5.
                IsolateSizingParameters(field.Name);

                TXTextControl.Image img = null;
                try
                {
                    using (var ink = new Microsoft.Ink.Ink())
                    {
                        // Ink here is base64, while ByteArrayToClipboard reads ink as
                        // comma-separated byte text.
                        ink.Load(System.Convert.FromBase64String(input));
                        using (var bitmap = new Bitmap(DisplaySignatureInkWidth, DisplaySignatureInkHeight))
                        {
                            using (var g = Graphics.FromImage(bitmap))
                            {
                                Microsoft.Ink.Renderer renderer;
                                try
                                {
                                    renderer = new Microsoft.Ink.Renderer();
                                    g.Clear(Color.White);
                                    renderer.Scale(1f, 1f);
                                    renderer.Draw(g, ink.Strokes);
                                }
                                finally
                                {
                                    renderer = null;
                                }
                            }

                            img = new TXTextControl.Image(bitmap);
                        }
                    }

                    // Scaling is in percent: a factor of 0.75 gives 75 horizontally and (int)(75 *
                    // 0.666) = 49 vertically.
                    img.HorizontalScaling = (int) (sizingFactor * 100f);
                    img.VerticalScaling = (int) (sizingFactor * 100f * 0.666f);

                    //Stick a final image into the TXTextControl
                    textControl.Images.Add(img, TXTextControl.HorizontalAlignment.Center,
                        textControl.Selection.Start,
                        TXTextControl.ImageInsertionMode.InsertInline);
                }
                catch (TypeLoadException err)
                {
                    // Ink load and COM failures are logged and swallowed, so the field simply gets
                    // no image. Other exceptions, such as a FormatException from bad base64,
                    // propagate.
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        String.Concat("TemplateInterpreter:  Intercepted Microsoft load error: ", err.Message));
                }
                catch (System.Runtime.InteropServices.COMException err)
                {
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        String.Concat("TemplateInterpreter:  Cannot process Ink:  ", err.Message));
                }
            }
            else if (inputFormat == "image")
            {
                //Default sizing factor for isolating the format element parameter
                sizingFactor = 1f;
                IsolateSizingParameters(field.Name);

                Bitmap bitmap = null;
                TXTextControl.Image img;
                
                // This branch has no catch, so bad byte text or undecodable image data propagate
                // to the caller.
                try
                {
                    using (var ms = new System.IO.MemoryStream(this.IntsStringToByteArray(input)))
                    {
                        using (var temp_bitmap = new Bitmap(ms))
                        {
                            // Keeps the aspect ratio and multiplies both sides by sizingFactor. A
                            // 200 by 80 image stays 200 by 80 at the default 1.0, and
                            // SizingFactor="50" gives 100 by 40.
                            int newWidth = (int) (temp_bitmap.Width * sizingFactor);
                            int newHeight = (int) (temp_bitmap.Height * sizingFactor);

                            bitmap = ScaleBitmap(temp_bitmap, newWidth, newHeight);
                        }
                    }

                    img = new TXTextControl.Image(bitmap);
                }
                finally
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }

                //Stick a final image into the TXTextControl
                textControl.Images.Add(img, TXTextControl.HorizontalAlignment.Center,
                    textControl.Selection.Start,
                    TXTextControl.ImageInsertionMode.InsertInline);
            }
            else if (inputFormat == "bitmap")
            {
                //input is base64 encoded signature image
                //Default sizing factor for isolating the format element parameter
                sizingFactor = 0.75f;
                IsolateSizingParameters(field.Name);

                // Unlike "image", the decoded picture is stretched to the fixed signature size
                // whatever its own dimensions. sizingFactor only sets the percentage scaling
                // applied afterwards, as in the ink branch.
                Bitmap bitmap = null;
                TXTextControl.Image img;
                try
                {
                    var bitArr = Convert.FromBase64String(input);
                    using (var ms = new MemoryStream(bitArr))
                    {
                        using (var temp_bitmap = new Bitmap(ms))
                        {
                            bitmap =
                                ScaleBitmap(temp_bitmap, DisplaySignatureInkWidth, DisplaySignatureInkHeight);
                        }
                    }

                    img = new TXTextControl.Image(bitmap);
                }
                finally
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }

                img.HorizontalScaling = (int) (sizingFactor * 100f);
                img.VerticalScaling = (int) (sizingFactor * 100f * 0.666f);

                //Stick a final image into the TXTextControl
                textControl.Images.Add(img, TXTextControl.HorizontalAlignment.Center,
                    textControl.Selection.Start,
                    TXTextControl.ImageInsertionMode.InsertInline);
            }
        }

        //If the string contains format data, extract size contributor for
        //graphics if it exists
        private void IsolateSizingParameters(string nameString)
        {
            // Only names containing formatString are read. The value runs from just after the
            // 15-character marker ` SizingFactor="` to the next double quote, so `
            // SizingFactor="150"` gives 150 / 100f = 1.5. int.Parse throws on text such as "1.5"
            // or an empty value. No range is enforced, so "0" gives a zero factor.
            if (nameString.Contains(formatString))
            {
                int pos = nameString.IndexOf(" SizingFactor=\"");
                if (pos > 0)
                {
                    pos += 15;
                    int pos2 = nameString.IndexOf("\"", pos);
                    if (pos2 > 0)
                    {
                        //sizingFactor is originally expressed as a whole number so divide
                        //and go floating point.  Should be in the range of 50-300
                        //which is really 50.0%-300.0%;  Previously the sizing factor was applied
                        //at the TXTextControl level, so this value isn't likely to change much.
                        sizingFactor = int.Parse(nameString.Substring(pos, pos2 - pos)) / 100f;
                    }
                }
            }
        }

        //Converts input data into signature ink or image to clipboard
        private bool ByteArrayToClipboard(string input, Microsoft.Ink.InkClipboardFormats format, string inputFormat)
        {
            // Returns false only when the ink branch throws, after logging the error. Errors in
            // the "image" branch propagate. A format other than null, "ink" or "image" copies
            // nothing yet returns true.
            if (inputFormat == null || inputFormat == "ink")
            {
                try
                {
                    using (var ink = new Microsoft.Ink.Ink())
                    {
                        ink.Load(this.IntsStringToByteArray(input));
                        ink.ClipboardCopy(null, format, Microsoft.Ink.InkClipboardModes.Default);
                    }
                }
                catch (TypeLoadException err)
                {
                    //Added to allow us to continue in terms of a type load error:
                    //"Could not load file or assembly 'Microsoft.Ink, Version=8.1.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35' 
                    //or one of its dependencies. The system cannot find the file specified.  (Event ID 1003)
                    //This error would have the effect of wiping out the TX control and dumping
                    //us to the manual editor due to the bubble-up exception.
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        String.Concat("TemplateInterpreter:  Intercepted Microsoft load error: ", err.Message));
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException err)
                {
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        String.Concat("TemplateInterpreter:  Cannot load Ink:  ", err.Message));
                    return false;
                }
                catch (Exception err)
                {
                    cyviRix.Framework.Util.Logging.LogMessage(cyviRix.Framework.Util.Logging.MyAppLogger,
                        String.Concat("TemplateInterpreter:  General Exception in Ink:  ", err.Message));
                    return false;
                }
            }
            else if (inputFormat == "image")
            {
                // Clear runs before decoding, so a failed decode leaves the clipboard empty.
                // WinForms clipboard calls need a single-threaded apartment thread.
                System.Windows.Forms.Clipboard.Clear();
                using (var ms = new System.IO.MemoryStream(IntsStringToByteArray(input)))
                {
                    using (var image = Image.FromStream(ms))
                    {
                        System.Windows.Forms.Clipboard.SetImage(image);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Parses decimal byte values, each ended by a comma: "1,2,255," gives {1, 2, 255}. Text
        /// after the last comma is ignored, so "1,2,255" gives only {1, 2}. The first pass counts
        /// commas to size the array and the second parses each piece. byte.Parse throws on values
        /// above 255, on empty pieces such as ",," and on non-numbers.
        /// </summary>
        private byte[] IntsStringToByteArray(string input)
        {
            int size = 0;
            for (int offset = 0; offset < input.Length;)
            {
                int pos = input.Substring(offset).IndexOf(',');
                if (pos == -1)
                    break;
                size++;
                offset += pos + 1;
            }

            byte[] ret = new byte[size];
            int ix = 0;
            for (int i = 0; i < size; i++)
            {
                int pos = input.Substring(ix).IndexOf(',');
                if (pos == -1)
                    break;
                string s = input.Substring(ix, pos);
                ret[i] = byte.Parse(s);
                ix += pos + 1;
            }

            return ret;
        }


        //////////////////////////
        //Miscellaneous Utility //
        //////////////////////////

        /*
         *  Resize the image with a maximum width and height,
         *  maintaining the aspect ratio
         */
        public Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            // Images already within both limits are copied at their own size. The returned bitmap
            // is new in every case and belongs to the caller.
            if (image.Width <= maxWidth && image.Height <= maxHeight)
                return new Bitmap(image);

            // Uses the smaller ratio so both limits hold. A 1200 by 600 image with limits 600 by
            // 600 gets ratios 0.5 and 1.0, uses 0.5, and comes out 600 by 300.
            var ratioX = (double) maxWidth / image.Width;
            var ratioY = (double) maxHeight / image.Height;
            var ratio = Math.Min(ratioX, ratioY);
            var newWidth = (int) (image.Width * ratio);
            var newHeight = (int) (image.Height * ratio);
            Bitmap rtnValue = new Bitmap(newWidth, newHeight);
            Graphics.FromImage(rtnValue).DrawImage(image, 0, 0, newWidth, newHeight);
            return rtnValue;
        }

        /// <summary>
        /// Holds the style flags for a run starting at Start for Length characters. SetCommand
        /// lower-cases the command, so "BOLD" and "bold" both work. It turns on one style per call
        /// and ignores unknown words, so styles only accumulate and nothing here turns one off.
        /// </summary>
        private class MarkUp
        {
            public int Start { get; set; }
            public int Length { get; set; }
            public bool Bold { get; set; }
            public bool Italic { get; set; }
            public TXTextControl.FontUnderlineStyle Underline { get; set; }

            public bool Strikeout { get; set; }

            public void SetCommand(string command)
            {
                switch (command.ToLower())
                {
                    case "bold":
                        Bold = true;
                        break;
                    case "italic":
                        Italic = true;
                        break;
                    case "underline":
                        Underline = TXTextControl.FontUnderlineStyle.SingleLine;
                        break;
                    case "strikethru":
                        Strikeout = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The file name is name + DateTime.Now.Millisecond (0 to 999) + ".xml", so "tpl" at 347 ms
        /// gives "tpl347.xml". Calls that land on the same millisecond value produce the same file
        /// name.
        /// </summary>
        private void SaveToFile(string xmltext, string name)
        {          
            using (FileStream fs = CommonStorageLib.CreateFile(string.Concat(name, DateTime.Now.Millisecond.ToString(), ".xml")))
            {
                using (var sw = new StreamWriter(fs))
                {
                    if (sw != null)
                    {
                        sw.Write(xmltext);
                        sw.Close();
                    }
                }
            }
        }
        public class DocumentSaveSettings
        {
            public string Title { get; set; }
            public string Author { get; set; }
            public string Subject { get; set; }
            public string[] Keywords { get; set; }
            public DateTime? CreationDateTime { get; set; }
        }


        /// <summary>
        /// Given an System.Drawing.Image object this will generate an RTF snippet with the hex data of a JPEG file
        /// </summary>
        private string ImageToRTFString(Image image)
        {
            // Writes the picture as JPEG bytes in hex inside an RTF group with a \pict\jpegblip
            // picture; (char) 92 is the backslash. A width above 600 or height above 760 gets a
            // percent scale that fits that limit; width 1200 gives picscalex 50. A side within its
            // limit gets overrideScale appended as it stands. The axes are scaled independently,
            // so a 1200 by 500 image gets 50 across and overrideScale down.
            using (var ms = new System.IO.MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);

                var data = ms.ToArray(); //read image data as a byte array.

                StringBuilder rtf = new StringBuilder();
                rtf.Append("{" + (char) 92 + "rtf1" + (char) 92 + "n");
                rtf.Append("{" + (char) 92 + "pict" + (char) 92 + "jpegblip");
                if (image.Width > 600)
                {
                    int scaleX = (int) (((double) 600 / (float) image.Width) * (float) 100);
                    rtf.Append(((char) 92).ToString() + "picscalex" + scaleX.ToString());
                }
                else
                {
                    rtf.Append(((char) 92).ToString() + "picscalex" + overrideScale);
                }

                if (image.Height > 760)
                {
                    int scaleY = (int) (((double) 760 / (float) image.Height) * (float) 100);
                    rtf.Append(((char) 92).ToString() + "picscaley" + scaleY.ToString());
                }
                else
                {
                    rtf.Append(((char) 92).ToString() + "picscaley" + overrideScale);
                }

                // Each byte becomes two lowercase hex digits, so the snippet is about twice the
                // size of the JPEG data.
                for (int i = 0; i < data.Length; i++)
                {
                    rtf.Append(data[i].ToString("x2"));
                }

                rtf.Append("}}");

                return rtf.ToString();
            }
        }

        /// <summary>
        /// Uses the same RTF layout as ImageToRTFString, but the limits are 540 by 760 and every
        /// scale is multiplied by saveScaleFactor 0.25. An overrideScale that isn't an integer
        /// falls back to 50. With overrideScale "50", a 400 by 300 logo gets (int)(50 * 0.25) = 12
        /// on both axes. A 1080-wide logo gets (int)(540 / 1080 * 100 * 0.25) = 12 across.
        /// </summary>
        private string LogoImageToRtf(Image image)
        {
            double maxWidth = 540.0;
            double maxHeight = 760.0;
            double saveScaleFactor = 0.25;//Logo Size

            if (!int.TryParse(overrideScale, out var scale))
            {
                scale = 50;
            }

            using (var ms = new System.IO.MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);

                var data = ms.ToArray(); //read image data as a byte array.

                StringBuilder rtf = new StringBuilder();
                rtf.Append("{" + (char) 92 + "rtf1" + (char) 92 + "n");
                rtf.Append("{" + (char) 92 + "pict" + (char) 92 + "jpegblip");
                if (image.Width > maxWidth)
                {
                    int scaleX = (int) (((double) (maxWidth) / (float) image.Width) * (float) 100 * saveScaleFactor);
                    rtf.Append(((char) 92).ToString() + "picscalex" + scaleX.ToString());

                }
                else
                {
                    rtf.Append(((char) 92).ToString() + "picscalex" + ((int)(scale * saveScaleFactor)).ToString());
                }

                if (image.Height > maxHeight)
                {
                    int scaleY = (int) (((double) maxHeight / (float) image.Height) * (float) 100 * saveScaleFactor);
                    rtf.Append(((char) 92).ToString() + "picscaley" + scaleY.ToString());
                }
                else
                {
                    rtf.Append(((char) 92).ToString() + "picscaley" + ((int)(scale * saveScaleFactor)).ToString());
                }

                for (int i = 0; i < data.Length; i++)
                {
                    rtf.Append(data[i].ToString("x2"));
                }

                rtf.Append("}}");

                return rtf.ToString();
            }
        }

        /// <summary>
        /// Sets overrideScale to "50" only for this logo, then to "100" rather than back to its
        /// earlier value. Later ImageToRTFString calls therefore use 100 whatever it held before.
        /// If LogoImageToRtf throws, overrideScale is left at "50".
        /// </summary>
        private string StreamLogoImageToRTFString(Stream stream)
        {
            Image newImage = Image.FromStream(stream);
            overrideScale = "50";
            string result = LogoImageToRtf(newImage);
            overrideScale = "100";
            return result;
        }

        /// <summary>
        /// Any decode failure yields null instead of an exception, so callers such as
        /// CombineImageAndInk get a null image.
        /// </summary>
        private Image ImageContext(byte[] value)
        {
            using (var stream = new System.IO.MemoryStream(value))
            {
                try
                {
                    return new Bitmap(stream);
                }
                catch
                {
                    //Seen Frontier-format images that won't load because we dont have frontier
                    //backups that match, so we gently fail here and return a blank
                    //image rather than an exception
                    return null;
                }
            }
        }

        /// <summary>
        /// Draws ink strokes over a picture and returns a new image, or null. The picture comes
        /// from graphic's content if present, else raw's; with neither, it returns null before any
        /// ink work. Ink comes from raw.InkImage, else inInkData; with neither, the result is just
        /// a copy of the picture. Strokes are scaled by 96 / xDPI when xDPI is positive, so 120 DPI
        /// gives 0.8. An undecodable picture or any drawing failure yields null; ink load errors
        /// happen outside the try and propagate.
        /// </summary>
        private Image CombineImageAndInk(RawAttachment raw, ListGraphicNote graphic, byte[] inInkData)
        {
            Image img1;
            if (graphic != null && graphic.AttachmentContent != null)
            {
                img1 = ImageContext((byte[]) graphic.AttachmentContent);
            }
            else if (raw != null && raw.AttachmentContent != null)
            {
                img1 = ImageContext((byte[]) raw.AttachmentContent);
            }
            else
            {
                return null;
            }

            using (Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink())
            {
                if (raw != null && raw.InkImage != null)
                {
                    ink.Load((byte[]) raw.InkImage);
                }
                else if (inInkData != null)
                {
                    ink.Load(inInkData);
                }

                try
                {
                    // Drawing on a copy lets the finally dispose img1. The returned copy belongs
                    // to the caller.
                    Image img_out = new Bitmap(img1);

                    float sizingfactor = 1f;
                    if (uiParameters.xDPI > 0.0)
                    {
                        sizingfactor = 96.0f / (uiParameters.xDPI) * sizingfactor;
                    }

                    Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();

                    using (Graphics g = Graphics.FromImage(img_out))
                    {
                        renderer.Scale(sizingfactor, sizingfactor);
                        renderer.Draw(g, ink.Strokes);
                        return img_out;
                    }
                }
                catch
                {
                    return null;
                }
                finally
                {
                    if (img1 != null)
                    {
                        img1.Dispose();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stateless helpers for field-name parsing, RTF, HTML and plain-text conversion, and
    /// extracting or removing an InkStream marker in a string.
    /// </summary>
    public static class TXTextControlUtil
    {
        public enum FontStyles { Bold, Underline, Strike, Italic }

        /// <summary>
        /// Splits a field name of the form Provider.Name&lt;xml&gt; into its parts. Text before the
        /// first period becomes ContentProvider, text up to '&lt;' becomes Name, and text from
        /// '&lt;' to the next '&gt;' goes to XUtil.TryParse as Parameters. "Doc.Title &lt;p
        /// Max='5'/&gt;" gives "Doc", "Title" and the p element. Without a period, Name is the
        /// whole raw name, XML included, and ContentProvider stays null. The cut ends at the first
        /// '&gt;', so only one element level is taken.
        /// </summary>
        public class FieldInfo
        {
            public string ContentProvider { get; }
            public string Name { get; }
            public XElement Parameters { get; }
            public TXTextControl.TextField Field { get; }

            public FieldInfo(TXTextControl.TextField field)
            {
                Field = field;
                int periodPos = field.Name.IndexOf('.');
                int startXmlPos = field.Name.IndexOf('<');
                int endXmlPos = -1;
                if (startXmlPos >= 0)
                    endXmlPos = field.Name.IndexOf('>', startXmlPos);

                if (periodPos == -1)
                {
                    Name = field.Name;
                }
                else
                {
                    ContentProvider = field.Name.Substring(0, periodPos).Trim();
                    Name = startXmlPos > 0
                        ? field.Name.Substring(periodPos + 1, startXmlPos - periodPos - 1).Trim()
                        : field.Name.Substring(periodPos + 1);
                }

                if (startXmlPos != -1)
                {
                    var paramString = endXmlPos > startXmlPos
                        ? field.Name.Substring(startXmlPos, endXmlPos - startXmlPos + 1)
                        : field.Name.Substring(startXmlPos);
                    Parameters = XUtil.TryParse(paramString, true, null);
                }
            }
        }

        //Field Parse/Extract Struct
        public struct MarkupField
        {
            public int fieldID, offset, length;
        }

        /// <summary>
        /// Loads the HTML into a ServerTextControl created and disposed for this call, then saves
        /// it as RTF. Null html is loaded as an empty string, so it still goes through the control.
        /// </summary>
        public static string ConvertHtmlToRtf(string html)
        {
            string rtfOutput =
                @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 Microsoft Sans Serif;}}" + Environment.NewLine +
                @"\viewkind4\uc1\pard\f0\fs17" + Environment.NewLine;
            using (var serverVersion = new TXTextControl.ServerTextControl())
            {
                // Create must run before the server control can load or save.
                serverVersion.Create();
                serverVersion.Load(html ?? string.Empty, TXTextControl.StringStreamType.HTMLFormat);
                serverVersion.Save(out rtfOutput, TXTextControl.StringStreamType.RichTextFormat);
            }

            return rtfOutput;
        }

        /// <summary>
        /// Unlike ConvertHtmlToRtf, null or empty input returns "" without creating a control;
        /// ConvertTextToRtf follows the same rule.
        /// </summary>
        public static string ConvertRtfToHtml(string rtf)
        {
            string htmlOutput = "";
            if ( string.IsNullOrEmpty(rtf) )
                return htmlOutput;

            using (var serverVersion = new TXTextControl.ServerTextControl())
            {
                serverVersion.Create();
                serverVersion.Load(rtf, TXTextControl.StringStreamType.RichTextFormat);
                serverVersion.Save(out htmlOutput, TXTextControl.StringStreamType.HTMLFormat);
            }

            return htmlOutput;
        }

        public static string ConvertTextToRtf(string text)
        {
            string rtf = "";
            if ( string.IsNullOrEmpty(text) )
                return rtf;

            using (var serverVersion = new TXTextControl.ServerTextControl())
            {
                serverVersion.Create();
                serverVersion.Load(text, TXTextControl.StringStreamType.PlainText);
                serverVersion.Save(out rtf, TXTextControl.StringStreamType.RichTextFormat);
            }

            return rtf;
        }

        /// <summary>
        /// Cuts the first "InkStream:" marker up to, but not including, the next backslash, so "ab
        /// InkStream:XYZ\v0 cd" becomes "ab \v0 cd". A marker at index 0, no marker, or no
        /// backslash after it returns the input unchanged.
        /// </summary>
        public static string RemoveInk(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            string temp = input;
            int posStart = input.IndexOf("InkStream:");
            if (posStart > 0)
            {
                int posEnd = input.IndexOf("\\", posStart);
                if (posEnd > 0)
                {
                    temp = temp.Substring(0, posStart) + temp.Substring(posEnd, temp.Length - posEnd);
                }
            }

            return temp;
        }

        /// <summary>
        /// Returns the first "InkStream:" marker up to the next backslash with \v0 appended, so "ab
        /// InkStream:XYZ\v0 cd" gives "InkStream:XYZ\v0". No marker, or one at index 0, gives "". A
        /// marker with no backslash after it returns the whole input.
        /// </summary>
        public static string GetInk(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            string ink = input;
            int posStart = input.IndexOf("InkStream:");
            if (posStart > 0)
            {
                int posEnd = input.IndexOf("\\", posStart);
                if (posEnd > 0)
                {
                    ink = input.Substring(posStart, posEnd - posStart) + @"\v0";
                }
            }
            else
            {
                ink = "";
            }

            return ink;
        }
    }
}
