// Stand-in for Microsoft's Visual Studio Tools for Applications (VSTA), which no package registry serves:
// a loaded project, its items' code elements, and the debugging handshake with the host's IExternalDebugHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using CS = Microsoft.CodeAnalysis.CSharp.Syntax;
using VB = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Microsoft.VisualStudio.Tools.Applications
{
    public interface IExternalDebugHost
    {
        uint OnBeforeDebugStarting(string projectId);

        void OnDebugStarting(string projectId);

        void OnDebugStopping(string projectId);

        void OnDebugAttachFailed(string projectId);
    }

    public class Project : IDisposable
    {
        /// <summary>
        /// The item that names the project's other items.
        /// </summary>
        internal const string IndexItem = "ProjectItems.index";

        private readonly Session _session;
        private readonly Dictionary<string, string> _items;
        private readonly string _id = Guid.NewGuid().ToString();

        public BinaryManager BinaryManager { get; }

        public event EventHandler ProjectChangeCommitted;

        internal Project(Session session, Dictionary<string, string> items)
        {
            _session = session;
            _items = items;
            BinaryManager = new BinaryManager(items);
        }

        public void Save(IProjectStorage storage)
        {
            foreach (var item in _items.Concat(new[] { new KeyValuePair<string, string>(IndexItem, string.Join("\n", _items.Keys)) }))
            {
                using (var writer = new StreamWriter(storage.OpenItem(item.Key, true)))
                {
                    writer.Write(item.Value);
                }
            }
        }

        public ProjectItem GetProjectItem(string name)
        {
            return new ProjectItem(name, _items[name]);
        }

        public void StartDebugging()
        {
            var host = (IExternalDebugHost)_session.Manager.Properties["ExternalDebugHost"];
            try
            {
                if (host.OnBeforeDebugStarting(_id) == 0)
                {
                    throw new InvalidOperationException("The debuggee process was not started.");
                }
            }
            catch
            {
                host.OnDebugAttachFailed(_id);
                throw;
            }
            // The IDE attaches its debugger to the debuggee process here.
            host.OnDebugStarting(_id);
        }

        public void StopDebugging()
        {
            ((IExternalDebugHost)_session.Manager.Properties["ExternalDebugHost"]).OnDebugStopping(_id);
        }

        public void Dispose()
        {
            if (_session.LoadedProject == this)
            {
                _session.LoadedProject = null;
            }
        }
    }

    public class ProjectItem
    {
        private readonly string _name;
        private readonly string _text;

        internal ProjectItem(string name, string text)
        {
            _name = name;
            _text = text;
        }

        /// <summary>
        /// The classes and methods declared in the item's source.
        /// </summary>
        public IEnumerable<CodeElement> GetCodeElements()
        {
            var names = _name.EndsWith(".vb")
                ? VisualBasicSyntaxTree.ParseText(_text).GetRoot().DescendantNodes().Select(n => (n as VB.TypeStatementSyntax)?.Identifier.Text ?? (n as VB.MethodStatementSyntax)?.Identifier.Text)
                : CSharpSyntaxTree.ParseText(_text).GetRoot().DescendantNodes().Select(n => (n as CS.BaseTypeDeclarationSyntax)?.Identifier.Text ?? (n as CS.MethodDeclarationSyntax)?.Identifier.Text);
            return names.Where(n => n != null).Select(n => new CodeElement(n)).ToList();
        }
    }

    public class CodeElement
    {
        public string Name { get; }

        internal CodeElement(string name)
        {
            Name = name;
        }

        public void Activate()
        {
            Console.WriteLine("IDE: current element is {0}", Name);
        }
    }
}
