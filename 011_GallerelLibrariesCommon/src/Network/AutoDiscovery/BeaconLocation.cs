/*
 * Holds one discovered endpoint with its advertised data string and last advertised time. Equality
 * and hashing use only Address, so two instances with the same endpoint but different data or time
 * count as the same entry in sets and dictionaries.
 */
using System;
using System.Net;

namespace Gallerel.Libraries.Common.Network.AutoDiscovery;

public class BeaconLocation(IPEndPoint address, string data, DateTime lastAdvertised)
{
    #region Properties

    public IPEndPoint Address { get; private set; } = address;

    public string Data { get; private set; } = data;

    public DateTime LastAdvertised { get; private set; } = lastAdvertised;

    #endregion

    #region Overrides

    public override string ToString()
    {
        return Data;
    }

    protected bool Equals(BeaconLocation other)
    {
        return Equals(Address, other.Address);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;
        return Equals((BeaconLocation)obj);
    }

    public override int GetHashCode()
    {
        // A null Address hashes to 0, which fits Equals treating two null addresses as equal.
        if (Address == null)
            return 0;
        return Address.GetHashCode();
    }

    #endregion
}
