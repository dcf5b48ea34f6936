using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace Vsta.Host.Process
{
    /// <summary>
    /// The debuggee that ExternalDebugHostImpl starts with the command line
    /// "assemblyPath eventName debuggeeReadyEventName debugStartingEventName":
    /// it runs the event's user code on the serialized simulation data once the IDE's debugger is attached.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            EventWaitHandle.OpenExisting(args[2]).Set();
            EventWaitHandle.OpenExisting(args[3]).WaitOne();

            // The pdb beside the assembly binds the debugger's breakpoints.
            var assembly = Assembly.LoadFrom(args[0]);
            SimulationData data;
            using (var stream = File.OpenRead(Path.Combine(Directory.GetCurrentDirectory(), "simData.xml")))
            {
                data = (SimulationData)new XmlSerializer(typeof(SimulationData)).Deserialize(stream);
            }
            assembly.GetTypes().First(t => t.Name == "Events").GetMethod(args[1]).InvokeWithListParameters(data);
        }
    }
}
