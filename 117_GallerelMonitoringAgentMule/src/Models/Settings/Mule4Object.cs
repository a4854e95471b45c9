using System;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.Mule.Models.Settings
{
    /// <summary>
    /// A Mule 4.x Anypoint organization: sign-in (user and password, or a connected app's client id
    /// and secret), an optional proxy and the environments to read. Address, when set, is the
    /// control plane's base address in place of the Anypoint default (US or EU by IsEUPanel).
    /// </summary>
    public class Mule4Object : MuleObjectBase
    {
        public string UserName { get; set; }

        public ProtectedString Password { get; set; }

        public bool UseConnectedAppsAuth { get; set; }

        public bool UseProxy { get; set; }

        public string ProxyUri { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public ProtectedString ProxyPassword { get; set; }

        public List<AnypointEnvironment> Environments { get; set; } = new List<AnypointEnvironment>();

        public string OrganizationId { get; set; }

        public bool IsEUPanel { get; set; }
    }

    /// <summary>
    /// One Anypoint environment of an organization.
    /// </summary>
    public class AnypointEnvironment
    {
        public bool Enabled { get; set; }

        public string Environment { get; set; }

        public string EnvironmentId { get; set; }
    }

    /// <summary>
    /// Mule 4.x sources are the same when their names match, ignoring case.
    /// </summary>
    public class Mule4ObjectComparer : IEqualityComparer<Mule4Object>
    {
        public bool Equals(Mule4Object x, Mule4Object y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return Strings.Compare(x.Name, y.Name, true);
        }

        public int GetHashCode(Mule4Object obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? "");
        }
    }
}
