/*
 * Finds the compiled user assembly and its symbols among a BinaryManager's binary items, reads
 * them into byte arrays, and invokes public methods of a configured type from them by reflection.
 * The usual order is GetBinaryItems (called by ReadAssemblies if needed), then ReadAssemblies,
 * then InvokeMethod; InvokeMethod fails with a message if the bytes were never read.
 * SimulationData, AssemblyContainer and VstaAssembly are kept per thread in dictionaries keyed by
 * managed thread id. The loaded assembly and byte arrays are shared by all threads using one
 * instance. Most failures are shown in message boxes rather than thrown.
 */
namespace Vsta.Host
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Tools.Applications;
    using Titan.Domain.Models;

    public class VstaBinaryManager : IDisposable
    {
        private byte[] _assemblyBytes;
        private byte[] _pdbBytes;
        private string _vstaAssemblyName;
        private string _vstaPdbName;
        private Assembly _domainAssembly;
        private Assembly _vstaAssembly;
        /// <summary>
        /// Static, so one flag covers every instance; each constructor sets it back to true, and
        /// GetBinaryItems clears it after reporting compile errors once.
        /// </summary>
        private static bool _showCodingErrors;
        public string DomainAssemblyRunPath;

        private IEnumerable<BinaryItem> BinaryItems { get; set; }
        private ConcurrentDictionary<int, Assembly> VstaAssemblies { get; set; }
        private ConcurrentDictionary<int, AssemblyContainer> AssemblyContainers { get; set; }
        private ConcurrentDictionary<int, SimulationData> SimulationDatas { get; set; }


        public string VstaAssemblyPath { get; set; }
        public string VstaSymbolsPath { get; set; }
        public BinaryItem VstaAssemblyItem { get; set; }
        public BinaryItem VstaPdbItem { get; set; }
        public BinaryManager BinaryManager { get; set; }

        /// <summary>
        /// Each of these three properties reads and writes the entry for the calling thread's
        /// managed id, and returns null for a thread that never assigned one.
        /// </summary>
        public Assembly VstaAssembly
        {
            get
            {
                if (this.VstaAssemblies.ContainsKey(System.Threading.Thread.CurrentThread.ManagedThreadId))
                {
                    return this.VstaAssemblies[System.Threading.Thread.CurrentThread.ManagedThreadId];
                }
                return null;
            }
            set
            {
                this.VstaAssemblies[System.Threading.Thread.CurrentThread.ManagedThreadId] = value;
            }
        }

        public AssemblyContainer AssemblyContainer
        {
            get
            {
                if (this.AssemblyContainers.ContainsKey(System.Threading.Thread.CurrentThread.ManagedThreadId))
                {
                    return this.AssemblyContainers[System.Threading.Thread.CurrentThread.ManagedThreadId];
                }
                return null;
            }
            set
            {
                this.AssemblyContainers[System.Threading.Thread.CurrentThread.ManagedThreadId] = value;
            }
        }

        /// <summary>
        /// InvokeMethod passes this value, so each calling thread must assign its own data first or
        /// the event method receives null.
        /// </summary>
        public SimulationData SimulationData
        {
            get
            {
                if (this.SimulationDatas.ContainsKey(System.Threading.Thread.CurrentThread.ManagedThreadId))
                {
                    return this.SimulationDatas[System.Threading.Thread.CurrentThread.ManagedThreadId];
                }
                return null;
            }
            set
            {
                this.SimulationDatas[System.Threading.Thread.CurrentThread.ManagedThreadId] = value;
            }
        }

        public VstaBinaryManager()
        {
            try
            {
                DomainAssemblyRunPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Properties.Settings.Default.DomainPath);
                VstaAssemblies = new ConcurrentDictionary<int, Assembly>();
                AssemblyContainers = new ConcurrentDictionary<int, AssemblyContainer>();
                SimulationDatas = new ConcurrentDictionary<int, SimulationData>();
                _showCodingErrors = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failure in VstaBinaryManager(): {0}",ex.Message));
            }
        }

        public void ReadAssemblies()
        {
            try
            {
                if (VstaAssemblyItem == null)
                    GetBinaryItems();
                // If GetBinaryItems found no assembly or symbol item, the null item throws here,
                // and the message-box path leaves the previous byte arrays in place.
                using (var assyStream = VstaAssemblyItem.GetStream())
                {
                    // The buffer is sized from the stream length and filled by a single Read call.
                    _assemblyBytes = new byte[assyStream.Length];
                    assyStream.Read(_assemblyBytes, 0, _assemblyBytes.Length);
                }
                using (var pdbStream = VstaPdbItem.GetStream())
                {
                    _pdbBytes = new byte[pdbStream.Length];
                    pdbStream.Read(_pdbBytes, 0, _pdbBytes.Length);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Failure in VstaBinaryManager:ReadAssemblies {0}", ex.Message));
            }
        }

        public void CreateBinaryItem(BinaryItem item, string path)
        {
            try
            {
                using (var fileStream = item.GetStream())
                {
                    // This buffer is never filled; its length only sets the CopyTo buffer size, so
                    // an empty item makes CopyTo throw for a zero size and the catch reports it.
                    var buffer = new byte[fileStream.Length];
                    // Deleting first lets FileMode.CreateNew succeed, since it throws when the
                    // file already exists.
                    if (File.Exists(path))
                        File.Delete(path);
                    using (var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                    {
                        fileStream.CopyTo(stream, buffer.Length);
                        stream.Flush();
                    }
                    fileStream.Flush();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Failure in VstaBinaryManager:CreateBinaryItem {0}", ex.Message));
            }
        }

        public int GetBinaryItems()
        {
            int count = 0;
            try
            {
                _vstaAssemblyName = this.BinaryManager.AssemblyName;
                _vstaPdbName = Path.GetFileNameWithoutExtension(_vstaAssemblyName) + @".pdb";
                // Items are fetched from BinaryManager once per instance; later calls return the
                // cached total without scanning again or checking source errors.
                if (BinaryItems != null && BinaryItems.Any())
                    return BinaryItems.Count();
                BinaryItems = this.BinaryManager.GetBinaryItems();
                foreach (var item in BinaryItems)
                {
                    var name = item.Name;
                    if (String.Equals(name, this._vstaAssemblyName, StringComparison.OrdinalIgnoreCase))
                    {
                        VstaAssemblyItem = item;
                        if (VstaPdbItem != null)
                            break;
                    }
                    else if (String.Equals(name, this._vstaPdbName, StringComparison.OrdinalIgnoreCase))
                    {
                        VstaPdbItem = item;
                        if (VstaAssemblyItem != null)
                            break;
                    }
                    // Counts items passed over until both targets are found; the item that
                    // completes the pair breaks before counting. For items x.dll, x.pdb, other
                    // with x.dll as the assembly name, the result is 1.
                    count++;
                }
                var sourceErrors = BinaryManager.GetSourceErrors();
                // Any non-null error collection, even an empty one, is reported once. The
                // exception is thrown only to reach the catch below, which shows the text and
                // returns the count.
                if (sourceErrors != null && _showCodingErrors)
                {
                    _showCodingErrors = false;
                    var sourceErrorsArray = sourceErrors as SourceError[] ?? sourceErrors.ToArray();
                    throw new Exception(GetSourceErrors(sourceErrorsArray));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return count;
            }
            return count;
        }

        public void GetPaths()
        {
            _vstaAssemblyName = this.BinaryManager.AssemblyName;
            _vstaPdbName = Path.GetFileNameWithoutExtension(_vstaAssemblyName) + @".pdb";
            // Uses the process working directory, which may differ from the application base
            // directory used elsewhere.
            var dir = Directory.GetCurrentDirectory();
            VstaAssemblyPath = Path.Combine(dir, _vstaAssemblyName);
            VstaSymbolsPath = Path.Combine(dir, _vstaPdbName);
        }

        public bool InvokeMethod(string eventName)
        {
            try
            {
                // load the assembly once
                if (_vstaAssembly == null)
                    _vstaAssembly = Assembly.Load(_assemblyBytes, _pdbBytes);
                // Looks up the type by its simple name from settings. The assembly loaded on the
                // first call stays cached, so bytes read later are ignored by this instance.
                var type =
                    _vstaAssembly
                        .GetTypes()
                        .FirstOrDefault(
                            t => t.Name == Properties.Settings.Default.VstaAssemblyType);
                if (type == null)
                {
                    MessageBox.Show(Properties.Settings.Default.VstaAssemblyType + " type not found.");
                    return false;
                }
                // GetMethod finds only a public method by that name and throws for overloads,
                // which the general catch reports.
                var method = type.GetMethod(eventName);
                if (method == null)
                {
                    MessageBox.Show(eventName + " type not found.");
                    return false;
                }
                // The return value is discarded. Exceptions from the user method arrive wrapped in
                // TargetInvocationException, which is why the general message includes
                // InnerException.
                method.InvokeWithListParameters(this.SimulationData);
            }
            catch (ReflectionTypeLoadException ex)
            {
                ShowReflectionTypeLoadException(ex);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Failure in VstaBinaryManager:InvokeMethod {0}\n\n{1}\n\n{2}", ex.Message, ex.InnerException, ex.StackTrace));
                return false;
            }
            return true;
        }

        private void ShowReflectionTypeLoadException(ReflectionTypeLoadException ex)
        {
            var sb = new StringBuilder();
            // One block per loader error, with the fusion binding log appended for missing-file
            // failures when one was captured.
            foreach (var exSub in ex.LoaderExceptions)
            {
                sb.AppendLine(exSub.Message);
                var exceptionFileNotFound = exSub as FileNotFoundException;
                if (exceptionFileNotFound != null)
                {
                    if (!string.IsNullOrEmpty(exceptionFileNotFound.FusionLog))
                    {
                        sb.AppendLine(@"Fusion Log:");
                        sb.AppendLine(exceptionFileNotFound.FusionLog);
                    }
                }
                sb.AppendLine();
            }
            MessageBox.Show(sb.ToString());
        }

        private string GetSourceErrors(SourceError[] sourceErrors)
        {
            var sb = new StringBuilder();
            // Header, blank line, then one line per error with file, line, column and description.
            sb.AppendLine("Project is not runnable. User code is in error:");
            sb.AppendLine("");
            foreach (var sourceError in sourceErrors)
            {
                sb.AppendLine($"File: {sourceError.FileName} Line: {sourceError.LineNumber} Column: {sourceError.ColumnNumber} {sourceError.Description}");
            }
            return sb.ToString();
        }

        public void Dispose()
        {
        }
    }
}
