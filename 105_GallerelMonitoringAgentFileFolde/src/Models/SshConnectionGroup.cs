using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    /// <summary>
    /// Connection identity for an SSH/SFTP location.
    /// </summary>
    public class SshConnectionGroup
    {
        public SshConnectionGroup(SshLocationConfiguration sshLocation)
        {
            Host = sshLocation.Host;
            Port = sshLocation.Port;
            Username = sshLocation.Username;
            Password = (string)sshLocation.Password;
            // PrivateKey and UsePrivateKeyEnabled are not compared or hashed. Locations that
            // differ only in their key fall into the same group.
            PrivateKey = sshLocation.PrivateKey;
            UsePrivateKeyEnabled = sshLocation.UsePrivateKeyEnabled;
        }

        public string Host { get; set; }

        public int Port { get; set; }
        
        public string Username { get; set; }

        public string Password { get; set; }

        public string PrivateKey { get; set; }

        public bool UsePrivateKeyEnabled { get; set; }
    }

    /// <summary>
    /// Groups SSH locations by host, ignoring case, and by port, username and password, compared
    /// exactly.
    /// </summary>
    public class SshConnectionGroup_Comparer : IEqualityComparer<SshConnectionGroup>
    {
        public virtual bool Equals(SshConnectionGroup x, SshConnectionGroup y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            // Host is case-insensitive like in most cases  
            if (!Strings.Compare(x.Host, y.Host, true)) return false;

            // Ports
            if (x.Port != y.Port) return false;
            
            // Username and Password are case-sensitive
            if (!Strings.Compare(x.Username, y.Username, false)) return false;
            if (!Strings.Compare(x.Password, y.Password, false)) return false;

            return true;
        }


        // If Equals() returns true for a pair of objects, then GetHashCode() must return the same value for these objects.
        public virtual int GetHashCode(SshConnectionGroup obj)
        {
            if (obj == null)
            {
                return 0;
            }

            unchecked // allow wrap around
            {
                const int p = 16777619;
                int hash = (int)2166136261;
                // The null markers -1, -2 and -3 keep a null in one field from hashing like a null
                // in another. The host hash ignores case, like Equals.
                hash = (hash * p) ^ (obj.Host != null ? System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Host) : -1);
                hash = (hash * p) ^ obj.Port.GetHashCode();
                hash = (hash * p) ^ (obj.Username != null ? obj.Username.GetHashCode() : -2); // Strings are case-sensitive
                hash = (hash * p) ^ (obj.Password != null ? obj.Password.GetHashCode() : -3); // Strings are case-sensitive

                return hash;

            }
        }
    }
}
