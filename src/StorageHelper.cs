/*
 * Performs the same line-based search and replace as FileHelper.SearchReplaceString, but on an
 * item held in project storage instead of a file on disk.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.Tools.Applications;

namespace Vsta.Host
{
    public static class StorageHelper
    {
        /// <summary>
        /// Searches the replace string in storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="item">The item.</param>
        /// <param name="search">The search.</param>
        /// <param name="replace">The replace.</param>
        public static void SearchReplaceStorage(IProjectStorage storage, string item, string search, string replace, bool replaceLine = false)
        {
            var lines = new List<string>();
            // All lines are read and the read stream is disposed before the item is opened again
            // with true for writing, so the rewrite never overlaps the read.
            using (var stream = storage.OpenItem(item, false))
            using (var reader = new StreamReader(stream))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (line != null && line.Contains(search))
                        line = line.Replace(replaceLine ? line : search, replace);
                    lines.Add(line);
                }
            }
            using (var stream = storage.OpenItem(item, true))
            using (var writer = new StreamWriter(stream))
            {
                foreach (var line in lines)
                {
                    writer.Write(line);
                    writer.WriteLine();
                }
            }
        }
    }
}
