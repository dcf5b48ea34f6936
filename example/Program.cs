using System;
using System.IO;
using System.Linq;

namespace Vsta.Host.Example
{
    /// <summary>
    /// Plays Titan's part: creates the events project, lets the user's SimStart code run on the simulation data, saves it.
    /// Started with "vb", the project is in Visual Basic.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var isVb = args.Contains("vb");
            IVstaHost host = VstaHost.Instance();
            host.InitData();
            var templatePath = host.GetTemplatePath("VstaTemplates");
            host.DeleteProject(templatePath);
            host.CreateProject(templatePath, isVb);
            host.ShowIde();

            // The user types SimStart's body in the IDE.
            var eventsFile = Path.Combine(host.GetProjectPath(), isVb ? "Events.vb" : "Events.cs");
            var lines = File.ReadAllLines(eventsFile).ToList();
            lines.Insert(lines.FindIndex(line => line.Contains("SimStart")) + (isVb ? 1 : 2), isVb
                ? "            For i As Integer = 1 To UserConstants.Units : data.Unit.Add(New Titan.Domain.Models.UserUnit()) : Next"
                : "            for (var i = 0; i < UserConstants.Units; i++) data.Unit.Add(new Titan.Domain.Models.UserUnit());");
            File.WriteAllLines(eventsFile, lines);

            var userConstants = isVb
                ? "Public Module UserConstants" + Environment.NewLine + "    Public Const Units As Integer = 3" + Environment.NewLine + "End Module"
                : "public static class UserConstants { public const int Units = 3; }";
            host.LoadProject(userConstants, "SimStart", isVb);
            var ran = host.RunProject("SimStart");
            Console.WriteLine("SimStart ran: {0}; units in the simulation data: {1}", ran, host.SimulationData.Unit.Count);

            host.SaveProject();
            host.Dispose();
            Console.WriteLine("Project saved in {0}", host.GetProjectPath());
        }
    }
}
