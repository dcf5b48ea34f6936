// Stand-in for Microsoft's Visual Studio Tools for Applications (VSTA), which no package registry serves:
// builds a project's C# or VB items with Roslyn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Microsoft.VisualStudio.Tools.Applications
{
    public class BinaryManager
    {
        private readonly Dictionary<string, string> _items;
        private List<SourceError> _errors;

        internal BinaryManager(Dictionary<string, string> items)
        {
            _items = items;
        }

        private KeyValuePair<string, string> ProjectFile
        {
            get { return _items.First(i => i.Key.EndsWith("proj")); }
        }

        public string AssemblyName
        {
            get { return Regex.Match(ProjectFile.Value, "<AssemblyName>(.*)</AssemblyName>").Groups[1].Value + ".dll"; }
        }

        /// <summary>
        /// The built assembly and its pdb, or none where the build failed.
        /// </summary>
        public IEnumerable<BinaryItem> GetBinaryItems()
        {
            var isVb = ProjectFile.Key.EndsWith(".vbproj");
            var references = new[] { typeof(object), typeof(Uri), typeof(Enumerable) }.Select(t => t.Assembly.Location)
                .Concat(Regex.Matches(ProjectFile.Value, "<HintPath>(.*)</HintPath>").Cast<Match>().Select(m => m.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar)))
                .Select(path => MetadataReference.CreateFromFile(path));
            var trees = _items.Where(i => i.Key.EndsWith(isVb ? ".vb" : ".cs")).Select(i => isVb
                ? VisualBasicSyntaxTree.ParseText(SourceText.From(i.Value, Encoding.UTF8), path: i.Key)
                : CSharpSyntaxTree.ParseText(SourceText.From(i.Value, Encoding.UTF8), path: i.Key));
            var name = Path.GetFileNameWithoutExtension(AssemblyName);
            var compilation = isVb
                ? (Compilation)VisualBasicCompilation.Create(name, trees, references, new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, embedVbCoreRuntime: true))
                : CSharpCompilation.Create(name, trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var assembly = new MemoryStream();
            var pdb = new MemoryStream();
            var result = compilation.Emit(assembly, pdb, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
            _errors = result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => new SourceError(d)).ToList();
            return result.Success
                ? new[] { new BinaryItem(AssemblyName, assembly.ToArray()), new BinaryItem(name + ".pdb", pdb.ToArray()) }
                : new BinaryItem[0];
        }

        /// <summary>
        /// The last build's errors, null where there were none.
        /// </summary>
        public IEnumerable<SourceError> GetSourceErrors()
        {
            return _errors != null && _errors.Any() ? _errors : null;
        }
    }

    public class BinaryItem
    {
        private readonly byte[] _bytes;

        public string Name { get; }

        internal BinaryItem(string name, byte[] bytes)
        {
            Name = name;
            _bytes = bytes;
        }

        public Stream GetStream()
        {
            return new MemoryStream(_bytes, false);
        }
    }

    public class SourceError
    {
        public string FileName { get; }
        public int LineNumber { get; }
        public int ColumnNumber { get; }
        public string Description { get; }

        internal SourceError(Diagnostic diagnostic)
        {
            var span = diagnostic.Location.GetLineSpan();
            FileName = span.Path;
            LineNumber = span.StartLinePosition.Line + 1;
            ColumnNumber = span.StartLinePosition.Character + 1;
            Description = diagnostic.GetMessage();
        }
    }
}
