using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;
using FluentFTP;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    /// <summary>
    /// Connection identity for an FTP location. Locations that compare equal under
    /// FtpConnectionGroup_Comparer share the same host, port, modes and credentials.
    /// </summary>
    public class FtpConnectionGroup
    {
        public FtpConnectionGroup(FtpLocationConfiguration ftpLocation)
        {
            Host = ftpLocation.Host;
            Port = ftpLocation.Port;
            Username = ftpLocation.Username;
            // ProtectedString is cast to plain text here, so the password is kept unprotected in
            // memory.
            Password = (string)ftpLocation.Password;
            EncryptionMode = ftpLocation.EncryptionMode;
            ConnectionMode = ftpLocation.ConnectionMode;
        }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public FtpEncryptionMode EncryptionMode { get; set; }

        public FtpDataConnectionType ConnectionMode { get; }
    }

    /// <summary>
    /// Groups FTP locations by connection details. The host is compared ignoring case; the other
    /// fields must match exactly.
    /// </summary>
    public class FtpConnectionGroup_Comparer : IEqualityComparer<FtpConnectionGroup>
    {
        public virtual bool Equals(FtpConnectionGroup x, FtpConnectionGroup y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            // Host is case-insensitive like in most cases  
            if (!Strings.Compare(x.Host, y.Host, true)) return false;

            // Ports
            if (x.Port != y.Port) return false;

            // Encryption Modes
            if (x.EncryptionMode != y.EncryptionMode) return false;

            // ConnectionModes
            if (x.ConnectionMode != y.ConnectionMode) return false;

            // Username and Password are case-sensitive
            if (!Strings.Compare(x.Username, y.Username, false)) return false;
            if (!Strings.Compare(x.Password, y.Password, false)) return false;

            return true;
        }


        // If Equals() returns true for a pair of objects, then GetHashCode() must return the same value for these objects.
        public virtual int GetHashCode(FtpConnectionGroup obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // FNV-style mixing with prime 16777619 and offset 2166136261. Products overflow and
            // wrap, which unchecked allows even under checked builds.
            unchecked // allow wrap around
            {
                const int p = 16777619;
                int hash = (int)2166136261;
                // The host hash ignores case, as Equals does, so "Srv" and "srv" hash alike.
                hash = (hash * p) ^ (obj.Host != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Host) : -1);
                hash = (hash * p) ^ obj.Port.GetHashCode();
                hash = (hash * p) ^ obj.EncryptionMode.GetHashCode();
                hash = (hash * p) ^ obj.ConnectionMode.GetHashCode();

                // A null username or password hashes the same as an empty one.
                var username = obj.Username ?? string.Empty;
                var password = obj.Password ?? string.Empty;
                hash = (hash * p) ^ username.GetHashCode(); // Strings are case-sensitive
                hash = (hash * p) ^ password.GetHashCode(); // Strings are case-sensitive
                

                return hash;

            }
        }
    }
}
