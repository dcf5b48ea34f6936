/*
 * Empty template event handlers that each take the simulation data; the debuggee process finds the
 * type named Events and invokes the method named on its command line.
 */
using System.Diagnostics;
using Vsta.Host;

namespace VstaTemplate
{
    public class Events
    {
        /// <summary>
        /// The example program inserts its user code two lines below this method's name, inside the
        /// opening brace.
        /// </summary>
        public static void SimStart(SimulationData data)
        {
        }

        public static void TimeZero(SimulationData data)
        {
        }

        public static void SimEvent(SimulationData data)
        {
        }

        public static void EndOfTime(SimulationData data)
        {
        }

        public static void SimEnd(SimulationData data)
        {
        }

        public static void SimCustomize(SimulationData data)
        {
        }
    }
}
