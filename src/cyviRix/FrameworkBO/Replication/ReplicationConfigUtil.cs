using System;
using System.Collections.Generic;
using System.IO;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// Where replication keeps its files, and which database holds a replicated table.
    /// </summary>
    public static class ReplicationConfigUtil
    {
        /// <summary>
        /// The export directory of that name (a cache machine's name on the cache, its uid on the
        /// master) below the temporary folder, made when missing.
        /// </summary>
        public static string GetExportDirectoryName(string name)
        {
            string directory = Path.Combine(Path.GetTempPath(), "cyviRix", "Replication", "Export", name);
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>The database that holds the table: every replicated table is in the PRM database itself.</summary>
        public static string GetDBForTable(string database, string tableName)
        {
            return database;
        }

        /// <summary>Deletes the files; a file that cannot be deleted is logged and left.</summary>
        public static void DeleteFile(List<string> fileNames, ILog logger)
        {
            foreach (string fileName in fileNames ?? new List<string>())
            {
                try
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception exception)
                {
                    Logging.LogException(logger, "Failed to delete " + fileName, exception);
                }
            }
        }

        /// <summary>Deletes the files of the directory that match the pattern ("*.dat").</summary>
        public static void DeleteFile(string directoryName, string searchPattern, ILog logger)
        {
            if (!Directory.Exists(directoryName))
            {
                return;
            }
            DeleteFile(new List<string>(Directory.GetFiles(directoryName, searchPattern)), logger);
        }
    }
}
