// Stand-in for Microsoft's Visual Studio Tools for Applications (VSTA), which no package registry serves:
// the session manager, a session and its IDE, with no window of its own.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.VisualStudio.Tools.Applications
{
    public class SessionManager : IDisposable
    {
        internal IDictionary<string, object> Properties { get; private set; }

        public static SessionManager Create(string hostId, IDictionary<string, object> properties)
        {
            return new SessionManager { Properties = properties };
        }

        public Session CreateSession()
        {
            return new Session(this);
        }

        public void Dispose()
        {
        }
    }

    public class Session : IDisposable
    {
        internal SessionManager Manager { get; }
        internal Project LoadedProject { get; set; }
        public Ide Ide { get; }

        internal Session(SessionManager manager)
        {
            Manager = manager;
            Ide = new Ide(this);
        }

        /// <summary>
        /// A project of every item that the storage's index names.
        /// </summary>
        public Project LoadProject(IProjectStorage storage)
        {
            var items = new Dictionary<string, string>();
            foreach (var name in Read(storage, Project.IndexItem).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                items[name] = Read(storage, name);
            }
            return LoadedProject = new Project(this, items);
        }

        private static string Read(IProjectStorage storage, string name)
        {
            using (var reader = new StreamReader(storage.OpenItem(name, false)))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            LoadedProject = null;
        }
    }

    public class Ide
    {
        private readonly Session _session;
        private bool _visible;

        /// <summary>
        /// The user closed the IDE.
        /// </summary>
        public event EventHandler Deactivated;

        internal Ide(Session session)
        {
            _session = session;
        }

        public void Show()
        {
            _visible = true;
        }

        public void GetState(out bool visible, out bool busy)
        {
            visible = _visible;
            busy = _session.LoadedProject != null;
        }
    }
}
