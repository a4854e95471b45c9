using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Used to compare SSH connections to determine if login is the same
    /// </summary>
    public class SshLocationConfiguration_KeepLogin_Comparer : IEqualityComparer<SshLocationConfiguration>
    {
        /// <summary>
        /// Compares two <c>SshLocationConfiguration</c> objects to determine if they can logon the same tcp connection.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns><c>true</c> if the properties that affects login, are considered equal; <c>false</c> otherwise.</returns>
        public virtual bool Equals(SshLocationConfiguration x, SshLocationConfiguration y)
        {
            // 1st check for reference equality
            if (ReferenceEquals(x, y))
                return true; // true on reference equality

            // 2nd check for null
            if (x == null || y == null)
                return false; // false when reference not equal, but one is null

            // Check fields that matter

            // Check Host settings, Host, Port
            if (!Strings.Compare(x.Host, y.Host, true))
                return false;

            // The port is part of the connection identity, so the same host on another port counts
            // as a different login.
            if (x.Port != y.Port)
                return false;

            // Check Credentials, UserName/Password
            if (!Strings.Compare(x.Username, y.Username, false))
                return false;

            // Passwords are compared as plain text, case-sensitive, after the ProtectedString
            // cast.
            if (!Strings.Compare((string)x.Password, (string)y.Password, false))
                return false;

            // Check Proxy Settings
            if (x.ProxyType != y.ProxyType)
                return false;

            // Proxy host names are compared case-insensitively, like Host, while user names and
            // passwords stay case-sensitive.
            if (!Strings.Compare(x.ProxyHost, y.ProxyHost, true))
                return false;

            if (x.ProxyPort != y.ProxyPort)
                return false;

            if (!Strings.Compare(x.ProxyUsername, y.ProxyUsername, false))
                return false;

            if (!Strings.Compare((string)x.ProxyPassword, (string)y.ProxyPassword, false))
                return false;

            // The private key, the passphrase and the auth-mode flags are not compared, so
            // locations that differ only in those count as the same login.
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public virtual int GetHashCode(SshLocationConfiguration obj)
        {
            // A null configuration hashes to 0, which matches Equals treating two nulls as equal.
            if (obj != null)
            {
                // Multiplication is meant to wrap on int overflow instead of throwing in a checked
                // build.
                unchecked // Overflow is fine, just wrap
                {
                    // This is the FNV-1a style offset basis and prime. The cast keeps the bit
                    // pattern, giving a negative int.
                    var hash = (int)2166136261;
                    // Suitable nullity checks etc, of course :)
                    hash = (hash * 16777619) ^ (obj.Host != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Host) : -1);
                    // Each field is folded in the same order Equals checks it. The negative
                    // constants stand in for null fields so that different nulls still differ.
                    hash = (hash * 16777619) ^ obj.Port.GetHashCode();
                    hash = (hash * 16777619) ^ (obj.Username != null ? obj.Username.GetHashCode() : -2);
                    // This hashes the ProtectedString object rather than its string value, while
                    // Equals compares the cast strings.
                    hash = (hash * 16777619) ^ (obj.Password != null ? obj.Password.GetHashCode() : -3);
                    hash = (hash * 16777619) ^ obj.ProxyType.GetHashCode();
                    // ProxyHost ignores case, as Equals does.
                    hash = (hash * 16777619) ^ (obj.ProxyHost != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ProxyHost) : -6);
                    hash = (hash * 16777619) ^ obj.ProxyPort.GetHashCode();
                    hash = (hash * 16777619) ^ (obj.ProxyUsername != null ? obj.ProxyUsername.GetHashCode() : -4);
                    hash = (hash * 16777619) ^ (obj.ProxyPassword != null ? obj.ProxyPassword.GetHashCode() : -5);

                    return hash;
                }
            }

            return 0;
        }
    }
}
