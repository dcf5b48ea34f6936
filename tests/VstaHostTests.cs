/*
 * Integration tests that drive VstaHost through the example program's cycle: create the project
 * from the VstaTemplates template, edit its events file as a user would, then load, run, save,
 * delete or dispose. Each test begins with Create, but all of them share the host, the project
 * folder and Console output, so parallel runs are turned off. A Windows Forms timer closes every
 * open form every 100 ms and records its message text, so a message box from the host cannot block
 * a test and can be asserted on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vsta.Host.Tests
{
    public class VstaHostTests : IDisposable
    {
        private readonly IVstaHost _host = VstaHost.Instance();

        /// <summary>
        /// Text of each form the timer closed, in closing order, or null for a form with no
        /// msgbox_text field.
        /// </summary>
        private readonly List<string> _dialogs = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks on the thread's message loop, which a modal message box
        /// keeps running, so it can close the box the test thread is waiting in.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };

        /// <summary>
        /// Closes each dialog that a test shows, keeping its text.
        /// </summary>
        public VstaHostTests()
        {
            _timer.Tick += (sender, e) =>
            {
                // ToList copies OpenForms first because closing a form changes that collection
                // during the loop.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    _dialogs.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form));
                    form.Close();
                }
            };
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// Starts from fresh data and a new project, deleting any project left by an earlier test,
        /// and returns the events file path for editing.
        /// </summary>
        private string Create(bool isVb)
        {
            _host.InitData();
            _host.DeleteProject(_host.GetTemplatePath("VstaTemplates"));
            _host.CreateProject(_host.GetTemplatePath("VstaTemplates"), isVb);
            return Path.Combine(_host.GetProjectPath(), isVb ? "Events.vb" : "Events.cs");
        }

        private static void TypeInEvent(string eventsFile, string eventName, string code)
        {
            var lines = File.ReadAllLines(eventsFile).ToList();
            // The statement lands on the first body line: one below the Sub line in Visual Basic,
            // two below the C# signature to skip its opening brace. If no line names the event,
            // FindIndex gives -1 and the code goes to index 0 or 1.
            lines.Insert(lines.FindIndex(line => line.Contains(eventName)) + (eventsFile.EndsWith(".vb") ? 1 : 2), code);
            File.WriteAllLines(eventsFile, lines);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateProjectPointsHintPathsAtTheApplicationFolder(bool isVb)
        {
            Create(isVb);

            var projectFile = File.ReadAllText(Path.Combine(_host.GetProjectPath(), isVb ? "VstaTemplate.vbproj" : "VstaTemplate.csproj"));
            // CreateProject must point both hint paths at the folder that FileHelper.GetDomainPath
            // gives, and only the C# project carries Properties/AssemblyInfo.cs.
            Assert.Contains("<HintPath>" + FileHelper.GetDomainPath() + "Titan.Domain.dll</HintPath>", projectFile);
            Assert.Contains("<HintPath>" + FileHelper.GetDomainPath() + "Vsta.Host.dll</HintPath>", projectFile);
            Assert.Equal(!isVb, File.Exists(Path.Combine(_host.GetProjectPath(), "Properties", "AssemblyInfo.cs")));
        }

        [Theory]
        [InlineData(false, "public static class UserConstants { public const int Units = 2; }",
            "for (var i = 0; i < UserConstants.Units; i++) data.Unit.Add(new Titan.Domain.Models.UserUnit());")]
        [InlineData(true, "Public Module UserConstants\nPublic Const Units As Integer = 2\nEnd Module",
            "For i As Integer = 1 To UserConstants.Units : data.Unit.Add(New Titan.Domain.Models.UserUnit()) : Next")]
        public void LoadedProjectRunsTheEventOnTheSimulationData(bool isVb, string userConstants, string code)
        {
            var eventsFile = Create(isVb);
            TypeInEvent(eventsFile, "TimeZero", code);
            // Text after the class's end must be gone after loading, as the DoesNotContain check
            // shows; the console is captured to see which code element the IDE activated.
            File.AppendAllText(eventsFile, "stray text");
            var console = new StringWriter();
            Console.SetOut(console);

            _host.ShowIde();
            _host.LoadProject(userConstants, "TimeZero", isVb);

            Assert.Contains("IDE: current element is TimeZero", console.ToString());

            Assert.True(_host.IsRunnable());
            Assert.True(_host.RunProject("TimeZero"));
            // UserConstants.Units is 2, so the loop adds two units: i = 0 and 1 in C#, 1 To 2 in
            // Visual Basic.
            Assert.Equal(2, _host.SimulationData.Unit.Count);
            Assert.DoesNotContain("stray text", File.ReadAllText(eventsFile));
            Assert.Empty(_dialogs);
            _host.Dispose();
        }

        [Fact]
        public void CompileErrorMakesTheProjectNotRunnable()
        {
            // Adding 42 to data.Unit does not compile, so RunProject returns false and exactly one
            // dialog reports the error with its file and line.
            TypeInEvent(Create(false), "SimStart", "data.Unit.Add(42);");
            _host.LoadProject("", "SimStart", false);

            Assert.False(_host.RunProject("SimStart"));
            Assert.Contains("Project is not runnable. User code is in error:", _dialogs.Single());
            Assert.Contains("File: Events.cs Line: 10", _dialogs.Single());
        }

        [Fact]
        public void SaveProjectWritesTheProjectIntoTitanEvents()
        {
            var eventsFile = Create(false);
            // SaveProject writes the created project back to disk, so the deleted events file
            // reappears with the template's SimCustomize method.
            File.Delete(eventsFile);

            _host.SaveProject();

            Assert.Contains("public static void SimCustomize(SimulationData data)", File.ReadAllText(eventsFile));
        }

        [Fact]
        public void DeleteProjectRemovesTitanEvents()
        {
            Create(false);

            _host.DeleteProject(_host.GetTemplatePath("VstaTemplates"));

            Assert.False(Directory.Exists(_host.GetProjectPath()));
        }

        [Fact]
        public void DisposedProjectNoLongerRuns()
        {
            Create(false);
            _host.Dispose();

            // After Dispose the host has no project, so RunProject returns false with exactly one
            // dialog instead of throwing.
            Assert.False(_host.RunProject("SimStart"));

            Assert.Equal(new[] { "Failure in VstaHost::RunProject: Project has not been created." }, _dialogs);
        }

        [Fact]
        public void AssemblyContainerFindsTheEventMethods()
        {
            Create(false);
            _host.LoadProject("", "SimStart", false);
            var binaryManager = ExternalDebugHostImpl.Instance.VstaBinaryManager;
            // The calls run in the order the writes need: paths and built items first, then the
            // assembly and pdb are written to VstaAssemblyPath and VstaSymbolsPath, which the next
            // line reads.
            binaryManager.GetPaths();
            binaryManager.GetBinaryItems();
            binaryManager.CreateBinaryItem(binaryManager.VstaAssemblyItem, binaryManager.VstaAssemblyPath);
            binaryManager.CreateBinaryItem(binaryManager.VstaPdbItem, binaryManager.VstaSymbolsPath);

            var container = AssemblyContainer.LoadAssembly(File.ReadAllBytes(binaryManager.VstaAssemblyPath), File.ReadAllBytes(binaryManager.VstaSymbolsPath));

            // All six event methods of the template's Events class are found by name, each with a
            // non-null value.
            Assert.Equal(new[] { "EndOfTime", "SimCustomize", "SimEnd", "SimEvent", "SimStart", "TimeZero" }, container.Methods.Keys.OrderBy(k => k));
            Assert.All(container.Methods.Values, Assert.NotNull);
            Assert.Empty(_dialogs);
            container.Unload();
        }
    }
}
