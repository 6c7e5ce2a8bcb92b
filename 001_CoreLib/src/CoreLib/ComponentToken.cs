using Remoting;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// A host as it travels to clients, in place of the served ViewScope: its identity and names.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class ComponentToken : BasicHost
    {
        public static implicit operator ComponentToken(ViewScope host)
        {
            return new ComponentToken
            {
                HostID = host.HostID,
                IPAddress = host.IPAddress,
                HostName = host.HostName,
                AliasName = host.AliasName,
            };
        }
    }
}
