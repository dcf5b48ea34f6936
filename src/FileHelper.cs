/*
 * Rewrites text files line by line under a project folder in the application base directory. It
 * can replace or delete matching lines, keep only tagged lines, replace a whole file body, or cut
 * off text after a namespace or outer brace block. It can also insert a debugger break at the top
 * of named event methods. Each method that edits existing text reads the whole file into memory
 * before File.CreateText truncates it. The rewriting methods catch any exception and report it as
 * false, an empty string or a silent return.
 */
namespace Vsta.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class FileHelper
    {
        /// <summary>
        /// Gets the domain path.
        /// </summary>
        /// <returns></returns>
        public static string GetDomainPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Gets the project path.
        /// </summary>
        /// <returns></returns>
        public static string GetProjectPath()
        {
            return Path.Combine(GetDomainPath(), "TitanEvents");
        }

        /// <summary>
        /// Gets the project solution file.
        /// </summary>
        /// <returns></returns>
        public static string GetProjectSolutionFile()
        {
            // Returns the project file inside the project folder, not a solution file.
            return Path.Combine(GetProjectPath(), "VstaTemplate.csproj");
        }

        /// <summary>
        /// Searches the replace string.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="search">The search.</param>
        /// <param name="replace">The replace.</param>
        /// <returns></returns>
        public static bool SearchReplaceString(string file, string search, string replace, bool replaceLine = false)
        {
            StreamWriter sw = null;
            try
            {
                // ToList reads every line and releases the reader before CreateText truncates the
                // same file; without it the lazy ReadLines would still hold the file open.
                var lines = File.ReadLines(file);
                var reWrite = lines.ToList();
                sw = File.CreateText(file);
                for (var i = 0; i < reWrite.Count; i++)
                {
                    var line = reWrite[i];
                    // ReadLines yields no null lines, so only lines containing search are changed
                    // and the rest pass through as read.
                    if (line == null || !line.Contains(search))
                        continue;
                    // With replaceLine the whole line is the search text, so the result is just
                    // replace. For line "  Foo bar", search "Foo" and replace "Baz", the default
                    // gives "  Baz bar" and replaceLine gives "Baz".
                    var newLine = line.Replace(replaceLine ? line : search, replace);
                    reWrite[i] = newLine;
                }
                foreach (var line in reWrite)
                {
                    sw.WriteLine(line);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Flushing and closing also happen after a caught failure, since finally runs
                // before the catch's false reaches the caller.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the lines containing the search string.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="search">The search.</param>
        /// <returns></returns>
        public static bool ClearSearchString(string file, string search)
        {
            StreamWriter sw = null;
            try
            {
                var lines = File.ReadLines(file);
                // Keeps only lines not containing search; an empty search matches every line, so
                // the file ends up empty.
                var reWrite = lines.Where(line => !line.Contains(search)).ToList();
                sw = File.CreateText(file);
                foreach (var line in reWrite)
                {
                    sw.WriteLine(line);
                }
            }
            catch 
            {
                return false;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Enhanced BIG Class bug fix
        /// </summary>
        /// <param name="file"></param>
        /// <param name="startTag"></param>
        /// <param name="endTag"></param>
        /// <param name="isVb"></param>
        /// <returns></returns>
        public static string ClearClass(string file, string startTag, string endTag, bool isVb)
        {
            // Stays true only until the first line containing startTag; after that, only lines
            // holding startTag or endTag are kept. For lines A, START, B, END, C the file and the
            // returned text become A, START, END, since flag never turns back on.
            var flag = true;
            StreamWriter sw = null;
            try
            {
                var sb = new StringBuilder();
                var lines = File.ReadAllLines(file);
                sw = File.CreateText(file);
                foreach (var line in lines)
                {
                    if (line.Trim().Contains(startTag))
                    {
                        sw.WriteLine(line);
                        sb.AppendLine(line);
                        flag = false;
                    }
                    else if (line.Trim().Contains(endTag))
                    {
                        sw.WriteLine(line);
                        sb.AppendLine(line);
                    }
                    else if (flag)
                    {
                        sw.WriteLine(line);
                        sb.AppendLine(line);
                    }
                }
                // Returns the same text that was written, so callers get the kept content without
                // reading the file again.
                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the class.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="content">The content.</param>
        /// <param name="firstLine">The first line.</param>
        /// <param name="secondLine">The second line.</param>
        /// <param name="lastLine">The last line.</param>
        /// <returns></returns>
        public static string ReplaceClass(string file, string content, string firstLine, string secondLine, string lastLine)
        {
            StreamWriter sw = null;
            try
            {
                var sb = new StringBuilder();
                // Overwrites the file with firstLine, an optional secondLine, content and
                // lastLine, in that order; secondLine is skipped when null or empty.
                sw = File.CreateText(file);
                sw.WriteLine(firstLine);
                sb.AppendLine(firstLine);
                if(!String.IsNullOrEmpty(secondLine))
                {
                    sw.WriteLine(secondLine);
                    sb.AppendLine(secondLine);
                }
                sw.WriteLine(content);
                sb.AppendLine(content);
                sw.WriteLine(lastLine);
                sb.AppendLine(lastLine);
                return sb.ToString();
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Cuts the file after the end of the namespace.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void CleanupClassVb(string file)
        {
            StreamWriter sw = null;
            try
            {
                // Writes lines up to and including the first one containing End Namespace and
                // drops the rest; with no such line the file is rewritten unchanged.
                var lines = File.ReadLines(file).ToList();
                sw = File.CreateText(file);
                foreach (var line in lines)
                {
                    sw.WriteLine(line);
                    if (line != null && line.Contains("End Namespace"))
                        break;
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Cuts the file after the outermost closing bracket.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void CleanupClassCs(string file)
        {
            // Counts lines, not braces: a line with an opening brace pushes once and a line with a
            // closing brace pops once, so a line holding both leaves the depth as it was.
            var stack = new Stack<string>();
            var loopEnabled = false;
            StreamWriter sw = null;
            try
            {
                var lines = File.ReadLines(file).ToList();
                sw = File.CreateText(file);
                foreach (var line in lines)
                {
                    sw.WriteLine(line);
                    if (line != null && line.Contains("{"))
                    {
                        stack.Push(line);
                        loopEnabled = true;
                    }
                    // A closing brace before any opening one makes Pop throw, and the catch then
                    // ends the method with only the lines written so far.
                    if (line != null && line.Contains("}"))
                        stack.Pop();
                    // loopEnabled keeps the check from stopping before the first opening brace.
                    // For namespace N, {, class C {, }, }, // tail the depth goes 1, 2, 1, 0, so
                    // writing stops after the second } and the tail is dropped.
                    if (stack.Count == 0)
                    {
                        if (loopEnabled)
                            break;
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the debugger to methods.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static bool AddDebuggerToMethods(string file)
        {
            StreamWriter sw = null;
            try
            {
                var insertCodeLines = new List<int>();
                var methodFound = false;
                var bracketFound = false;
                var newCode = new List<string>();
                var lines = File.ReadLines(file).ToList();
                for(var i = 0; i < lines.Count(); i++)
                {
                    var line = lines[i];
                    // Any line containing one of the six event names, even a call or a comment,
                    // arms the search and clears bracketFound, so only a brace on that line or
                    // after it counts.
                    if (line.Contains("SimStart") || line.Contains("SimEvent") || line.Contains("TimeZero") ||
                        line.Contains("EndOfTime") || line.Contains("SimEnd") || line.Contains("SimCustomize"))
                    {
                        methodFound = true;
                        bracketFound = false;
                    }
                    if(line.Contains("{"))
                    {
                        bracketFound = true;
                    }
                    if(methodFound)
                    {
                        if (bracketFound)
                        {
                            // Records the index after the brace line. For SimStart(...) at index 0
                            // and { at index 1, index 2 is stored, and the break lands as the
                            // first statement of the body.
                            insertCodeLines.Add(i + 1);
                            methodFound = false;
                            bracketFound = false;
                        }
                    }
                    newCode.Add(line);
                }

                // Inserting from the highest index down keeps each lower recorded index pointing
                // at the same line.
                foreach (var line in insertCodeLines.OrderByDescending(index => index))
                {
                    newCode.Insert(line, "Debugger.Break();");
                }
                sw = File.CreateText(file);
                foreach (var line in newCode)
                {
                    sw.WriteLine(line);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
            return true;
        }
    }
}
