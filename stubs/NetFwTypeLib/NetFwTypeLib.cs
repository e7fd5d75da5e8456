// Stand-in for the NetFwTypeLib COM interop assembly (Windows Firewall, hnetcfg.dll), which no
// package serves. It declares only the members FirewallException calls. On Windows the COM
// objects behind HNetCfg.FwMgr and HNetCfg.FWOpenPort implement these interfaces; here
// Type.GetTypeFromProgID fails first and FirewallException.Create returns.
namespace NetFwTypeLib
{
    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0,
        NET_FW_SCOPE_LOCAL_SUBNET = 1
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17
    }

    public interface INetFwOpenPort
    {
        string Name { get; set; }
        int Port { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        bool Enabled { get; set; }
    }

    public interface INetFwOpenPorts
    {
        void Add(INetFwOpenPort port);
    }

    public interface INetFwProfile
    {
        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }
}
