/*
 * Hosts VSTA add-in projects for the simulation: it creates a session and IDE, creates a project
 * from a template or loads the on-disk TitanEvents project, runs compiled event methods against
 * SimulationData and starts or stops debugging. Sessions, projects, binary managers and simulation
 * data are stored per managed thread ID, so each thread works with its own set and must create or
 * load a project before running or debugging. SetupProject links the project to
 * ExternalDebugHostImpl, which launches the debuggee. Each public operation has its own lock, so
 * two calls to the same operation wait for each other, but different operations do not.
 */
using Microsoft.VisualStudio.Tools.Applications;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Vsta.Host
{
    public class VstaHost : IVstaHost, IDisposable
    {
        #region Properties & Members
        /// <summary>
        /// Set on the first call to Instance; the constructor is private, so Instance is the only
        /// way to get a VstaHost.
        /// </summary>
        private static VstaHost _instance;
        private readonly object _createLock, _loadLock, _runLock, _debugLock, _disposeLock, _dataLock;
        private string _projectPath;
        /// <summary>
        /// Set when an invoked event method fails. RunProject then returns false at once until
        /// SetupProject clears it on the next create or load.
        /// </summary>
        private bool _runError;
        /// <summary>
        /// Each dictionary is keyed by managed thread ID. The property wrappers below read and
        /// write the entry for the calling thread and give null when it has none.
        /// </summary>
        private ConcurrentDictionary<int, Session> Sessions { get; set; }
        private ConcurrentDictionary<int, SessionManager> SessionManagers { get; set; }
        private ConcurrentDictionary<int, Project> Projects { get; set; }
        private ConcurrentDictionary<int, VstaBinaryManager> VstaBinaryManagers { get; set; }
        private ConcurrentDictionary<int, SimulationData> SimulationDatas { get; set; }
        private ProjectStorage ProjectStorage { get; set; }
        public Session Session
        {
            get
            {
                return Sessions.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? Sessions[Thread.CurrentThread.ManagedThreadId] : null;
            }
            // Assigning null stores a null entry rather than removing it; Dispose removes entries
            // explicitly.
            set { Sessions[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        public SessionManager SessionManager
        {
            get
            {
                return SessionManagers.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? SessionManagers[Thread.CurrentThread.ManagedThreadId] : null;
            }
            set { SessionManagers[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        private Project Project
        {
            get
            {
                return Projects.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? Projects[Thread.CurrentThread.ManagedThreadId] : null;
            }
            set { Projects[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        private VstaBinaryManager VstaBinaryManager
        {
            get
            {
                return VstaBinaryManagers.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? VstaBinaryManagers[Thread.CurrentThread.ManagedThreadId] : null;
            }
            set { VstaBinaryManagers[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        public SimulationData SimulationData
        {
            get { return SimulationDatas.ContainsKey(Thread.CurrentThread.ManagedThreadId) ? SimulationDatas[Thread.CurrentThread.ManagedThreadId] : null; }
            set { SimulationDatas[Thread.CurrentThread.ManagedThreadId] = value; }
        }
        public static VstaHost Instance()
        {
            return _instance ?? (_instance = new VstaHost());
        }
        private VstaHost()
        {
            _createLock = new object();
            _loadLock = new object();
            _runLock = new object();
            _debugLock = new object();
            _disposeLock = new object();
            _dataLock = new object();

            // Empty means GetProjectPath has not yet fixed the project folder.
            _projectPath = string.Empty;

            Sessions = new ConcurrentDictionary<int, Session>();
            SessionManagers = new ConcurrentDictionary<int, SessionManager>();
            Projects = new ConcurrentDictionary<int, Project>();
            VstaBinaryManagers = new ConcurrentDictionary<int, VstaBinaryManager>();
            SimulationDatas = new ConcurrentDictionary<int, SimulationData>();
        }
        #endregion

        #region Public Members 
        /// <summary>
        /// Makes sure the calling thread has a session, then shows its IDE. Errors appear in a
        /// message box instead of propagating.
        /// </summary>
        public void ShowIde()
        {
            try
            {
                CreateSession();
                if (Session != null)
                {
                    Session.Ide.Show();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::ShowIde: {0}", ex.Message));
            }
        }
        /// <summary>
        /// A project is built only when CreateProjectDirectories reports a newly created
        /// TitanEvents folder. If the folder already exists, the call only makes sure a session
        /// exists. The template storage is patched so the three reference hint paths point under
        /// the domain path, then the project is loaded, linked to the debug host with the
        /// "SimEvent" event and saved.
        /// </summary>
        public void CreateProject(string templatePath, bool isVb)
        {
            var templateFile = isVb ? "VstaTemplate.vbproj" : "VstaTemplate.csproj";
            lock (_createLock)
            {
                try
                {
                    CreateSession();
                    if (CreateProjectDirectories(templatePath, isVb))
                    {
                        IProjectStorage storage;
                        if (isVb)
                        {
                            storage = Microsoft.VisualStudio.Tools.Applications.ProjectStorage.CreateStorageFromTemplate(templatePath, "vbaddin", "VstaTemplate", null);
                        }
                        else
                        {
                            storage = Microsoft.VisualStudio.Tools.Applications.ProjectStorage.CreateStorageFromTemplate(templatePath, "csaddin", "VstaTemplate", null);
                        }
                        StorageHelper.SearchReplaceStorage(storage, templateFile, @"<HintPath>Titan.Domain.dll</HintPath>", string.Format("<HintPath>{0}Titan.Domain.dll</HintPath>", FileHelper.GetDomainPath()), false);
                        StorageHelper.SearchReplaceStorage(storage, templateFile, @"<HintPath>Vsta.Host.dll</HintPath>", string.Format("<HintPath>{0}Vsta.Host.dll</HintPath>", FileHelper.GetDomainPath()), false);
                        StorageHelper.SearchReplaceStorage(storage, templateFile, @"<HintPath>Vsta.Callback.Client.dll</HintPath>", string.Format("<HintPath>{0}Vsta.Callback.Client.dll</HintPath>", FileHelper.GetDomainPath()), false);
                        
                        Project = Session.LoadProject(storage);

                        SetupProject("SimEvent", isVb);

                        SaveProject();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::CreateProject: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Loads the project from the TitanEvents folder on disk. Before loading, it rewrites the
        /// reference hint paths in the project file, swaps the user constants into the
        /// UserConstants file and cleans the Events file, so the loaded project compiles with
        /// current values. Unlike CreateProject, it does not save afterwards.
        /// </summary>
        public void LoadProject(string userConstants, string eventName, bool isVb, bool isDebugging)
        {
            var templateFile = isVb ? "VstaTemplate.vbproj" : "VstaTemplate.csproj";
            var userConstantsFile = isVb ? "UserConstants.vb" : "UserConstants.cs";
            var eventsFile = isVb ? "Events.vb" : "Events.cs";
            lock (_loadLock)
            {
                try
                {
                    CreateSession();

                    // Run data is created once per thread and kept across later loads.
                    if (this.SimulationData == null)
                    {
                        InitData();
                    }

                    var projectFilePath = Path.Combine(GetProjectPath(), templateFile);
                    FileHelper.SearchReplaceString(projectFilePath, @"Titan.Domain.dll", string.Format(@"<HintPath>{0}\Titan.Domain.dll</HintPath>", FileHelper.GetDomainPath()), true);
                    FileHelper.SearchReplaceString(projectFilePath, @"Vsta.Host.dll", string.Format(@"<HintPath>{0}\Vsta.Host.dll</HintPath>", FileHelper.GetDomainPath()), true);
                    FileHelper.SearchReplaceString(projectFilePath, @"Vsta.Callback.Client.dll", string.Format(@"<HintPath>{0}\Vsta.Callback.Client.dll</HintPath>", FileHelper.GetDomainPath()), true);

                    var userConstantsPath = Path.Combine(GetProjectPath(), userConstantsFile);     // add user constants here (static declarations)
                    if (isVb)
                    {
                        FileHelper.ClearClass(userConstantsPath, "Namespace", "End Namespace", isVb);
                        FileHelper.ReplaceClass(userConstantsPath, userConstants, "Namespace VstaTemplate", "", "End Namespace");
                    }
                    else
                    {
                        FileHelper.ClearClass(userConstantsPath, "{", "}", isVb);
                        FileHelper.ReplaceClass(userConstantsPath, userConstants, "namespace VstaTemplate", "{", "}");
                    }
                    var eventsPath = Path.Combine(GetProjectPath(), eventsFile);      // delete Temp Events - to resolve duplicate classes
                    if (isVb)
                    {
                        FileHelper.CleanupClassVb(eventsPath);
                    }
                    else
                    {
                        FileHelper.CleanupClassCs(eventsPath);
                    }

                    // This is the file-backed storage from this project, not the VSTA template
                    // storage used in CreateProject.
                    var storage = new ProjectStorage(GetProjectPath());

                    Project = Session.LoadProject(storage);

                    SetupProject(eventName, isVb);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::LoadProject: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Returns true only when the event method runs successfully. A missing project, binary
        /// manager or data for this thread throws inside the try, so the catch shows a message and
        /// returns false. The result is computed under _runLock but returned after it is released.
        /// </summary>
        public bool RunProject(string eventName)
        {
            lock (_runLock)
            {
                try
                {
                    if (Project == null)
                    {
                        throw new Exception("Project has not been created.");
                    }

                    if (VstaBinaryManager == null)
                    {
                        throw new Exception("Binary manager has not been created.");
                    }

                    if (SimulationData == null)
                    {
                        throw new Exception("Simulation data is null.");
                    }

                    if (_runError)
                    {
                        return false;
                    }

                    // The thread's data goes in before the call and is copied back afterwards, so
                    // the next run sees any changes the event method made.
                    VstaBinaryManager.SimulationData = this.SimulationData;
                    var stat = VstaBinaryManager.GetBinaryItems();
                    // Zero binary items means the project has no built output to load.
                    if (stat == 0)
                    {
                        return false;
                    }

                    VstaBinaryManager.ReadAssemblies();

                    if (!VstaBinaryManager.InvokeMethod(eventName))
                    {
                        _runError = true;
                        return false;
                    }

                    SimulationData = VstaBinaryManager.SimulationData;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::RunProject: {0}", ex.Message));
                    return false;
                }
            }

            return true; 
        }
        /// <summary>
        /// Saves the project each time the project commits a change.
        /// </summary>
        private void Project_ProjectChangeCommitted(object sender, EventArgs e)
        {
            SaveProject();
        }
        /// <summary>
        /// Disposes only the entries of the thread that raises the event, showing the wait cursor
        /// meanwhile.
        /// </summary>
        private void Session_Deactivated(object sender, EventArgs e)
        {
            using (new WaitIconHelper())
            {
                Dispose();
            }
        }
        /// <summary>
        /// Shows a message instead of throwing when no project exists for this thread.
        /// </summary>
        public void SaveProject()
        {
            try
            {
                if (Project == null)
                {
                    System.Windows.Forms.MessageBox.Show("Project has not been created.");
                    return;
                }
                // Store the project in domain files in this project directory while loading simulation.
                ProjectStorage = new ProjectStorage("TitanEvents");
                Project.Save(ProjectStorage);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::SaveProject: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Records the event name and data for the debug host in any case, but starts debugging
        /// only for "SimStart". If SetupProject has not run on this thread, the VstaBinaryManager
        /// access throws and the catch shows the message.
        /// </summary>
        public void DebugProject(string eventName)
        {
            lock (_debugLock)
            {
                try
                {
                    if (Project == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Project has not been created.");
                        return;
                    }
                    VstaBinaryManager.SimulationData = this.SimulationData;
                    ExternalDebugHostImpl.Instance.EventName = eventName;       // SimStart, User, Interrupt etc.

                    if (eventName == "SimStart")
                    {
                        Project.StartDebugging();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::DebugProject: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Takes no lock, unlike DebugProject.
        /// </summary>
        public void StopDebuggingProject()
        {
            if (Project == null)
            {
                System.Windows.Forms.MessageBox.Show("Project has not been created.");
                return;
            }
            Project.StopDebugging();
        }
        /// <summary>
        /// Deletes the files in Properties, then Properties itself, then the project folder's files
        /// and the folder. Directory.Delete is not recursive here, so any other subfolder makes it
        /// throw, and nothing in this method catches that.
        /// </summary>
        public void DeleteProject(string templatePath)
        {
            var directory = Path.GetDirectoryName(templatePath);
            if (directory != null)
            {
                var projectPath = Path.Combine(directory, "TitanEvents");
                if (Directory.Exists(projectPath))
                {
                    string[] files;
                    var propertiesPath = Path.Combine(projectPath, "Properties");
                    if (Directory.Exists(propertiesPath))
                    {
                        files = Directory.GetFiles(propertiesPath);
                        foreach (var file in files)
                        {
                            File.Delete(file);
                        }
                        Directory.Delete(propertiesPath);
                    }
                    files = Directory.GetFiles(projectPath);
                    foreach (var file in files)
                    {
                        File.Delete(file);
                    }

                    Directory.Delete(projectPath);
                }
            }
        }
        /// <summary>
        /// Disposes only the calling thread's project, session manager and session, in that order,
        /// and removes their entries. Other threads keep theirs.
        /// </summary>
        public void Dispose()
        {
            lock (_disposeLock)
            {
                try
                {
                    if (Project != null)
                    {
                        Project.Dispose();
                        Project = null;
                        Projects.TryRemove(Thread.CurrentThread.ManagedThreadId, out var _);
                    }
                    if (SessionManager != null)
                    {
                        SessionManager.Dispose();
                        SessionManager = null;
                        SessionManagers.TryRemove(Thread.CurrentThread.ManagedThreadId, out var _);
                    }
                    if (Session != null)
                    {
                        Session.Dispose();
                        Session = null;
                        Sessions.TryRemove(Thread.CurrentThread.ManagedThreadId, out var _);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Failure in VstaHost::Dispose: {0}", ex.Message));
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates at most one session per thread. The options register the ExternalDebugHostImpl
        /// singleton as the external debug host and turn on IDE debugging. The IDE's Deactivated
        /// event disposes this thread's objects.
        /// </summary>
        private void CreateSession()
        {
            if (Session == null)
            {
                // For IDE Debugging  
                SessionManager = SessionManager.Create("VstaHost", new Dictionary<string, object> { { "ExternalDebugHost", ExternalDebugHostImpl.Instance }, { "IdeDebuggingEnabled", true }, { "InvokeOnMainThread", true } });
                Session = SessionManager.CreateSession();
                Session.Ide.Deactivated += Session_Deactivated;
            }
        }
        /// <summary>
        /// Shared by create and load. It clears _runError and auto-saves on commit, wraps the
        /// project's binary manager and hands it and the project to the debug host. When the IDE is
        /// visible and busy, it selects the code element named after the event in Events.vb or
        /// Events.cs, if one exists.
        /// </summary>
        private void SetupProject(string eventName, bool isVb)
        {
            _runError = false;

            Project.ProjectChangeCommitted += Project_ProjectChangeCommitted;

            VstaBinaryManager = new VstaBinaryManager { BinaryManager = Project.BinaryManager };
            ExternalDebugHostImpl.Instance.VstaBinaryManager = this.VstaBinaryManager;
            ExternalDebugHostImpl.Instance.Project = Project;

            Session.Ide.GetState(out var ideVisible, out var ideBusy);
            if (ideVisible)
            {
                if (ideBusy)
                {
                    var projectItem = Project.GetProjectItem(isVb ? "Events.vb" : "Events.cs");

                    var codeElements = projectItem.GetCodeElements();
                    var codeElement = codeElements.FirstOrDefault(ce => ce.Name == eventName);
                    // Select where we want to start debugging
                    codeElement?.Activate();
                }
            }

        }
        /// <summary>
        /// For a template at "templates\a.zip", the project folder is "templates\TitanEvents"; C#
        /// projects also get a Properties subfolder. The method returns true only when it creates
        /// the folder. An existing folder, or a template path with no directory part, gives false.
        /// </summary>
        private bool CreateProjectDirectories(string templatePath, bool isVb)
        {
            var projectPath = string.Empty;
            var propertiesPath = string.Empty;

            var directory = Path.GetDirectoryName(templatePath);
            if (directory != null)
            {
                projectPath = Path.Combine(directory, "TitanEvents");
                if (!Directory.Exists(projectPath))
                {
                    if (!isVb)
                    {
                        propertiesPath = Path.Combine(projectPath, "Properties");
                    }
                    Directory.CreateDirectory(projectPath);
                    if (!isVb)
                    {
                        Directory.CreateDirectory(propertiesPath);
                    }
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Gives the calling thread empty collections and an empty system-info object, so event
        /// code can add to them without null checks.
        /// </summary>
        public void InitData()
        {
            lock (_dataLock)
            {
                this.SimulationData = new SimulationData
                {
                    Unit = new List<Titan.Domain.Models.UserUnit>(),
                    SystemInfo = new Titan.Domain.Models.UserSystemInfo(),
                    Event = new List<Titan.Domain.Models.UserEvt>(),
                    Pipe = new List<Titan.Domain.Models.UserPipe>(),
                    Spare = new List<Titan.Domain.Models.UserSpare>(),
                    Tank = new List<Titan.Domain.Models.UserTank>(),
                };
            }
        }
        /// <summary>
        /// Resolves the template name against the current directory at the time of the call.
        /// </summary>
        public string GetTemplatePath(string templateName)
        {
            var currentDir = Directory.GetCurrentDirectory();
            var path = Path.Combine(currentDir, templateName);
            return path;
        }

        /// <summary>
        /// The first call fixes the folder to TitanEvents under the current directory of that
        /// moment; later changes of directory do not affect it.
        /// </summary>
        public string GetProjectPath()
        {
            if (!string.IsNullOrEmpty(_projectPath))
            {
                return _projectPath;
            }
            var currentDir = Directory.GetCurrentDirectory();
            _projectPath = Path.Combine(currentDir, "TitanEvents");
            return _projectPath;
        }

        /// <summary>
        /// Needs this thread's binary manager from SetupProject and is true when at least one
        /// binary item is found.
        /// </summary>
        public bool IsRunnable()
        {
            var stat = VstaBinaryManager.GetBinaryItems();
            return (stat > 0);
        }

        #endregion
    }
    /// <summary>
    /// Meant for a using block: it shows the WPF wait cursor while it lives and restores the
    /// earlier override cursor on Dispose, even if that was null.
    /// </summary>
    public class WaitIconHelper : IDisposable
    {
        private System.Windows.Input.Cursor _previousCursor;

        public WaitIconHelper()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }
        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
