/*
 * Memberless model types; the example program adds UserUnit instances to the simulation data's
 * Unit list.
 */
namespace Titan.Domain.Models
{
    public class UserSystemInfo
    {
    }

    public class UserEvt
    {
    }

    public class UserUnit
    {
    }

    public class UserTank
    {
    }

    public class UserPipe
    {
    }

    public class UserSpare
    {
    }
}
