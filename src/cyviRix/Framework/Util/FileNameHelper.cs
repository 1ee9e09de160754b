using System.IO;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// File name and extension helpers.
    /// </summary>
    public static class FileNameHelper
    {
        /// <summary>
        /// The extension of the file name with its dot (".pdf"), or an empty string when it has none.
        /// </summary>
        public static string GetExtensionFromFileName(string fileName)
        {
            int dot = ExtensionStart(fileName);
            return dot < 0 ? string.Empty : fileName.Substring(dot);
        }

        /// <summary>
        /// The file name with <paramref name="newExtension"/> (with or without its dot) in place of its
        /// extension. When <paramref name="replaceExtension"/> is false the new extension is appended
        /// after the old one ("a.rtf" becomes "a.rtf.pdf").
        /// </summary>
        public static string CreateFileNameWithNewExtension(string fileName, string newExtension, bool replaceExtension)
        {
            string name = fileName ?? string.Empty;
            string extension = string.IsNullOrEmpty(newExtension) || newExtension[0] == '.'
                ? newExtension ?? string.Empty
                : "." + newExtension;

            int dot = ExtensionStart(name);
            if (replaceExtension && dot >= 0)
            {
                name = name.Substring(0, dot);
            }
            return name + extension;
        }

        /// <summary>
        /// The index of the dot that starts the extension (after the last directory separator), or -1.
        /// </summary>
        private static int ExtensionStart(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return -1;
            }

            int dot = fileName.LastIndexOf('.');
            int separator = fileName.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\' });
            return dot > separator && dot < fileName.Length - 1 ? dot : -1;
        }
    }
}
