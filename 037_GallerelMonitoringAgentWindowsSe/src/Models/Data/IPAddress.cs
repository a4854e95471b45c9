/*
 * Holds one address string and reports which family it belongs to.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class IPAddress
{
    private string addressType;

    public string AddressType
    {
        get =>
            string.IsNullOrWhiteSpace(Address)
                ? "UNKNOWN"
                : Address.Contains(":") ? "IPv6" : "IPv4";

        set => addressType = value;
    }

    public string Address { get; set; }
}
