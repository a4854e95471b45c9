/*
 * Identifies a server by name and address, compared without regard to case, so it can serve as a
 * dictionary or set key.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Snapshots
{
    internal sealed class ServerSnapshotKey : IEquatable<ServerSnapshotKey>
    {
        internal ServerSnapshotKey(string name, string address)
        {
            // Null parts become empty strings, so equality and hashing never see null.
            this.Name = name ?? string.Empty;
            this.Address = address ?? string.Empty;
        }

        internal string Address { get; }

        internal string Name { get; }

        public bool Equals(ServerSnapshotKey other)
        {
            return other != null
                && StringComparer.OrdinalIgnoreCase.Equals(this.Name, other.Name)
                && StringComparer.OrdinalIgnoreCase.Equals(this.Address, other.Address);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ServerSnapshotKey);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so "SRV"/"host" and "srv"/"HOST"
            // hash alike; multiplying by 397 spreads the name hash before the XOR with the address
            // hash.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name) * 397
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Address);
        }

        public override string ToString()
        {
            return this.Name + "|" + this.Address;
        }
    }
}
