// Stand-in for SevenZipSharp (needs the native 7z.dll, not to be had): the extractor members the replication import calls, reading the volumes the compressor stand-in writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace SevenZip
{
    /// <summary>
    /// Opens an archive by its file or by its first volume (archive.001): the volumes beside it
    /// (.002, .003, ...) are read after it in order.
    /// </summary>
    public class SevenZipExtractor : IDisposable
    {
        private readonly List<string> volumes;

        public SevenZipExtractor(string archiveFullName)
        {
            Match volume = Regex.Match(archiveFullName, @"^(?<name>.*)\.(?<number>\d{3})$");
            if (!volume.Success)
            {
                volumes = new List<string> { archiveFullName };
                return;
            }
            string name = volume.Groups["name"].Value;
            volumes = new List<string>();
            for (int number = 1; File.Exists(name + "." + number.ToString("000")); number++)
            {
                volumes.Add(name + "." + number.ToString("000"));
            }
            if (volumes.Count == 0)
            {
                throw new FileNotFoundException("The first volume of the archive is missing.", archiveFullName);
            }
        }

        /// <summary>Writes every file of the archive below the directory, replacing files of the same name.</summary>
        public void ExtractArchive(string directory)
        {
            using (var joined = new MemoryStream())
            {
                foreach (string volume in volumes)
                {
                    using (FileStream part = File.OpenRead(volume))
                    {
                        part.CopyTo(joined);
                    }
                }
                joined.Position = 0;
                using (var archive = new ZipArchive(joined, ZipArchiveMode.Read))
                {
                    string root = Path.GetFullPath(directory);
                    foreach (ZipArchiveEntry entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        if (!target.StartsWith(root, StringComparison.Ordinal))
                        {
                            throw new InvalidDataException("The archive names a file outside the directory: " + entry.FullName);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream source = entry.Open())
                        using (FileStream file = File.Create(target))
                        {
                            source.CopyTo(file);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
