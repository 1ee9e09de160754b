/*
 * Sets the checkbox and selected-radio-button glyphs to the "Segoe UI Symbol" font across the
 * whole text control, then puts the caller's selection back. Also inserts plain text or a
 * hypertext link at the selection.
 */
using System.Linq;

namespace FrameworkBO.FormattingTemplates.TXTextControlServices
{
    public class TXTextControlFormattingService
    {
        protected readonly string[] Symbols_To_Fix;
        protected readonly string _symbolFont = "Segoe UI Symbol";

        protected readonly string _checkboxCharacter = '☑'.ToString();
        protected readonly string _selectedRadioButton = "🔘";

        public TXTextControlFormattingService()
        {
            // Field initializers run before this constructor body, so both glyph strings are
            // already set when the array is built.
            Symbols_To_Fix = new[] { _checkboxCharacter, _selectedRadioButton };
        }

        public void FixSymbolFonts(ITextControl textControl)
        {
            if (textControl is null)
                return;

            var originalStart = textControl.Selection?.Start ?? 0;
            var originalLength = textControl.Selection?.Length ?? 0;

            foreach (var symbol in Symbols_To_Fix)
            {
                // Each symbol is searched from the start, so glyphs before the last match of the
                // previous symbol are found too.
                textControl.Select(0, 0);
                // Each Find starts at the current selection start, and the font is then set on
                // Selection, so the loop treats the match as selected. Bumping Start by one makes
                // the next Find begin after the match's first character.
                while (textControl.Find(symbol, textControl.Selection.Start, TXTextControl.FindOptions.MatchCase) != -1)
                {
                    textControl.Selection.FontName = _symbolFont;

                    textControl.Selection.Start++;
                }
            }

            textControl.Select(originalStart, originalLength);
        }
        

        public void InsertHyperLink(ITextControl textControl, string text, string link = null)
        {
            if (textControl?.Selection is null)
                return;

            // A null or empty link inserts the text in place of the selection. Otherwise the
            // selected text is deleted and the link, showing the text, is added through
            // HypertextLinks.
            if (string.IsNullOrEmpty(link))
            {
                textControl.Selection.Text = text;
                return;
            }

            textControl.Selection.Text = "";
            textControl.HypertextLinks.Add(new TXTextControl.HypertextLink(text, link));
        }
    }
}
