using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces
{
    /// <summary>
    /// A CRM user or a configured specific user; AuditHelper compares the two by user name.
    /// </summary>
    public interface IUsername
    {
        string Username { get; }
        DateTimeOffset? LastLogon { get; }
    }

    /// <summary>
    /// Equal when the user names match, ignoring case.
    /// </summary>
    public class IUsername_Comparer : IEqualityComparer<IUsername>
    {
        public bool Equals(IUsername x, IUsername y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return string.Compare(x.Username, y.Username, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public int GetHashCode(IUsername obj)
        {
            return (obj.Username ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
