/*
 * Decides whether two SSIS project settings are equal by comparing their flags, names, description
 * and clear date, then their package lists. Package lists match when their counts are equal and
 * every package of the first has a counterpart in the second with the same flag, name and clear
 * date, whatever the order. A null list counts as an empty one.
 */
using System.Linq;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares an SSIS project with its packages and clear dates.
    /// </summary>
    public class SSISProjectComparer : IEqualityComparer<SSISProject>
    {
        public bool Equals(SSISProject x, SSISProject y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The count check comes before the search, so a second list holding extra packages is
            // not equal.
            return x.Enabled == y.Enabled && x.ProjectName.Compare(y.ProjectName) && x.FolderName.Compare(y.FolderName)
                && x.Description.Compare(y.Description) && x.ClearDateTime.Compare(y.ClearDateTime)
                && (x.Packages?.Count ?? 0) == (y.Packages?.Count ?? 0)
                && (x.Packages ?? []).All(p => (y.Packages ?? []).Any(q => p.Enabled == q.Enabled && p.PackageName.Compare(q.PackageName) && p.ClearDateTime.Compare(q.ClearDateTime)));
        }

        /// <summary>
        /// Only the folder and project names feed the hash, both upper-cased, with a null name
        /// adding 0, so projects that differ only in other settings share a hash and Equals
        /// decides.
        /// </summary>
        public int GetHashCode(SSISProject obj)
        {
            return obj is null ? 0 : (obj.FolderName?.ToUpperInvariant().GetHashCode() ?? 0) ^ (obj.ProjectName?.ToUpperInvariant().GetHashCode() ?? 0);
        }
    }
}
