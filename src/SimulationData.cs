/*
 * Serializable bag of the user system info and lists of events, units, tanks, pipes and spares,
 * passed as the first argument to invoked event methods.
 */
namespace Vsta.Host
{
    using System.Collections.Generic;
    using Titan.Domain.Models;

    [System.Serializable]
    public class SimulationData
    {
        public UserSystemInfo SystemInfo { get; set; }
        public List<UserEvt> Event { get; set; }
        public List<UserUnit> Unit { get; set; }
        public List<UserTank> Tank { get; set; }
        public List<UserPipe> Pipe { get; set; }
        public List<UserSpare> Spare { get; set; }
    }
}
