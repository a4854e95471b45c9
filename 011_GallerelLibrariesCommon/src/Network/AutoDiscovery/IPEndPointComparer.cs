/*
 * Orders IPEndPoints by the ordinal text of their address, then by port with the higher port
 * first: for equal addresses, comparing port 80 with 443 returns 443 - 80 = 363, so 443 sorts
 * before 80.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Gallerel.Libraries.Common.Network.AutoDiscovery;

/// <summary>
///     Compare two IP Endpoints
/// </summary>
public class IPEndPointComparer : IComparer<IPEndPoint>
{
    #region Properties

    public static readonly IPEndPointComparer Instance = new();

    #endregion

    #region IComparer Members

    public int Compare(IPEndPoint x, IPEndPoint y)
    {
        var addressCompare = string.Compare(x.Address.ToString(), y.Address.ToString(), StringComparison.Ordinal);
        if (addressCompare != 0)
            return addressCompare;
        return y.Port - x.Port;
    }

    #endregion
}
