// Stand-in for Microsoft's Visual Studio Tools for Applications (VSTA), which no package registry serves:
// a project's storage, and one made from a template folder and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.VisualStudio.Tools.Applications
{
    public interface IProjectStorage
    {
        bool ItemExists(string itemName);

        Stream OpenItem(string itemName, bool writeAccess);
    }

    public class ProjectStorage : IProjectStorage
    {
        private readonly Dictionary<string, byte[]> _items = new Dictionary<string, byte[]>();

        /// <summary>
        /// The files of the template folder templateName inside templatePath, its project file named projectName.
        /// </summary>
        public static IProjectStorage CreateStorageFromTemplate(string templatePath, string templateName, string projectName, IDictionary<string, string> customParameters)
        {
            var folder = Path.Combine(templatePath, templateName);
            var storage = new ProjectStorage();
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                var name = file.Substring(folder.Length + 1);
                if (name.EndsWith("proj"))
                {
                    name = projectName + Path.GetExtension(name);
                }
                storage._items[name] = File.ReadAllBytes(file);
            }
            storage._items[Project.IndexItem] = Encoding.UTF8.GetBytes(string.Join("\n", storage._items.Keys));
            return storage;
        }

        public bool ItemExists(string itemName)
        {
            return _items.ContainsKey(itemName);
        }

        public Stream OpenItem(string itemName, bool writeAccess)
        {
            return writeAccess ? new ItemStream(bytes => _items[itemName] = bytes) : new MemoryStream(_items[itemName], false);
        }

        /// <summary>
        /// Replaces its item when it is closed.
        /// </summary>
        private class ItemStream : MemoryStream
        {
            private Action<byte[]> _commit;

            public ItemStream(Action<byte[]> commit)
            {
                _commit = commit;
            }

            protected override void Dispose(bool disposing)
            {
                _commit?.Invoke(ToArray());
                _commit = null;
                base.Dispose(disposing);
            }
        }
    }
}
