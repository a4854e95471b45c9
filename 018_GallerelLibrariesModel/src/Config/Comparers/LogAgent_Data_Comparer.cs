/*
 * Compares two LogAgent entities by the shared standard fields, their LogAgentValueId and the set
 * of their status codes. Each status code is compared field by field by
 * LogStatusCode_Data_Comparer. GetHashCode mixes in the same parts, folding the status codes with
 * XOR so that order and duplicates do not count.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire LogAgent entity.
/// </summary>
public class LogAgent_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<LogAgent>
{
    /// <inheritdoc/>
    public bool Equals(LogAgent? x, LogAgent? y)
    {
        // Two nulls are equal before the base comparer is asked.
        if (x is null && y is null)
            return true;

        if (base.Equals(x, y) == false)
            return false;

        if (x.LogAgentValueId != y.LogAgentValueId)
            return false;

        var comparer = new LogStatusCode_Data_Comparer();
        // Except is applied in both directions, so the agents are equal only if every distinct
        // code in one list has a full-data match in the other. LogStatusCodes must not be null.
        var differenceOfX = x.LogStatusCodes.Except(y.LogStatusCodes, comparer);
        var differenceOfY = y.LogStatusCodes.Except(x.LogStatusCodes, comparer);

        if (differenceOfX.Count() > 0 || differenceOfY.Count() > 0)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(LogAgent obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);
            hashCode = hashCode * 16777619 ^ obj.LogAgentValueId.GetHashCode();

            var comparer = new LogStatusCode_Data_Comparer();

            // Status codes are hashed as a set, as Equals ignores order and duplicates.
            var statusCodesHash = 0;
            foreach (var entry in obj.LogStatusCodes.Distinct(comparer))
                statusCodesHash ^= comparer.GetHashCode(entry!);
            hashCode = hashCode * 16777619 ^ statusCodesHash;

            return hashCode;
        }

        return 0;
    }
}
