/*
 * Declares the operations a host offers to create, load, save, run, debug, stop and delete a
 * template-based project, show an IDE and report whether it can run, with simulation data exposed
 * as a settable property.
 */
namespace Vsta.Host
{
    public interface IVstaHost
    {
        SimulationData SimulationData { get; set; }

        void InitData();

        string GetTemplatePath(string templateName);

        string GetProjectPath();

        void CreateProject(string templatePath, bool isVb);

        void ShowIde();

        /// <summary>
        /// Callers that omit isDebugging get false.
        /// </summary>
        void LoadProject(string userConstants, string eventName, bool isVb, bool isDebugging = false);

        void SaveProject();

        bool RunProject(string eventName);

        void DebugProject(string eventName);

        void StopDebuggingProject();

        void DeleteProject(string templatePath);

        void Dispose();

        bool IsRunnable();
    }
}
