// Stand-in for SevenZipSharp (needs the native 7z.dll, not to be had): the compressor members the replication export calls, handing on to System.IO.Compression (zip) and splitting the archive into volumes.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SevenZip
{
    public enum OutArchiveFormat
    {
        SevenZip
    }

    public enum CompressionMode
    {
        Create
    }

    /// <summary>
    /// Packs a directory into one archive. With a VolumeSize the archive is cut into volumes of that
    /// many bytes named archive.001, archive.002, ... as 7-Zip names them; without one it is written
    /// whole. The archive's own files are not packed into it.
    /// </summary>
    public class SevenZipCompressor
    {
        public OutArchiveFormat ArchiveFormat { get; set; }

        public CompressionMode CompressionMode { get; set; }

        /// <summary>Where the archive is built before it is cut into volumes.</summary>
        public string TempFolderPath { get; set; }

        /// <summary>Bytes per volume; 0 writes one file.</summary>
        public int VolumeSize { get; set; }

        /// <summary>The item name used for a stream without a name; a directory's files keep their own names.</summary>
        public string DefaultItemName { get; set; }

        public void CompressDirectory(string directory, string archiveName)
        {
            string archiveFileName = Path.GetFileName(archiveName);
            string temp = Path.Combine(string.IsNullOrEmpty(TempFolderPath) ? Path.GetTempPath() : TempFolderPath, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (FileStream stream = File.Create(temp))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    string root = Path.GetFullPath(directory);
                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                        .Where(f => !Path.GetFileName(f).StartsWith(archiveFileName, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string entryName = file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/');
                        ZipArchiveEntry entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                        using (Stream target = entry.Open())
                        using (FileStream source = File.OpenRead(file))
                        {
                            source.CopyTo(target);
                        }
                    }
                }

                if (VolumeSize <= 0)
                {
                    File.Copy(temp, archiveName, true);
                    return;
                }
                byte[] buffer = new byte[VolumeSize];
                using (FileStream source = File.OpenRead(temp))
                {
                    int volume = 1;
                    int read;
                    while ((read = ReadFully(source, buffer)) > 0)
                    {
                        using (FileStream target = File.Create(archiveName + "." + volume.ToString("000")))
                        {
                            target.Write(buffer, 0, read);
                        }
                        volume++;
                    }
                }
            }
            finally
            {
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
            }
        }

        private static int ReadFully(Stream stream, byte[] buffer)
        {
            int total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
