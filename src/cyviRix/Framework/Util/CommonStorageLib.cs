using System.IO;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// The folder where the server keeps its temporary working files.
    /// </summary>
    public static class CommonStorageLib
    {
        /// <summary>
        /// The storage folder, ending with a directory separator so that a file name can be appended.
        /// </summary>
        public static string BaseFolder { get; } =
            Path.Combine(Path.GetTempPath(), "cyviRix", "CommonStorage") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Creates (or truncates) the file of that name in <see cref="BaseFolder"/> for writing. The
        /// caller disposes the stream.
        /// </summary>
        public static FileStream CreateFile(string fileName)
        {
            Directory.CreateDirectory(BaseFolder);
            return new FileStream(Path.Combine(BaseFolder, fileName), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }
    }
}
