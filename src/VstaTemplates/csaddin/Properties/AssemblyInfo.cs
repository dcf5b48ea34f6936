using System.Reflection;

[assembly: AssemblyTitle("VstaTemplate")]
