/*
 * Treats two LogStatusCode objects as equal when their status, description, URL, code type and
 * their deleted and active flags all match. Strings are compared case-sensitively, and two null
 * strings count as equal. GetHashCode chains the same six fields, so codes that compare equal also
 * hash alike.
 */
#nullable enable
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire LogStatusCode entity.
/// </summary>
public class LogStatusCode_Data_Comparer : IEqualityComparer<LogStatusCode>
{
    /// <inheritdoc/>
    public bool Equals(LogStatusCode? x, LogStatusCode? y)
    {
        // The same reference, including two nulls, is equal; a single null is not.
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        if (x.LogStatus != y.LogStatus)
            return false;

        // string.Compare with no options is case-sensitive and orders null before any string, so
        // null and empty differ.
        if (string.Compare(x.Description, y.Description) != 0)
            return false;

        if (string.Compare(x.URL, y.URL) != 0)
            return false;

        if (x.LogStatusCodeType != y.LogStatusCodeType)
            return false;

        if (x.IsDeleted != y.IsDeleted)
            return false;

        if (x.IsActive != y.IsActive)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(LogStatusCode obj)
    {
        if (obj is not null)
        {
            // Each step multiplies the running value by 16777619 and XORs in the next field. A
            // null string mixes in a fixed negative, so a null field still shifts the hash.
            var hashCode = unchecked(-2128831035);
            hashCode = (hashCode * 16777619) ^ obj.LogStatus.GetHashCode();
            hashCode = hashCode * 16777619 ^ (obj.Description is null ? -2 : obj.Description.GetHashCode());
            hashCode = hashCode * 16777619 ^ (obj.URL is null ? -3 : obj.URL.GetHashCode());
            hashCode = hashCode * 16777619 ^ obj.LogStatusCodeType.GetHashCode();
            hashCode = hashCode * 16777619 ^ obj.IsDeleted.GetHashCode();
            hashCode = hashCode * 16777619 ^ obj.IsActive.GetHashCode();

            return hashCode;
        }

        return 0;
    }
}
