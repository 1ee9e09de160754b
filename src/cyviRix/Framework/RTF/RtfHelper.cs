using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Neo.Core;

namespace cyviRix.Framework.RTF
{
    /// <summary>
    /// Helpers for RTF that the clients write.
    /// </summary>
    public static class RtfHelper
    {
        private static readonly Regex BitmapSize = new Regex(@"BitmapSize:\s*(\d+)\s*[x,]\s*(\d+)", RegexOptions.Compiled);
        private static readonly Regex Goal = new Regex(@"\\picwgoal-?\d+\\pichgoal-?\d+", RegexOptions.Compiled);

        /// <summary>
        /// Sizes the pictures of an RTF text for a screen resolution: the client notes the pixel size
        /// of the bitmap as "BitmapSize:width,height" (or widthxheight), and each picture's goal size
        /// becomes that size at xDpi by yDpi, in twips. RTF without the note is returned as it is.
        /// </summary>
        public static string RecreateMetaFile8(string rtf, float xDpi, float yDpi, ObjectContext context)
        {
            if (string.IsNullOrEmpty(rtf) || xDpi <= 0 || yDpi <= 0)
            {
                return rtf;
            }

            Match size = BitmapSize.Match(rtf);
            if (!size.Success)
            {
                return rtf;
            }

            int width = int.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture);
            int height = int.Parse(size.Groups[2].Value, CultureInfo.InvariantCulture);
            int goalWidth = (int)Math.Round(width * 1440 / xDpi);
            int goalHeight = (int)Math.Round(height * 1440 / yDpi);
            return Goal.Replace(rtf, "\\picwgoal" + goalWidth.ToString(CultureInfo.InvariantCulture) + "\\pichgoal" + goalHeight.ToString(CultureInfo.InvariantCulture));
        }
    }
}
