using System;
using System.Text.RegularExpressions;

namespace cyviRix.Framework.RTF
{
    /// <summary>
    /// Ink kept in an RTF text (a graphic note drawn on): the ink and the graphic note's uid are
    /// hidden text of the RTF, "InkStream:" and "GraphicNoteUid:" each followed by the value up to the
    /// next control word or group end.
    /// </summary>
    public static class RTF
    {
        private const string InkMarker = "InkStream:";
        private const string GraphicNoteMarker = "GraphicNoteUid:";

        /// <summary>
        /// Takes the ink (base64) and the graphic note uid out of the RTF. The RTF given back has both
        /// markers with their values removed. False, with nothing taken out, when the RTF holds no ink.
        /// </summary>
        public static bool GetInkFromRtf(string rtf, out byte[] ink, out Guid graphicNoteUid, out string rtfWithoutInk)
        {
            ink = null;
            graphicNoteUid = Guid.Empty;
            rtfWithoutInk = rtf;
            if (string.IsNullOrEmpty(rtf))
            {
                return false;
            }

            string inkText = Value(rtf, InkMarker);
            if (string.IsNullOrEmpty(inkText))
            {
                return false;
            }

            try
            {
                ink = Convert.FromBase64String(inkText);
            }
            catch (FormatException)
            {
                return false;
            }

            Guid uid;
            if (Guid.TryParse(Value(rtf, GraphicNoteMarker), out uid))
            {
                graphicNoteUid = uid;
            }

            rtfWithoutInk = Remove(Remove(rtf, InkMarker), GraphicNoteMarker);
            return true;
        }

        private static string Value(string rtf, string marker)
        {
            Match match = Regex.Match(rtf, Regex.Escape(marker) + @"([^\\{}\s]*)");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string Remove(string rtf, string marker)
        {
            return Regex.Replace(rtf, Regex.Escape(marker) + @"[^\\{}\s]*", string.Empty);
        }
    }
}
