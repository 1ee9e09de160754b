/*
 * Edits a loaded text control's sections so they carry a disclosure header and a "Printed on … by
 * …" footer with "Page X of N" numbering, using the collection values "Header" and "PrintedBy".
 * AddDisclosureHeaderAndFooter works in two passes: first each section gets its header and a
 * footer ending in the P_N_P_H placeholder, then SetPaging swaps that placeholder for a page
 * number field and the page total read before the passes. AddDisclosureHeaderOnly instead puts the
 * text and the page field together in the header. RemoveEmptyPages and ClearInteractiveFields are
 * separate clean-ups; the callers in this document run RemoveEmptyPages before adding headers.
 */
using FrameworkBO.FormattingTemplates;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TXTextControl;

namespace FrameworkBO.Util.AttachmentOutput
{
	public class AttachmentOutputFormatting
	{
		/// <summary>
		/// ClearInteractiveFields empties only fields whose whole text equals one of these entries
		/// exactly.
		/// </summary>
		private static readonly List<string> interactiveFieldList = new List<string>
		{
			"[{[Signature]}]",
			"[{[EnterDateSigned]}]",
			"[{[DateSigned]}]"
		};

		/// <summary>
		/// Marker written by AddDisclosureFooter and found by SetPaging, which splits the footer
		/// text at its first occurrence, so it must not appear in footer text in any other way.
		/// </summary>
		private static string PAGE_NUMBERING_PLACE_HOLDER = "P_N_P_H";
		/// <summary>
		/// May be null, and then both public add methods return without changing the control.
		/// </summary>
		private readonly NameValueCollection headerAndFooterData;

		public AttachmentOutputFormatting(NameValueCollection headerAndFooterData)
		{
			this.headerAndFooterData = headerAndFooterData;
		}

        /// <summary>
        /// binaryStreamType is true for PDF input and only decides where new lines go in newly
        /// written headers and footers.
        /// </summary>
        public void AddDisclosureHeaderAndFooter(ITextControl textControl, bool binaryStreamType)
        {
            if (headerAndFooterData == null)
            {
                return;
            }

            // Read once before anything is added and used as the "of N" total in every section's
            // footer.
            var numberOfPages = textControl.Pages;

            // NameValueCollection returns null for a missing key, so absent values pass through as
            // null.
            var footerContent = headerAndFooterData["PrintedBy"];
            var headerContent = headerAndFooterData["Header"];

            // create the new headers and footers
            foreach (Section section in textControl.Sections)
            {
                AddDisclosureHeader(textControl, section, headerContent, binaryStreamType);
                AddDisclosureFooter(section, footerContent, HorizontalAlignment.Center, binaryStreamType);
            }

            // paging only for the footers
            foreach (Section section in textControl.Sections)
            {
                // Runs only after every section's footer has been written with the placeholder.
                SetPaging(section, HorizontalAlignment.Center, numberOfPages);
            }
        }

		/// <summary>
		/// A footer that already has "Printed on" and the printer's name is left alone, so repeated
		/// runs add nothing. Otherwise two pieces are appended: "Printed on &lt;short date&gt; by
		/// &lt;name&gt;" and then "    Page P_N_P_H". A trailing new line is added only for PDF
		/// input when the section had no footer before.
		/// </summary>
		private void AddDisclosureFooter(Section section, string printedBy, HorizontalAlignment alignment, bool binaryStreamType)
		{
			var footerExists = false;
			var footerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Footer);
			if (footerTextContent != null)
			{
				footerExists = true;
				var selection = footerTextContent.Selection.Text;
				if (selection != null && selection.Contains("Printed on") && selection.Contains(printedBy))
				{
					return;
				}
			}

			section.HeadersAndFooters.Add(HeaderFooterType.Footer);
			footerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Footer);
			// A selection starting at the current text length appends at the end of the footer.
			footerTextContent.Selection = new Selection(footerTextContent.Selection.Text.Length, 1)
			{
				ParagraphFormat = { Alignment = alignment },
				Text = "Printed on " + DateTime.Now.ToShortDateString() + " by " + printedBy
			};
			footerTextContent.Selection = new Selection(footerTextContent.Selection.Text.Length, 1)
			{
				ParagraphFormat = { Alignment = alignment },
				Text = "    Page " + PAGE_NUMBERING_PLACE_HOLDER + (footerExists == false && binaryStreamType ? Environment.NewLine : "")
			};
		}

        /// <summary>
        /// Replaces the page numbering placeholder in the footer with a page number field
        /// followed by the total number of pages.
        /// </summary>
        private void SetPaging(Section section, HorizontalAlignment alignment, int pages)
        {
            //need to do this for each Footer
            var footerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Footer);

            // Null-conditional access means a section without a footer gives null and is skipped.
            var textValue = footerTextContent?.Selection?.Text;

            if (textValue?.Contains(PAGE_NUMBERING_PLACE_HOLDER) == true)
            {
                // The footer is removed and added again so it starts empty; its old text is kept
                // in textValue and written back around the page field.
                section.HeadersAndFooters.Remove(HeaderFooterType.Footer);
                section.HeadersAndFooters.Add(HeaderFooterType.Footer);
                footerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Footer);

                // Strips the literal "-  of  -" plus CRLF from the saved text before the footer is
                // rebuilt.
                textValue = textValue.Replace("-  of  -" + "\r\n", ""); //remove the paging default set by TX

                var index = textValue.IndexOf(PAGE_NUMBERING_PLACE_HOLDER);

                // caret is the first position after the placeholder. Example: for "Page P_N_P_H"
                // (length 12) index is 5 and caret is 12, which equals the length, so append is
                // ""; for "Page P_N_P_H x" append is " x".
                var caret = index + (PAGE_NUMBERING_PLACE_HOLDER).Length;
                var append = (caret == textValue.Length) ? "" : textValue.Substring(caret);

                //set paging field at our holding position
                footerTextContent.Selection = new Selection(0, textValue.Length)
                {
                    ParagraphFormat = { Alignment = alignment },
                    Text = textValue.Substring(0, index)
                };

                // The field goes right after the prefix written above; " of N" and the saved tail
                // are written after it, giving "Page <field> of N".
                footerTextContent.PageNumberFields.Add(new PageNumberField(1, NumberFormat.Unicoded));

                //add paging to TX
                footerTextContent.Selection.Text = " of " + pages + append;
            }
        }

        /// <summary>
        /// A header that already contains the disclosure text is left alone. An existing header
        /// without it is saved in the internal format, recreated with the disclosure line first,
        /// and its old content is loaded back after that line. A section with no header gets a new
        /// centred one, with the new line before the text for PDF input and after it otherwise.
        /// </summary>
        private void AddDisclosureHeader(ITextControl textControl, Section section, string header, bool binaryStreamType)
        {
            var headerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Header);
            if (headerTextContent != null)
            {
                // Do not add duplicate header.
                if (headerTextContent.Selection.Text != null && headerTextContent.Selection.Text.Contains(header)) return;

                // Existing header without the disclosure header.
                // Get all used text - strip it down / remove it / add it back.
                headerTextContent.Selection.Save(out byte[] headerBinInitial, BinaryStreamType.InternalUnicodeFormat);
                section.HeadersAndFooters.Remove(HeaderFooterType.Header);
                section.HeadersAndFooters.Add(HeaderFooterType.Header);
                headerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Header);
                textControl.InputPosition = new InputPosition(headerTextContent.Selection.Start, TextFieldPosition.Inside);
                headerTextContent.Selection.Text = header + Environment.NewLine;
                // Moves the selection to the end of the new line so the saved header content loads
                // below the disclosure text.
                headerTextContent.Selection = new Selection(headerTextContent.Selection.Text.Length, 1);
                headerTextContent.Selection.Load(headerBinInitial, BinaryStreamType.InternalUnicodeFormat);
                return;
            }

            section.HeadersAndFooters.Add(HeaderFooterType.Header);
            headerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Header);

            headerTextContent.Selection = new Selection(0, 0) { ParagraphFormat = { Alignment = HorizontalAlignment.Center } };
            headerTextContent.Selection.Text = binaryStreamType ? Environment.NewLine + header : header + Environment.NewLine;
        }

        /// <summary>
        /// Writes "&lt;Header&gt; on &lt;short date&gt; by &lt;PrintedBy&gt; Page &lt;field&gt; of
        /// N" into each section's header and skips sections whose header already has both values.
        /// footerExists is set when a header already existed; only PDF input with no earlier header
        /// ends the line with a new line, otherwise it ends with a space. The page total is read
        /// from the control for each section as it is written.
        /// </summary>
        public void AddDisclosureHeaderOnly(ITextControl textControl, bool binaryStreamType)
        {
            if (headerAndFooterData == null)
            {
                return;
            }

            var footerContent = headerAndFooterData["PrintedBy"];
            var headerContent = headerAndFooterData["Header"];

            // create the new headers
            foreach (Section section in textControl.Sections)
            {
                // Built from the Header value first, then the date and the PrintedBy value.
                var footerText = headerContent + " on " + DateTime.Now.ToShortDateString() + " by " + footerContent;

                var footerExists = false;
                var headerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Header);
                if (headerTextContent != null)
                {
                    footerExists = true;
                    var header = headerTextContent.Selection.Text;
                    // Do not add duplicate header.
                    if (header != null && header.Contains(headerContent) && header.Contains(footerContent)) continue;
                }

                section.HeadersAndFooters.Add(HeaderFooterType.Header);
                headerTextContent = section.HeadersAndFooters.GetItem(HeaderFooterType.Header);

                headerTextContent.Selection = new Selection(0, 0)
                {
                    ParagraphFormat = { Alignment = HorizontalAlignment.Center },
                    Text = footerText
                };

                // Appends " Page " after the text just written; the page number field follows it.
                headerTextContent.Selection = new Selection(headerTextContent.Selection.Text.Length, 1)
                {
                    ParagraphFormat = { Alignment = HorizontalAlignment.Center },
                    Text = " Page "
                };
                // After the field is added, the next text assignment writes " of N" after it.
                headerTextContent.PageNumberFields.Add(new PageNumberField(1, NumberFormat.Unicoded));
                headerTextContent.Selection.Text = (footerExists == false && binaryStreamType) ? " of " + textControl.Pages + Environment.NewLine : " of " + textControl.Pages + " ";
            }
        }

		/// <summary>
		/// Draft view is set only on a non-server control. The loop runs the page count taken
		/// before any edits. When a page is removed the enumerator is not moved, so the same
		/// Current is checked again in the next pass; otherwise it moves to the next page.
		/// </summary>
		public void RemoveEmptyPages(ITextControl textControl)
		{
			if (!textControl.IsServerTextControl)
				textControl.ViewMode = ViewMode.DraftView;

			var numberOfPages = textControl.GetPages().Count;
			var pageEnumerator = textControl.GetPages().GetEnumerator();
			pageEnumerator.MoveNext();
			for (int i = 0; i < numberOfPages; i++)
			{
				var page = pageEnumerator.Current;
				if (page.Length == 1) // page with no text (this page only has the header area of the page - not the body text of the page) therefore removing it.
				{
					// Selects the one character just before the page start and deletes it; for a
					// page starting at 120, character 119 is removed.
					textControl.Select(page.Start - 1, 1);
					textControl.Selection.Text = "";
				}
				else
				{
					pageEnumerator.MoveNext();
				}
			}
		}

		public void ClearInteractiveFields(ITextControl textControl)
		{
			if (textControl == null)
				return;

			// Materialised with ToList before any text is changed, so the query is not re-run
			// while field texts are being cleared.
			var itemsToMutate = textControl.TextFields.OfType<TextField>().Where(s => interactiveFieldList.Contains(s.Text)).ToList();

			itemsToMutate.ForEach(textField => { textField.Text = string.Empty; });
		}
	}
}
