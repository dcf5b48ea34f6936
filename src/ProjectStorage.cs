/*
 * Backs a VSTA project with plain files under one root directory, resolving each item name
 * relative to that root.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.Tools.Applications;

namespace Vsta.Host
{

    public class ProjectStorage : IProjectStorage
    {
        private readonly string _rootDirectory;

        public ProjectStorage(string pathRoot)
        {
            _rootDirectory = pathRoot;
        }

        /// <summary>
        /// Checks only for a file, so a directory with the item's name gives false.
        /// </summary>
        public bool ItemExists(string itemName)
        {
            var strPath = Path.Combine(_rootDirectory, itemName);  // project/directory path  
            return File.Exists(strPath);
        }


        /// <summary>
        /// On any I/O failure it shows the message and returns null instead of throwing.
        /// </summary>
        public Stream OpenItem(string itemName, bool writeAccess)
        {
            try
            {
                var strPath = Path.Combine(_rootDirectory, itemName); // project/directory path  
                // Decide whether to open read or create (for write)  
                var fm = writeAccess ? FileMode.OpenOrCreate : FileMode.Open;

                // Create or open the backing file  
                return File.Open(strPath, fm);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }
    }
}
