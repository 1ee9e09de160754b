/*
 * Integration tests that build RTF templates and records through the ObjectContext factories,
 * render them with TemplateInterpreter to HTML, RTF, PDF or plain text, and check the output. Each
 * test opens its own CompositionRoot from TestRoot.Create and saves its records in short-lived
 * contexts through the helpers at the bottom. Only Guids are handed to the interpreter, which
 * loads the records again through IDBContext. Every placeholder that Field writes starts with
 * "[[", so a missing "[[" shows that every field was merged. PDF output is read back with PdfSharp
 * by joining the strings of each page's Tj and TJ operators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ApplicationServer;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.FormattingTemplates;
using FrameworkBO.FormattingTemplates.TXTextControlServices;
using Neo.Core;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using TXTextControl;
using Xunit;
using static FrameworkBO.Tests.ChartData;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// Document templates: the test makes the template (RTF whose MERGEFIELD fields name
    /// "Provider.Field" and the like) and the records through the code, the interpreter renders
    /// them with the program's database, and the values are read back out of the document.
    /// </summary>
    public class TemplateTests
    {
        /// <summary>
        /// Name given to every template that NewProviderSheet creates.
        /// </summary>
        private const string ProviderBody = "Provider body";

        #region Jobs

        [Fact]
        public void RendersATemplateAndAProviderToHtml()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid templateUid = NewProviderSheet(root, out providerUid);

                // The record Guid comes before the template Guid in this overload. The expected
                // text carries the "Dr. " that the field's Format parameters put before the full
                // name.
                string html = new TemplateInterpreter().InterpretToHtmlThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid);

                Assert.Contains("Provider: Dr. Gregory House", html);
                Assert.Contains("Last name: House", html);
                Assert.DoesNotContain("[[", html);
            }
        }

        [Fact]
        public void RendersToRtfWithoutTheLinesOfFieldsLeftEmpty()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid templateUid = NewProviderSheet(root, out providerUid);

                // Same inputs as the HTML test, so any difference in the result comes from the
                // output format alone.
                string rtf = new TemplateInterpreter().InterpretToRtfThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid);

                // "{\rtf1" opens every RTF document, so the result is real RTF and not HTML or
                // plain text.
                Assert.StartsWith("{\\rtf1", rtf);
                Assert.Contains("Provider: Dr. Gregory House", rtf);
                // The notes field got no data: its line is gone, and no field is left behind.
                Assert.DoesNotContain("ProviderNotes", rtf);
                Assert.DoesNotContain("[-]", rtf);
                // No MERGEFIELD instruction survives, so every field was replaced by its value
                // rather than kept as a live field.
                Assert.DoesNotContain("MERGEFIELD", rtf);
            }
        }

        [Fact]
        public void RendersToPdfWithTheDocumentInformation()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid templateUid = NewProviderSheet(root, out providerUid);
                // Keywords is an array, and the assertions below expect it joined with ", " into
                // the PDF's single Keywords entry.
                var settings = new TemplateInterpreter.DocumentSaveSettings
                {
                    Title = "Provider sheet",
                    Author = "Front desk",
                    Keywords = new[] { "provider", "sheet" }
                };

                byte[] pdf = new TemplateInterpreter().InterpretToPDF<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid, settings);

                // PdfPages also fails the test at once if the bytes do not start with "%PDF".
                List<string> pages = PdfPages(pdf, out PdfDocumentInformation information);
                // One record with a one-page template gives exactly one page.
                Assert.Single(pages);
                Assert.Contains("Provider: Dr. Gregory House", pages[0]);
                Assert.Contains("Last name: House", pages[0]);
                Assert.Equal("Provider sheet", information.Title);
                Assert.Equal("Front desk", information.Author);
                Assert.Equal("provider, sheet", information.Keywords);
            }
        }

        [Fact]
        public void RendersManyRecordsIntoOnePdfOnePagePerRecord()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid house;
                Guid templateUid = NewProviderSheet(root, out house);
                // NewProviders returns a one-element array, so index 0 is the new provider's Guid.
                Guid cuddy = NewProviders(root, "Lisa", "Cuddy")[0];

                // In this overload the template Guid comes first, followed by the record Guids.
                // The page assertions show that the pages follow the order of the array.
                byte[] pdf = new TemplateInterpreter().InterpretToPDF<PrmServerTextControl>(root.GetInstance<IDBContext>(), templateUid, new[] { house, cuddy });

                List<string> pages = PdfPages(pdf, out PdfDocumentInformation information);
                Assert.Equal(2, pages.Count);
                Assert.Contains("Dr. Gregory House", pages[0]);
                Assert.Contains("Dr. Lisa Cuddy", pages[1]);
                // Checks that the second record's values do not leak onto the first record's page.
                Assert.DoesNotContain("Cuddy", pages[0]);
            }
        }

        [Fact]
        public void RendersToPlainText()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid templateUid = NewProviderSheet(root, out providerUid);

                string text = new TemplateInterpreter().InterpretToText<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid);

                // Exact match: two lines, each ending in CRLF. The notes paragraph between them is
                // gone because this provider has no notes.
                Assert.Equal("Provider: Dr. Gregory House\r\nLast name: House\r\n", text);
                // A value whose formatting tags do not pair up keeps its text.
                Guid wilson = NewProviders(root, "James", "Wilson", "Call <bold>before noon")[0];
                // The same template is rendered a second time for a provider whose notes hold an
                // opening tag with no closing tag.
                Assert.Contains("Call <bold>before noon\r\n", new TemplateInterpreter().InterpretToText<PrmServerTextControl>(root.GetInstance<IDBContext>(), wilson, templateUid));
            }
        }

        [Fact]
        public void StatementBatchComesOutAsOnePdfWithEveryStatement()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid batchUid;
                Guid templateUid;
                using (ObjectContext c = Context(root))
                {
                    // The batch keeps one Statement element per statement in StatementXml, and
                    // CreateStatements renders one page for each of them.
                    StatementBatchDetail batch = new StatementBatchDetailFactory(c).CreateObject();
                    batch.StatementXml = "<StatementBatch>"
                        + "<Statement PatientName=\"Jane Doe\" AmountDue=\"12.5\" RPCity=\"Springfield\" RPState=\"IL\" RPZip=\"62701\" />"
                        + "<Statement PatientName=\"John Roe\" AmountDue=\"40\" RPCity=\"Princeton\" RPState=\"NJ\" RPZip=\"08540\" />"
                        + "</StatementBatch>";
                    batchUid = batch.StatementBatchDetailUid;
                    // RPFormattedAddress is not an attribute in the XML. The assertions expect it
                    // built from RPCity, RPState and RPZip joined by single spaces, for example
                    // "Springfield IL 62701".
                    templateUid = NewTemplate(c, "Statement", "Statement", Rtf(
                        "Statement for: " + Field("Statement Derived Fields.PatientName"),
                        "Amount due: " + Field("Statement Derived Fields.AmountDue <Format FormatString=\"F2\" />"),
                        "Mail to: " + Field("Statement Derived Fields.RPFormattedAddress"))).FormattingTemplateUid;
                    // The batch and the template are saved together before the interpreter reads
                    // them by Guid in its own context.
                    c.SaveChanges();
                }

                byte[] pdf = new TemplateInterpreter().CreateStatements<PrmServerTextControl>(root.GetInstance<IDBContext>(), batchUid, templateUid,
                    new TemplateInterpreter.DocumentSaveSettings { Title = "Statements" });

                List<string> pages = PdfPages(pdf, out PdfDocumentInformation information);
                Assert.Equal("Statements", information.Title);
                Assert.Equal(2, pages.Count);
                Assert.Contains("Statement for: Jane Doe", pages[0]);
                // The expected amount is formatted with the same F2 format in the current culture,
                // so the check holds whatever the decimal separator: 12.5 gives "12.50" with a
                // period separator.
                Assert.Contains("Amount due: " + 12.5m.ToString("F2"), pages[0]);
                Assert.Contains("Mail to: Springfield IL 62701", pages[0]);
                Assert.Contains("Statement for: John Roe", pages[1]);
                Assert.Contains("Mail to: Princeton NJ 08540", pages[1]);
            }
        }

        [Fact]
        public void FillsACallersControlWithABodyAndAHeader()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid bodyUid = NewProviderSheet(root, out providerUid);
                // A separate header template with the same root object type, so its Provider field
                // resolves against the same record.
                Guid headerUid = NewProviderHeader(root, Rtf("Clinic of " + Field("Provider.ProviderLastName")));

                using (ITextControl control = root.GetInstance<ITextControlFactory>().Create())
                using (ObjectContext c = Context(root))
                {
                    // Each control from the factory is created before it is loaded or filled, as
                    // in every other test here that uses one.
                    control.Create();
                    var interpreter = new TemplateInterpreter();
                    // Merges the body template for the provider straight into the caller's control
                    // instead of returning text.
                    interpreter.Interpret(new ListFormattingTemplateFactory(c).FindObject(bodyUid), providerUid, control, Guid.Empty);
                    // The header is merged into the header section of the same control, which
                    // leaves the body text untouched, as the plain-text check below shows.
                    interpreter.InterpretHeader(new ListFormattingTemplateFactory(c).FindObject(headerUid), providerUid, control, "BottomRight", null, true);

                    string body;
                    control.Save(out body, StringStreamType.PlainText);
                    Assert.Equal("Provider: Dr. Gregory House\r\nLast name: House\r\n", body);
                    Assert.Equal("Clinic of House", control.HeadersAndFooters.GetItem(HeaderFooterType.Header).Selection.Text.TrimEnd());
                    // The interpreter stamps its own Uid into the control's Tag.
                    Assert.Equal(interpreter.Uid, control.Tag);
                }
            }
        }

        [Fact]
        public void ReleasingAVisitSummaryWritesTheDisclosureAudit()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid house;
                Guid templateUid;
                // true marks the template as qualifying as a clinical summary, and that flag is
                // what leads to an audit row.
                Guid visitUid = NewVisitWithSummary(root, true, out house, out templateUid);

                // Rendering is the only step between setup and the audit checks, so the audit row
                // must come from this call.
                string html = new TemplateInterpreter().InterpretToHtmlThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), visitUid, templateUid);

                Assert.Contains("Visit of Doe on " + new DateTime(2024, 5, 20).ToString("M/d/yyyy"), html);
                using (ObjectContext c = Context(root))
                {
                    // Single requires exactly one audit row for the visit; a second rendering-time
                    // write would fail here.
                    RecordDisclosureAudit audit = new RecordDisclosureAuditFactory(c).Find("VisitUid = {0}", visitUid).Single();
                    Visit visit = new VisitFactory(c).FindObject(visitUid);
                    // The rendering provider discloses when the visit has one.
                    Assert.Equal(house, audit.DisclosedByUid);
                    // Recorded as "Last, First" of the rendering provider, not of the visit's
                    // other provider.
                    Assert.Equal("House, Gregory", audit.DisclosedBy);
                    Assert.Equal(visit.PatientUid, audit.PatientUid);
                    Assert.Equal(visit.PatientUid, audit.DisclosureRecipientUid);
                    Assert.Equal("Doe, Jane", audit.DisclosedTo);
                    // The expected description has two spaces after "Patient:", and the match is
                    // exact.
                    Assert.Equal("Patient:  Jane Doe MRN: MRN-7", audit.DisclosureDescription);
                    Assert.Equal("Released to Patient", audit.DisclosureReason);
                    Assert.Equal(SystemGuid.ListDisclosureReasonReleasedToPatient, audit.DisclosureReasonUid);
                    Assert.Equal("Visit Summary", audit.DocumentName);
                    // The disclosure date is compared with the machine's current date, without a
                    // time part.
                    Assert.Equal(DateTime.Today, audit.DisclosureDate);
                    Assert.Equal(RecordDisclosureAudit.DisclosureMethods.Paper, audit.DisclosureMethod);
                    Assert.Equal(RecordDisclosureAudit.RecipientTypes.MRNPatientRelease, audit.RecipientType);
                    Assert.Equal(RecordDisclosureAudit.Statuss.OpenDisclosure, audit.Status);
                }
            }
        }

        [Fact]
        public void TextControlUtilConvertsBetweenRtfHtmlAndText()
        {
            // The input uses a bare "\n" line break; the HTML must still show both lines.
            string rtf = TXTextControlUtil.ConvertTextToRtf("First line\nSecond line");
            string html = TXTextControlUtil.ConvertRtfToHtml(rtf);
            string boldRtf = TXTextControlUtil.ConvertHtmlToRtf("<p><b>Bold</b> and plain</p>");

            Assert.StartsWith("{\\rtf1", rtf);
            Assert.Contains("First line", html);
            Assert.Contains("Second line", html);
            // A bold run followed by colour index 1 is how the converted HTML bold text appears in
            // the RTF.
            Assert.Contains("\\b\\cf1 Bold", boldRtf);
            Assert.Contains("and plain", boldRtf);
            // Empty input gives empty output, without a control.
            Assert.Equal(string.Empty, TXTextControlUtil.ConvertRtfToHtml(null));
            Assert.Equal(string.Empty, TXTextControlUtil.ConvertTextToRtf(string.Empty));
        }

        [Fact]
        public void FormattingServiceSetsTheSymbolFontAndWritesHyperlinks()
        {
            using (CompositionRoot root = TestRoot.Create())
            using (ITextControl control = root.GetInstance<ITextControlFactory>().Create())
            {
                var service = root.GetInstance<TXTextControlFormattingService>();
                control.Create();
                // The radio glyph lies outside the Basic Multilingual Plane and takes two UTF-16
                // characters, so the text is indexed as follows: glyph 0–1, space 2, "Yes" 3–5,
                // line break 6, checked box 7, space 8, "Done" 9–12.
                control.Load("\U0001F518 Yes\n\u2611 Done\n", StringStreamType.PlainText);
                // The caret is set at 3 so the next assertion can show that FixSymbolFonts puts
                // the selection back where it was.
                control.Select(3, 0);

                service.FixSymbolFonts(control);

                Assert.Equal(3, control.Selection.Start);
                // The radio glyph before the last checked box gets the symbol font too.
                control.Select(0, 2);
                Assert.Equal("Segoe UI Symbol", control.Selection.FontName);
                // Index 7 is the checked box, which follows the line break at 6.
                control.Select(7, 1);
                Assert.Equal("Segoe UI Symbol", control.Selection.FontName);
                // "Done" keeps the ordinary font, so only the symbol characters are changed.
                control.Select(9, 4);
                Assert.Equal("Arial", control.Selection.FontName);

                // Moves the caret to the end so that both insertions are appended after the
                // existing text.
                control.Select(control.Text.Length, 0);
                // With no URL the text is inserted as plain text. With a URL it is inserted as a
                // hyperlink, as the href check shows.
                service.InsertHyperLink(control, "Portal: ");
                service.InsertHyperLink(control, "Patient portal", "https://portal.example/");
                string html;
                control.Save(out html, StringStreamType.HTMLFormat);
                Assert.Contains("Portal: ", html);
                Assert.Contains("href=\"https://portal.example/\"", html);
                Assert.Contains("Patient portal", html);
            }
        }

        #endregion

        #region Rules and slips

        [Fact]
        public void EmbedsTheVisitTemplateOfThePatientsVisitEvenWhenTheDocumentEndsOnABlankLine()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid patientUid;
                Guid templateUid;
                using (ObjectContext c = Context(root))
                {
                    patientUid = NewPatient(c, "Jane", "Doe").PersonUid;
                    NewVisit(c, patientUid, NewProvider(c, "Lisa", "Cuddy").PersonUid, new DateTime(2024, 6, 3));
                    Guid visitLine = NewTemplate(c, "Visit line", "Visit", Rtf("Visit on " + Field("Visit.VisitDate <Format FormatString=\"M/d/yyyy\" />"))).FormattingTemplateUid;
                    // The second paragraph is a MERGEFIELD "Template" field that embeds the
                    // visit-line template by Guid. The final empty paragraph makes the document
                    // end on a blank line.
                    templateUid = NewTemplate(c, "Visits", "Patient", Rtf("Visits of " + Field("Patient.PatientLastName"),
                        "{\\field{\\*\\fldinst MERGEFIELD Template Guid=\"" + visitLine + "\"}{\\fldrslt [|[Visit line]|]}}", "")).FormattingTemplateUid;
                    c.SaveChanges();
                }

                string text = new TemplateInterpreter().InterpretToText<PrmServerTextControl>(root.GetInstance<IDBContext>(), patientUid, templateUid);

                // Exact match: the embedded visit line is surrounded by blank lines, and the
                // trailing empty paragraph still ends the text with its own CRLF.
                Assert.Equal("Visits of Doe\r\n\r\nVisit on 6/3/2024\r\n\r\n", text);
            }
        }

        [Theory]
        [InlineData("BottomCenter")]
        [InlineData("TopRight")]
        public void EveryPageShowsItsHeaderAndItsPageNumberInDigits(string pageNumberLocation)
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid house;
                // This call only creates the first provider; the template it makes is not used.
                NewProviderSheet(root, out house);
                Guid cuddy = NewProviders(root, "Lisa", "Cuddy")[0];
                Guid headerUid = NewProviderHeader(root, Rtf("Clinic of " + Field("Provider.ProviderLastName")));
                // Parameters link the header template and ask for a page number whose "xxx" and
                // "yyy" become the page number and the page count, for example "Page 2 of 2" on
                // the second page.
                Guid templateUid = NewProviderSheet(root, "<Parameters HeaderTemplateUid=\"" + headerUid + "\" PageNumberLocation=\"" + pageNumberLocation
                    + "\" PageNumberStyle=\"Page xxx of yyy\" />");

                // Two records, so the page count is 2 and each page shows its own header.
                byte[] pdf = new TemplateInterpreter().InterpretToPDF<PrmServerTextControl>(root.GetInstance<IDBContext>(), templateUid, new[] { house, cuddy });

                // The footer goes into the footer (not the first page's header, where it would
                // hide the header), and the number is "2", not "II" or "B".
                List<string> pages = PdfPages(pdf, out PdfDocumentInformation information);
                Assert.Equal(2, pages.Count);
                Assert.Contains("Clinic of House", pages[0]);
                Assert.Contains("Page 1 of 2", pages[0]);
                Assert.Contains("Clinic of Cuddy", pages[1]);
                Assert.Contains("Page 2 of 2", pages[1]);
                // Text that the template never contains, so it comes from the page-number footer.
                Assert.Contains("Generated on ", pages[1]);
            }
        }

        [Fact]
        public void AHeaderFieldThatNamesNoContentProviderIsLeftEmpty()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                NewProviderSheet(root, out providerUid);
                // "Logo" has no "Object.Field" form. The header must still render, with that field
                // empty and the following field merged.
                Guid headerUid = NewProviderHeader(root, Rtf(Field("Logo") + "Seen by " + Field("Provider.ProviderLastName")));
                Guid templateUid = NewProviderSheet(root, "<Parameters HeaderTemplateUid=\"" + headerUid + "\" />");

                byte[] pdf = new TemplateInterpreter().InterpretToPDF<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid);

                List<string> pages = PdfPages(pdf, out PdfDocumentInformation information);
                Assert.Contains("Seen by House", pages[0]);
                // The placeholder's opening text is absent, so the unresolved field was emptied
                // rather than kept.
                Assert.DoesNotContain("[[Logo", pages[0]);
            }
        }

        [Fact]
        public void InterpretingWithoutAContextIsRefused()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid providerUid;
                Guid templateUid = NewProviderSheet(root, out providerUid);
                using (ITextControl control = root.GetInstance<ITextControlFactory>().Create())
                using (ObjectContext c = Context(root))
                {
                    control.Create();
                    ListFormattingTemplate template = new ListFormattingTemplateFactory(c).FindObject(templateUid);

                    // The cast to ObjectContext selects the overload that takes a context and
                    // passes it null.
                    Assert.Throws<ArgumentNullException>(() => new TemplateInterpreter().Interpret((ObjectContext)null, template, providerUid, control, Guid.Empty));
                    // The control is still empty, so the null context is rejected before anything
                    // is written into it.
                    Assert.Equal(string.Empty, control.Text);
                }
            }
        }

        [Fact]
        public void NoAuditIsWrittenForATemplateThatIsNoClinicalSummary()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid house;
                Guid templateUid;
                // false leaves the template as no clinical summary; everything else is set up the
                // same way as in the audit test.
                Guid visitUid = NewVisitWithSummary(root, false, out house, out templateUid);

                new TemplateInterpreter().InterpretToHtmlThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), visitUid, templateUid);

                using (ObjectContext c = Context(root))
                {
                    // Nothing is written to the audit for the visit when the template does not
                    // qualify.
                    Assert.Empty(new RecordDisclosureAuditFactory(c).Find("VisitUid = {0}", visitUid));
                }
            }
        }

        [Fact]
        public void MarkupInAValueIsWrittenBold()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                // The notes value carries a paired bold tag around one word, followed by plain
                // text.
                Guid providerUid = NewProviders(root, "Gregory", "House", "<bold>Diagnostics</bold> only")[0];
                Guid templateUid;
                using (ObjectContext c = Context(root))
                {
                    templateUid = NewTemplate(c, "Notes", "Provider", Rtf("Notes: " + Field("Provider.ProviderNotes"))).FormattingTemplateUid;
                    c.SaveChanges();
                }

                string rtf = new TemplateInterpreter().InterpretToRtfThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), providerUid, templateUid);

                // The tagged word becomes a bold run and the remaining text a plain run, both with
                // colour index 1.
                Assert.Contains("\\b\\cf1 Diagnostics", rtf);
                Assert.Contains("\\cf1  only", rtf);
                // The tag text itself does not reach the document.
                Assert.DoesNotContain("bold>", rtf);
            }
        }

        [Fact]
        public void PutsATiffAttachmentThatNamesNoResolutionIntoTheDocument()
        {
            using (CompositionRoot root = TestRoot.Create())
            {
                Guid groupUid;
                Guid templateUid;
                using (ObjectContext c = Context(root))
                using (var bitmap = new System.Drawing.Bitmap(40, 20))
                using (var tiff = new MemoryStream())
                {
                    // libgdiplus writes a TIFF without resolution tags.
                    bitmap.Save(tiff, System.Drawing.Imaging.ImageFormat.Tiff);
                    RawAttachment raw = new RawAttachmentFactory(c).CreateObject();
                    raw.AttachmentContent = tiff.ToArray();
                    AttachmentGroup group = new AttachmentGroupFactory(c).CreateObject();
                    // Link row that points at the new group, created in the same context as the
                    // group.
                    new RelAttachmentGroupFactory(c).CreateObject().AttachmentGroupUid = group.AttachmentGroupUid;
                    Attachment attachment = new AttachmentFactory(c).CreateObject();
                    attachment.AttachmentGroupUid = group.AttachmentGroupUid;
                    attachment.RawAttachmentUid = raw.RawAttachmentUid;
                    attachment.Name = "Scan";
                    // The content type is set to "tif", which the merged AttachmentContent field
                    // uses as an image.
                    attachment.AttachmentContentType = "tif";
                    groupUid = group.AttachmentGroupUid;
                    // The root object type is Attachment, yet the interpreter is given the group's
                    // Guid below, and the field resolves through that group.
                    templateUid = NewTemplate(c, "Scan sheet", "Attachment", Rtf("Scan: " + Field("Attachment.AttachmentContent"))).FormattingTemplateUid;
                    c.SaveChanges();
                }

                string rtf = new TemplateInterpreter().InterpretToRtfThrows<PrmServerTextControl>(root.GetInstance<IDBContext>(), groupUid, templateUid);

                // "\pict" is RTF's picture group, so the image was embedded.
                Assert.Contains("\\pict", rtf);
                // The text written when an image cannot be included is absent.
                Assert.DoesNotContain("Unable to include image", rtf);
            }
        }

        #endregion

        #region Templates and records made through the code

        /// <summary>
        /// Builds minimal RTF with one Arial font and a 10-point size (fs counts half-points).
        /// Paragraphs are joined with "\par" plus CRLF, and a last "\par" closes the final
        /// paragraph. For example, Rtf("A", "") ends with "A\par" CRLF "\par }", which gives a
        /// trailing empty paragraph.
        /// </summary>
        private static string Rtf(params string[] paragraphs)
        {
            return "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil Arial;}}\\f0\\fs20 " + string.Join("\\par\r\n", paragraphs) + "\\par }";
        }

        /// <summary>A text field in RTF's field syntax, showing its placeholder.</summary>
        private static string Field(string name)
        {
            // The name may carry parameters after " <". The whole text goes into the quoted field
            // instruction unchanged, including its own quotes, while the placeholder keeps only
            // the part before. For example, "Visit.VisitDate <Format … />" shows
            // "[[Visit.VisitDate]]".
            int parameters = name.IndexOf(" <", StringComparison.Ordinal);
            return "{\\field{\\*\\fldinst MERGEFIELD \"" + name + "\"}{\\fldrslt [[" + (parameters < 0 ? name : name.Substring(0, parameters)) + "]]}}";
        }

        /// <summary>
        /// Only creates the template in the given context; the caller must call SaveChanges on that
        /// same context before the Guid is used elsewhere.
        /// </summary>
        private static ListFormattingTemplate NewTemplate(ObjectContext c, string name, string rootObjectType, string rtf, string parameters = null)
        {
            ListFormattingTemplate template = new ListFormattingTemplateFactory(c).CreateObject();
            template.Name = name;
            template.RootObjectType = rootObjectType;
            template.Template = rtf;
            template.TemplateParameters = parameters;
            return template;
        }

        private static Guid NewProviderSheet(CompositionRoot root, string parameters)
        {
            using (ObjectContext c = Context(root))
            {
                // Three paragraphs: the name with "Dr. " before it, the notes alone on their own
                // line so that an empty value removes the whole line, and the last name. The
                // parameters become TemplateParameters, and null means none.
                Guid uid = NewTemplate(c, ProviderBody, "Provider", Rtf(
                    "Provider: " + Field("Provider.ProviderFullName <Format PreceedText=\"Dr. \" />"),
                    Field("Provider.ProviderNotes"),
                    "Last name: " + Field("Provider.ProviderLastName")), parameters).FormattingTemplateUid;
                c.SaveChanges();
                return uid;
            }
        }

        /// <summary>Gregory House (no notes) and a provider sheet: his name with a "Dr. " before it, his notes, his last name.</summary>
        private static Guid NewProviderSheet(CompositionRoot root, out Guid providerUid)
        {
            providerUid = NewProviders(root, "Gregory", "House")[0];
            // The cast sends null to the overload that takes parameters, so this sheet has no
            // header or page numbers.
            return NewProviderSheet(root, (string)null);
        }

        private static Guid NewProviderHeader(CompositionRoot root, string rtf)
        {
            using (ObjectContext c = Context(root))
            {
                Guid uid = NewTemplate(c, "Provider header", "Provider", rtf).FormattingTemplateUid;
                c.SaveChanges();
                return uid;
            }
        }

        /// <summary>
        /// Saves one provider with optional notes and returns its Guid in a one-element array.
        /// </summary>
        private static Guid[] NewProviders(CompositionRoot root, string first, string last, string notes = null)
        {
            using (ObjectContext c = Context(root))
            {
                Provider provider = NewProvider(c, first, last);
                provider.Notes = notes;
                c.SaveChanges();
                return new[] { provider.PersonUid };
            }
        }

        /// <summary>
        /// Jane Doe's visit of 20 May 2024 with Lisa Cuddy, rendered by Gregory House, and the
        /// "Visit Summary" template of visits.
        /// </summary>
        private static Guid NewVisitWithSummary(CompositionRoot root, bool clinicalSummary, out Guid renderingProviderUid, out Guid templateUid)
        {
            // Everything is created in one context and saved once. The visit's provider argument
            // and its rendering provider are different people, which lets the audit test show that
            // the rendering provider is the one who discloses.
            using (ObjectContext c = Context(root))
            {
                Patient patient = NewPatient(c, "Jane", "Doe");
                patient.MedicalRecordNumber = "MRN-7";
                Provider house = NewProvider(c, "Gregory", "House");
                // The visit is created with the second provider, and the next line sets the
                // rendering provider.
                Visit visit = NewVisit(c, patient.PersonUid, NewProvider(c, "Lisa", "Cuddy").PersonUid, new DateTime(2024, 5, 20));
                visit.RenderingProviderUid = house.PersonUid;
                ListFormattingTemplate template = NewTemplate(c, "Visit Summary", "Visit", Rtf(
                    "Visit of " + Field("Visit.PatientLastName") + " on " + Field("Visit.VisitDate <Format FormatString=\"M/d/yyyy\" />")));
                template.QualifiesAsClinicalSummary = clinicalSummary;
                c.SaveChanges();
                renderingProviderUid = house.PersonUid;
                templateUid = template.FormattingTemplateUid;
                return visit.VisitUid;
            }
        }

        #endregion

        #region Reading a PDF

        /// <summary>The text drawn on each page of a PDF (the strings of its text operators, in order).</summary>
        private static List<string> PdfPages(byte[] pdf, out PdfDocumentInformation information)
        {
            // If the output is not a PDF (length must exceed 4 and the first four bytes must be
            // "%PDF"), the failure message is the whole byte array read as ASCII, which shows
            // whatever came back instead.
            Assert.True(pdf.Length > 4 && Encoding.ASCII.GetString(pdf, 0, 4) == "%PDF", Encoding.ASCII.GetString(pdf));
            var pages = new List<string>();
            using (var stream = new MemoryStream(pdf))
            {
                // Opened read-only, because the document is only inspected.
                PdfDocument document = PdfReader.Open(stream, PdfDocumentOpenMode.ReadOnly);
                information = document.Info;
                foreach (PdfPage page in document.Pages)
                {
                    var text = new StringBuilder();
                    // ContentReader parses the page's content stream into a tree of operators and
                    // nested sequences.
                    Strings(ContentReader.ReadContent(page), text);
                    pages.Add(text.ToString());
                }
            }
            return pages;
        }

        /// <summary>
        /// Walks the content tree depth-first in stream order and appends the operands of the Tj
        /// and TJ text operators. Runs are joined with no separator, so assertions match substrings
        /// across adjacent runs, and text drawn by other operators is not collected.
        /// </summary>
        private static void Strings(CSequence sequence, StringBuilder text)
        {
            foreach (CObject item in sequence)
            {
                COperator op = item as COperator;
                if (op != null)
                {
                    if (op.Name == "Tj" || op.Name == "TJ")
                    {
                        foreach (CObject operand in op.Operands)
                        {
                            Collect(operand, text);
                        }
                    }
                }
                else if (item is CSequence inner)
                {
                    // Nested sequences are searched in place, which keeps the page's drawing
                    // order.
                    Strings(inner, text);
                }
            }
        }

        /// <summary>
        /// A CString operand adds its text. A CArray, which is TJ's operand, is searched element by
        /// element, and anything else, such as the numeric spacing values in that array, is
        /// skipped.
        /// </summary>
        private static void Collect(CObject operand, StringBuilder text)
        {
            if (operand is CString value)
            {
                text.Append(value.Value);
            }
            else if (operand is CArray array)
            {
                foreach (CObject element in array)
                {
                    Collect(element, text);
                }
            }
        }

        #endregion
    }
}
