/*
 * Tests for the line-based edits of FileHelper and StorageHelper, run on a real file. Each test
 * writes sample lines to a temporary file, runs one edit on its path and compares the lines read
 * back.
 */
using System.IO;
using Xunit;

namespace Vsta.Host.Tests
{
    public class FileHelperTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own empty
        /// temporary file.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        /// <summary>
        /// The whole file is rewritten before each edit, so two Edit calls in one test both start
        /// from the given lines rather than from the previous result.
        /// </summary>
        private string[] Edit(string[] lines, System.Action<string> edit)
        {
            File.WriteAllLines(_file, lines);
            edit(_file);
            return File.ReadAllLines(_file);
        }

        [Fact]
        public void SearchReplaceStringReplacesTheTextOrTheWholeLine()
        {
            var lines = new[] { "  <HintPath>Titan.Domain.dll</HintPath>", "<Other />" };

            // Without the flag only the matched text changes and the indent stays; with true the
            // whole matching line becomes the replacement, so the two leading spaces go; a file
            // that does not exist gives false.
            Assert.Equal(new[] { "  <HintPath>C:\\Titan.Domain.dll</HintPath>", "<Other />" },
                Edit(lines, file => FileHelper.SearchReplaceString(file, "Titan.Domain.dll", "C:\\Titan.Domain.dll")));
            Assert.Equal(new[] { "<HintPath>C:\\Titan.Domain.dll</HintPath>", "<Other />" },
                Edit(lines, file => FileHelper.SearchReplaceString(file, "Titan.Domain.dll", "<HintPath>C:\\Titan.Domain.dll</HintPath>", true)));
            Assert.False(FileHelper.SearchReplaceString(_file + ".missing", "a", "b"));
        }

        [Fact]
        public void ClearSearchStringRemovesTheLinesHoldingIt()
        {
            // Every line containing the search text is dropped, and the other lines keep their
            // order.
            Assert.Equal(new[] { "keep", "keep too" }, Edit(new[] { "keep", "drop this", "keep too" }, file => FileHelper.ClearSearchString(file, "drop")));
        }

        [Fact]
        public void ConstantsClassIsClearedAndReplaced()
        {
            var lines = new[] { "namespace VstaTemplate", "{", "    public const int Old = 1;", "}" };

            // ClearClass with braces as markers empties the body between them; ReplaceClass
            // rebuilds the file from header, body and footer, and the empty opening marker adds no
            // line, which gives three Visual Basic lines.
            Assert.Equal(new[] { "namespace VstaTemplate", "{", "}" }, Edit(lines, file => FileHelper.ClearClass(file, "{", "}", false)));
            Assert.Equal(new[] { "Namespace VstaTemplate", "Public Const Units = 2", "End Namespace" },
                Edit(lines, file => FileHelper.ReplaceClass(file, "Public Const Units = 2", "Namespace VstaTemplate", "", "End Namespace")));
        }

        [Fact]
        public void CleanupCutsTheFileAfterItsEnd()
        {
            // The stray line after the namespace's closing line is cut: after the final brace in
            // C#, after End Namespace in Visual Basic.
            Assert.Equal(new[] { "namespace A", "{", "    class B", "    {", "    }", "}" },
                Edit(new[] { "namespace A", "{", "    class B", "    {", "    }", "}", "stray }" }, FileHelper.CleanupClassCs));
            Assert.Equal(new[] { "Namespace A", "End Namespace" },
                Edit(new[] { "Namespace A", "End Namespace", "stray" }, FileHelper.CleanupClassVb));
        }

        [Fact]
        public void AddDebuggerToMethodsBreaksInEachEventMethod()
        {
            var lines = new[] { "public class Events", "{", "    public static void SimStart(SimulationData data)", "    {", "    }",
                "    public static void Helper()", "    {", "    }", "    public static void SimEnd(SimulationData data) {", "    }", "}" };

            // Debugger.Break() goes on the line after each event method's opening brace, including
            // SimEnd, whose brace ends its signature line; Helper, which has no SimulationData
            // parameter, is left as it was.
            Assert.Equal(new[] { "public class Events", "{", "    public static void SimStart(SimulationData data)", "    {", "Debugger.Break();", "    }",
                "    public static void Helper()", "    {", "    }", "    public static void SimEnd(SimulationData data) {", "Debugger.Break();", "    }", "}" },
                Edit(lines, file => FileHelper.AddDebuggerToMethods(file)));
        }

        [Fact]
        public void StorageHelperReplacesInAStoredItem()
        {
            var storage = new ProjectStorage(Path.GetDirectoryName(_file));
            File.WriteAllLines(_file, new[] { "<HintPath>Vsta.Host.dll</HintPath>", "Vsta.Host.dll" });

            // Trace: the first call turns Vsta.Host.dll into /app/Vsta.Host.dll on both lines; the
            // second replaces the whole HintPath line with the same text; the assertion reads the
            // file directly, so the storage writes through to the folder.
            StorageHelper.SearchReplaceStorage(storage, Path.GetFileName(_file), "Vsta.Host.dll", "/app/Vsta.Host.dll");
            StorageHelper.SearchReplaceStorage(storage, Path.GetFileName(_file), "<HintPath>", "<HintPath>/app/Vsta.Host.dll</HintPath>", true);

            Assert.Equal(new[] { "<HintPath>/app/Vsta.Host.dll</HintPath>", "/app/Vsta.Host.dll" }, File.ReadAllLines(_file));
            Assert.True(storage.ItemExists(Path.GetFileName(_file)));
        }
    }
}
