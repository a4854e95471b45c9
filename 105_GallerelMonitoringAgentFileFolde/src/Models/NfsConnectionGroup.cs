/*
 * Reduces an NFS location's settings to the fields that decide how a connection is made, so that
 * locations sharing those fields fall into one group. The group copies the host, ids, version,
 * encoding, the id and privileged-port switches and, when present, the impersonation details. The
 * comparer lets such groups act as keys in hashed collections. Two groups are equal when the hosts
 * match ignoring case and the ids, version, encoding and impersonation fields match exactly.
 * UseIdEnabled and UsePrivilegedPorts are copied but take no part in equality or hashing.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Base.Windows;
using System;
using System.Collections.Generic;

using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class NfsConnectionGroup
    {
        public NfsConnectionGroup(NfsLocationConfiguration sshLocation)
        {
            Host = sshLocation.Host;
            GroupId = sshLocation.GroupId;
            UserId = sshLocation.UserId;
            Version = sshLocation.Version;
            Encoding = sshLocation.Encoding;
            UseIdEnabled = sshLocation.UseIdEnabled;

            UsePrivilegedPorts = sshLocation.UsePrivilegedPorts;

            // Without an impersonation block, the impersonation fields keep their defaults: false
            // and null.
            if (sshLocation.Impersonation != null)
            {
                ImpersonationEnabled = sshLocation.Impersonation.Enabled;
                ImpersonationDomainUser = sshLocation.Impersonation.DomainUser;
                // The protected password is cast to string, so the comparer can compare it like
                // the other string fields.
                ImpersonationPassword = (string)sshLocation.Impersonation.Password;
            }
        }

        public bool UseIdEnabled { get; set; }

        public bool UsePrivilegedPorts { get; set; }

        public string Host { get; set; }

        public int GroupId { get; set; }

        public int UserId { get; set; }

        public NFSLibrary.NFSClient.NFSVersion Version { get; set; }

        public NfsEncoding Encoding { get; set; }

        public bool ImpersonationEnabled { get; set; }

        public DomainUser ImpersonationDomainUser { get; set; }

        public string ImpersonationPassword { get; set; }

    }

    public class NfsConnectionGroup_Comparer : IEqualityComparer<NfsConnectionGroup>
    {
        public virtual bool Equals(NfsConnectionGroup x, NfsConnectionGroup y)
        {
            // The same instance, or both null, counts as equal; exactly one null counts as
            // unequal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            
            // Host is case-insensitive like in most cases  
            if (!Strings.Compare(x.Host, y.Host, true)) return false;

            // Group and User Id
            if (x.GroupId != y.GroupId) return false;
            if (x.UserId != y.UserId) return false;
         
            // NFS Version
            if (x.Version != y.Version) return false;

            // NFS Encoding
            if (x.Encoding != y.Encoding) return false;

            // Impersonation
            if(x.ImpersonationEnabled != y.ImpersonationEnabled) return false;
            // The domain user is compared case-sensitively after the cast to string, so an account
            // written with different letter case forms a separate group.
            if (!Strings.Compare((string)x.ImpersonationDomainUser, (string)y.ImpersonationDomainUser, false)) return false;
            if (!Strings.Compare(x.ImpersonationPassword, y.ImpersonationPassword, false)) return false;

            return true;
        }

        // If Equals() returns true for a pair of objects, then GetHashCode() must return the same value for these objects.
        public virtual int GetHashCode(NfsConnectionGroup obj)
        {
            // A null group hashes to 0; Equals never matches null with a non-null group, so this
            // stays consistent.
            if (obj == null)
            {
                return 0;
            }

            unchecked // allow wrap around
            {
                const int p = 16777619;
                // FNV-style mixing: start from the offset basis 2166136261, which the cast turns
                // into -2128831035. For each field, multiply by the prime 16777619, then XOR in
                // the field's hash, letting overflow wrap.
                int hash = (int)2166136261;
                // The host hash ignores case, as Equals does, so hosts that differ only in case
                // get the same hash.
                hash = (hash * p) ^ (obj.Host != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Host) : -1);
                hash = (hash * p) ^ obj.GroupId.GetHashCode();
                hash = (hash * p) ^ obj.UserId.GetHashCode();
                hash = (hash * p) ^ obj.Version.GetHashCode();
                hash = (hash * p) ^ obj.Encoding.GetHashCode();
                // Exactly the fields that Equals compares are mixed in, in a fixed order; each
                // step multiplies first, so equal values in different fields do not cancel out.
                hash = (hash * p) ^ obj.ImpersonationEnabled.GetHashCode();

                // A null domain user is replaced by one built from the empty string before the
                // cast, and the next step guards again in case the cast yields null.
                var domainuser = (string)(obj.ImpersonationDomainUser ?? (DomainUser)string.Empty);
                var password = obj.ImpersonationPassword ?? string.Empty;

                hash = (hash * p) ^ (domainuser ?? string.Empty).GetHashCode(); // Strings are case-sensitive
                hash = (hash * p) ^ (password ?? string.Empty).GetHashCode();   // Strings are case-sensitive
                

                return hash;

            }
        }
    }
}
