/*
 * Acts as the external debug host that VSTA calls around a debugging session. Before debugging, it
 * writes the add-in assembly, symbols and simulation data to disk, creates two named Win32 events
 * keyed by the project ID, launches a separate host process and waits for that process to signal
 * the ready event. When debugging starts, it signals the other event so the child can go on, and
 * on stop or attach failure it releases the stored Process. The singleton keeps the event names
 * and the launched process between calls, so OnBeforeDebugStarting must run before
 * OnDebugStarting. VstaHost sets VstaBinaryManager, Project and EventName on the singleton before
 * debugging begins.
 */
using Microsoft.VisualStudio.Tools.Applications;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Vsta.Host.Properties;

namespace Vsta.Host
{
    public class ExternalDebugHostImpl : IExternalDebugHost
    {

        #region Properties & Members
        /// <summary>
        /// Created lazily by the Instance getter, which also creates the Projects dictionary.
        /// </summary>
        private static ExternalDebugHostImpl _instance = null;
        /// <summary>
        /// Static, so the stop and attach-failed callbacks see the process launched by the last
        /// OnBeforeDebugStarting, whichever thread made that call.
        /// </summary>
        private static Process _loaderProcess;
        /// <summary>
        /// Filled by CreateProcess; only dwProcessId is read afterwards, to look up the launched
        /// process.
        /// </summary>
        private PROCESS_INFORMATION _pi;
        /// <summary>
        /// Both names are built from the project ID in CreateHostingProcess; OnDebugStarting
        /// reopens the starting event by this name.
        /// </summary>
        private string _debugStartingEventName;
        private string _debuggeeReadyEventName;
        private string _simulationDataPath;
        /// <summary>
        /// Keyed by managed thread ID, so each calling thread keeps its own project.
        /// </summary>
        private static ConcurrentDictionary<int, Project> Projects { get; set; }
        public Project Project
        {
            get
            {
                // A thread that has never set Project gets null rather than an exception.
                return Projects.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? Projects[Thread.CurrentThread.ManagedThreadId] : null;
            }
            set { Projects[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        public string EventName { get; set; }
        public VstaBinaryManager VstaBinaryManager { get; set; }
        /// <summary>
        /// Projects is created only here, so the Project accessor needs Instance to have been read
        /// at least once before it is used.
        /// </summary>
        public static ExternalDebugHostImpl Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ExternalDebugHostImpl();
                    Projects = new ConcurrentDictionary<int, Project>();
                }

                return _instance;
            }
        }
        #endregion

        #region External Functions
        [DllImport("kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern Boolean CreateProcess(String lpApplicationName, String lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, Boolean bInheritHandles, UInt32 dwCreationFlags, IntPtr lpEnvironment, String lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the launched host process, or null after showing a message when the ID is empty,
        /// the assembly item is missing, the host executable is missing, the process cannot be
        /// created or the wait ends in an abandoned or timed-out state. The binary manager's paths
        /// and items must be loaded before the assembly and PDB are written to the paths the
        /// command line passes on.
        /// </summary>
        private Process CreateHostingProcess(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
            {
                MessageBox.Show("Invalid project ID");
                return null;
            }
            VstaBinaryManager.GetPaths();
            VstaBinaryManager.GetBinaryItems();
            if (VstaBinaryManager.VstaAssemblyItem == null)
            {
                MessageBox.Show("Assembly item not found.");
                return null;
            }
            VstaBinaryManager.CreateBinaryItem(VstaBinaryManager.VstaAssemblyItem, VstaBinaryManager.VstaAssemblyPath);
            VstaBinaryManager.CreateBinaryItem(VstaBinaryManager.VstaPdbItem, VstaBinaryManager.VstaSymbolsPath);

            // With the default formats and project ID "P1", these become
            // "VstaHostDebugStarting-P1" and "VstaHostDebuggeeReady-P1".
            _debugStartingEventName = string.Format(GlobalConstants.DebugStartingEventNameFormat, projectId);
            _debuggeeReadyEventName = string.Format(GlobalConstants.DebuggeeReadyEventNameFormat, projectId);

            // Both events are manual-reset and start unsignalled. The handle to the starting event
            // is not kept, but it stays open, so the named event persists until OnDebugStarting
            // opens it by name and sets it.
            CreateEvent(IntPtr.Zero, true, false, _debugStartingEventName);

            var hEvent = CreateEvent(IntPtr.Zero, true, false, _debuggeeReadyEventName);

            var debugHostPath = GetDebugHostPath();
            if (debugHostPath == null)
            {
                return null;
            }

            // Serialize data here
            SerializeData();

            // The default format "{0} {1} {2} {3} {4}" joins host path, assembly path, event name,
            // ready-event name and starting-event name with single spaces.
            var commandLine = string.Format(Settings.Default.CommandLineFormat, debugHostPath, VstaBinaryManager.VstaAssemblyPath, EventName, _debuggeeReadyEventName, _debugStartingEventName);
            var processCreated = CreateProcess(commandLine, out _pi);

            if (!processCreated)
            {
                MessageBox.Show("Could not create VSTA host process.");

                return null;
            }

            // Now wait until the VSA module had a chance to arrive
            // Wait no more than 1 min for the debuggee to get ready
            uint dwWaitResult = WaitForSingleObject(hEvent, Win32Constants.TIME_OUT);
            // When the wait fails, the error code is shown but execution falls through and still
            // returns the process.
            switch (dwWaitResult)
            {
                case Win32Constants.WAIT_OBJECT_0: // signalled
                    break;
                case Win32Constants.WAIT_ABANDONED:
                case Win32Constants.WAIT_TIMEOUT:
                    System.Windows.Forms.MessageBox.Show("Timeout error trying to create VSTA host process.");
                    return null;
                case Win32Constants.WAIT_FAILED:
                    int lastError = Marshal.GetLastWin32Error();
                    System.Windows.Forms.MessageBox.Show(string.Format("Wait failed error trying to create VSTA host process. Error = {0}", lastError));
                    break;
            }

            return Process.GetProcessById(_pi.dwProcessId);
        }
        /// <summary>
        /// Returns the configured executable path only if the file exists, otherwise null after a
        /// message.
        /// </summary>
        private string GetDebugHostPath()
        {
            var vstaHostProcess = Settings.Default.VstaHostProcess;
            if (!File.Exists(vstaHostProcess))
            {
                MessageBox.Show("Cannot find debugging host file.");
                return null;
            }

            return vstaHostProcess;
        }
        /// <summary>
        /// lpApplicationName is null, so Windows takes the executable from the first token of the
        /// command line. The child inherits inheritable handles and gets its own console.
        /// STARTUPINFO.cb must hold the structure size for the call to accept it.
        /// </summary>
        private bool CreateProcess(string commandLine, out PROCESS_INFORMATION pi)
        {
            pi = new PROCESS_INFORMATION();

            var si = new STARTUPINFO();
            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));

            var secAttr = new SECURITY_ATTRIBUTES();
            var thrdAttr = new SECURITY_ATTRIBUTES();

            return CreateProcess(null, commandLine, ref secAttr, ref thrdAttr, true, Win32Constants.CREATE_NEW_CONSOLE, IntPtr.Zero, null, ref si, out pi);
        }
        /// <summary>
        /// Overwrites simData.xml in the current working directory with the binary manager's
        /// SimulationData; FileMode.Create truncates any earlier file.
        /// </summary>
        private void SerializeData()
        {
            var currentDir = Directory.GetCurrentDirectory();
            _simulationDataPath = Path.Combine(currentDir, "simData.xml");
            using (var stream = new FileStream(_simulationDataPath, FileMode.Create))
            {
                var xmlSerializer = new XmlSerializer(typeof(SimulationData));
                xmlSerializer.Serialize(stream, VstaBinaryManager.SimulationData);
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that ID, which is reported
        /// here as not running.
        /// </summary>
        public bool IsProcessRunning(Process process)
        {
            try
            {
                Process.GetProcessById(process.Id);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }
        #endregion
        #region IExternalDebugHost Implementation
        /// <summary>
        /// The returned process ID goes back to VSTA. An empty ID shows the message here and again
        /// inside CreateHostingProcess.
        /// </summary>
        UInt32 IExternalDebugHost.OnBeforeDebugStarting(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
            {
                MessageBox.Show("Invalid project ID");
            }
            _loaderProcess = CreateHostingProcess(projectId);
            return (UInt32)_loaderProcess?.Id;
        }
        /// <summary>
        /// Setting the event named during OnBeforeDebugStarting releases the child that is waiting
        /// on it. OpenExisting throws if that event was never created.
        /// </summary>
        void IExternalDebugHost.OnDebugStarting(string projectId)
        {
            if (string.IsNullOrEmpty(projectId))
            {
                MessageBox.Show("Invalid project ID");
            }
            var debugStartingEvent = EventWaitHandle.OpenExisting(_debugStartingEventName);
            if (!debugStartingEvent.Set())
            {
                System.Windows.Forms.MessageBox.Show("Could not tell debbuggee to start running the addin code.");
            }
        }
        /// <summary>
        /// Any exception, including one from a null _loaderProcess, is shown in a message box
        /// instead of propagating.
        /// </summary>
        void IExternalDebugHost.OnDebugStopping(string projectId)
        {
            try
            {
                if (!_loaderProcess.HasExited)
                {
                    _loaderProcess.Close();
                }
                if (IsProcessRunning(_loaderProcess))
                {
                    var exitCode = _loaderProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only releases the Process object when one was launched and has not exited.
        /// </summary>
        void IExternalDebugHost.OnDebugAttachFailed(string projectId)
        {
            try
            {
                if (_loaderProcess == null)
                {
                    return;
                }

                if (!_loaderProcess.HasExited)
                {
                    _loaderProcess.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
    /// <summary>
    /// Each value is read once from Settings when the class is first used.
    /// </summary>
    static class GlobalConstants
    {
        public static string CommandLineFormat = Settings.Default.CommandLineFormat;
        public static string DebugStartingEventNameFormat = Settings.Default.DebugStartingEventNameFormat;
        public static string DebuggeeReadyEventNameFormat = Settings.Default.DebuggeeReadyEventNameFormat;
    }
}
