using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// The list properties have no initializer and stay null until they are assigned.
/// </summary>
public class NetworkUsage : NamedUsage
{
    /// <summary>
    /// WMI: Description, is used as the description of the network adapter.
    /// </summary>
    public string AdapterType { get; set; }

    public long BytesReceived { get; set; }

    public long BytesSent { get; set; }

    /// <summary>
    /// Represents the creation time of a NetworkInterface.
    /// </summary>
    public DateTime CollectionTime { get; set; }

    /// <summary>
    /// WMI: GetIPProperties().GetGatewayAddresses: GatewayIPAddressInformation
    /// </summary>
    public List<IPValuePlaceHolder> DefaultIPGateways { get; set; }

    public double DownloadSpeed { get; set; }

    /// <summary>
    /// WMI: IPAddress from IPAddressInformation
    /// </summary>
    public List<IPAddress> IPAddresses { get; set; }

    /// <summary>
    /// WMI: CIDR calculation from communities.
    /// </summary>
    public List<IPValuePlaceHolder> IPSubnets { get; set; }

    /// <summary>
    /// Gets the Media Access Control (MAC) address for the network adapter.
    /// WMI: PhysicalAddress property.
    /// </summary>
    /// <returns>A <see langword="string"/> value that identifies this adapter, or <see cref="string.Empty"/>.</returns>
    public string MACAddress { get; set; }

    /// <summary>
    /// Only the value 2 counts as up. NetworkUsageStatistic copies the upload and download speeds
    /// only for 2 and records NaN for any other value.
    /// </summary>
    public short OperationalStatus { get; set; }

    /// <summary>
    /// WMI: Description, is used as the product name of the network adapter.
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// Speed is copied into NetworkUsageStatistic whatever the OperationalStatus.
    /// </summary>
    public long Speed { get; set; }

    /// <summary>
    /// WMI: ServiceName - The service name is used to query the registry for the service details.
    /// </summary>
    public string ServiceName { get; set; }

    public double UploadSpeed { get; set; }
}
