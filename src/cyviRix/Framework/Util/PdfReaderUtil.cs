using System;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Reads information out of PDF files (PDFsharp).
    /// </summary>
    public static class PdfReaderUtil
    {
        /// <summary>
        /// The title, subject, author and creation date of a PDF. Data that is not a readable PDF
        /// gives empty properties (the reason is logged).
        /// </summary>
        public static DocumentProperties GetDocumentPropertiesFromPdf(byte[] pdf)
        {
            var properties = new DocumentProperties();
            if (pdf == null || pdf.Length == 0)
            {
                return properties;
            }

            try
            {
                using (var stream = new MemoryStream(pdf, false))
                using (PdfDocument document = PdfReader.Open(stream, PdfDocumentOpenMode.ReadOnly))
                {
                    properties.Title = document.Info.Title;
                    properties.Subject = document.Info.Subject;
                    properties.Author = document.Info.Author;
                    properties.CreationDate = document.Info.CreationDate;
                }
            }
            catch (Exception exception)
            {
                // Anything PDFsharp cannot open (another format, a damaged file) has no properties.
                Logging.LogMessage(Logging.MyLogger, "The PDF document properties could not be read: " + exception.Message);
            }
            return properties;
        }

        /// <summary>
        /// Document information of a PDF.
        /// </summary>
        public class DocumentProperties
        {
            public string Title { get; set; }

            public string Subject { get; set; }

            public string Author { get; set; }

            public DateTime CreationDate { get; set; }
        }
    }
}
