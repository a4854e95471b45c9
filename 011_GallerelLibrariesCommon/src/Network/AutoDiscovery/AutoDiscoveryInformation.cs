using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Common.Network.AutoDiscovery;

/// <summary>
/// What a beacon advertises as its data (JSON): the machine and the addresses its API answers on.
/// </summary>
public class AutoDiscoveryInformation
{
    public string MachineName { get; set; }

    public DateTime UtcNow { get; set; }

    public List<AutoDiscoveryInformationLocation> Locations { get; set; }
}

public class AutoDiscoveryInformationLocation
{
    public string Uri { get; set; }

    /// <summary>
    /// The ApiConnection's connection type, as its number.
    /// </summary>
    public int ConnectionType { get; set; }
}
