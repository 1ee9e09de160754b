// Stand-in for TX Text Control (a commercial document engine that cannot be had): saving a document as PDF, drawn with PDFsharp page by page from the stand-in's layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TXTextControl
{
    internal static class PdfWriter
    {
        internal static byte[] Write(ServerTextControl control, SaveSettings settings)
        {
            DocumentLayout layout = control.GetLayout();
            lock (Fonts.Sync)
            {
                Fonts.EnsureResolver();
                using (var document = new PdfDocument())
                {
                    document.Options.CompressContentStreams = false;
                    // Of the save settings, only the title, subject, author, keywords and a
                    // non-default creation date reach the PDF. The passwords and access
                    // permissions that TX Text Control applies when it saves a PDF are not set by
                    // this stub.
                    if (settings != null)
                    {
                        document.Info.Title = settings.DocumentTitle ?? string.Empty;
                        document.Info.Subject = settings.DocumentSubject ?? string.Empty;
                        document.Info.Author = settings.Author ?? string.Empty;
                        if (settings.DocumentKeywords != null)
                            document.Info.Keywords = string.Join(", ", settings.DocumentKeywords);
                        if (settings.CreationDate != default(DateTime))
                            document.Info.CreationDate = settings.CreationDate;
                    }
                    int pages = layout.Pages.Count;
                    var keep = new List<IDisposable>();
                    foreach (LayoutPage page in layout.Pages)
                    {
                        PdfPage pdfPage = document.AddPage();
                        pdfPage.Width = XUnit.FromPoint(page.Width);
                        pdfPage.Height = XUnit.FromPoint(page.Height);
                        using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                        {
                            if (page.HeaderLines != null)
                                DrawLines(gfx, page.HeaderLines, page.Left, page.HeaderY, page.BodyWidth, page.Number, pages, keep);
                            foreach (LayoutLine line in page.Lines)
                                DrawLine(gfx, line, page.Left, line.Y, page.BodyWidth, page.Number, pages, keep);
                            if (page.FooterLines != null)
                                DrawLines(gfx, page.FooterLines, page.Left, page.FooterY, page.BodyWidth, page.Number, pages, keep);
                        }
                    }
                    try
                    {
                        using (var stream = new MemoryStream())
                        {
                            document.Save(stream, false);
                            return stream.ToArray();
                        }
                    }
                    finally
                    {
                        foreach (IDisposable item in keep)
                            item.Dispose();
                    }
                }
            }
        }

        private static void DrawLines(XGraphics gfx, List<LayoutLine> lines, double left, double top, double width, int page, int pages, List<IDisposable> keep)
        {
            double y = top;
            foreach (LayoutLine line in lines)
            {
                DrawLine(gfx, line, left, y, width, page, pages, keep);
                y += line.Height;
            }
        }

        /// <summary>Images and their data stay open until the document is saved.</summary>
        private static void DrawLine(XGraphics gfx, LayoutLine line, double left, double y, double width, int page, int pages, List<IDisposable> keep)
        {
            if (line.Image != null)
            {
                var stream = new MemoryStream(line.Image.Data);
                keep.Add(stream);
                XImage image = XImage.FromStream(stream);
                keep.Add(image);
                gfx.DrawImage(image, left + line.Indent + Offset(line, line.ContentWidth, width - line.Indent), y, line.ContentWidth, line.Height);
                return;
            }
            if (line.Table != null)
            {
                double x0 = left + line.Indent;
                foreach (CellLayout cell in line.Cells)
                {
                    TableCellFormat format = cell.Cell.CellFormat;
                    double x = x0 + cell.X;
                    if (!format.BackColor.IsEmpty && format.BackColor.A > 0)
                        gfx.DrawRectangle(new XSolidBrush(ToXColor(format.BackColor)), x, y, cell.Width, line.Height);
                    Border(gfx, format.TopBorderWidth, format.TopBorderColor, x, y, x + cell.Width, y);
                    Border(gfx, format.BottomBorderWidth, format.BottomBorderColor, x, y + line.Height, x + cell.Width, y + line.Height);
                    Border(gfx, format.LeftBorderWidth, format.LeftBorderColor, x, y, x, y + line.Height);
                    Border(gfx, format.RightBorderWidth, format.RightBorderColor, x + cell.Width, y, x + cell.Width, y + line.Height);
                    double cellY = y + 2;
                    foreach (LayoutLine cellLine in cell.Lines)
                    {
                        DrawText(gfx, cellLine, x + 2, cellY, cell.Width - 4, page, pages);
                        cellY += cellLine.Height;
                    }
                }
                return;
            }
            DrawText(gfx, line, left, y, width, page, pages);
        }

        private static void DrawText(XGraphics gfx, LayoutLine line, double left, double y, double width, int page, int pages)
        {
            var texts = new List<string>();
            double contentWidth = 0;
            foreach (LayoutRun run in line.Runs)
            {
                string text = Fonts.Shown(run.Number != null ? run.Number.Text(page, pages) : run.Text);
                texts.Add(text);
                contentWidth += run.Number != null ? Fonts.Width(text, run.Format) : run.Width;
            }
            double x = left + line.Indent + Offset(line, contentWidth, width - line.Indent);
            double height = line.Height;
            for (int i = 0; i < line.Runs.Count; i++)
            {
                LayoutRun run = line.Runs[i];
                string text = texts[i];
                double runWidth = run.Number != null ? Fonts.Width(text, run.Format) : run.Width;
                if (text.Length > 0)
                {
                    XFont font = Fonts.Get(run.Format, !Fonts.IsWinAnsi(text));
                    XColor color = ToXColor(run.Format.ForeColor);
                    double size = run.Format.FontSize / 20.0;
                    double top = y + height - size * 1.2;
                    gfx.DrawString(text, font, new XSolidBrush(color), x, top, XStringFormats.TopLeft);
                    if (run.Format.Underline != FontUnderlineStyle.None)
                        gfx.DrawLine(new XPen(color, run.Format.Underline == FontUnderlineStyle.SingleThick ? 1.2 : 0.6), x, top + size * 1.1, x + runWidth, top + size * 1.1);
                    if (run.Format.Strikeout)
                        gfx.DrawLine(new XPen(color, 0.6), x, top + size * 0.6, x + runWidth, top + size * 0.6);
                }
                x += runWidth;
            }
        }

        private static double Offset(LayoutLine line, double contentWidth, double width)
        {
            switch (line.Alignment)
            {
                case HorizontalAlignment.Center:
                    return Math.Max(0, (width - contentWidth) / 2);
                case HorizontalAlignment.Right:
                    return Math.Max(0, width - contentWidth);
                default:
                    return 0;
            }
        }

        private static void Border(XGraphics gfx, int borderWidth, System.Drawing.Color color, double x1, double y1, double x2, double y2)
        {
            if (borderWidth > 0)
                gfx.DrawLine(new XPen(ToXColor(color), Math.Max(0.5, borderWidth / 2.0)), x1, y1, x2, y2);
        }

        private static XColor ToXColor(System.Drawing.Color color)
        {
            if (color.IsEmpty)
                return XColor.FromArgb(255, 0, 0, 0);
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
