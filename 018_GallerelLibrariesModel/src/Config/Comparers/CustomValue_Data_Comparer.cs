/*
 * Compares custom values by their data instead of their identity. It checks Value, Description,
 * WebSite, the deleted and active flags and FileBase64, and adds the value type's id when the
 * constructor flag asks for it. The flag also decides when FileBase64 counts: with it on, only for
 * type id 2; with it off, always. GetHashCode takes the same branches, so values that Equals
 * accepts produce the same code. Except relies on this when the field and metadata comparers use
 * this class.
 */
using Gallerel.Libraries.Model.Config;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="CustomValue"/>
/// objects that determines equality based on their data properties, ignoring their Id property.
/// </summary>
public class CustomValue_Data_Comparer : IEqualityComparer<CustomValue>
{
    /// <summary>
    /// Custom Value has CustomValueType - should be included in some scenarios and not in others.
    /// </summary>
    private bool _includeCustomValueType = false;

    /// <summary>
    /// Initializes a new instance of the CustomValue_Data_Comparer class, configuring whether to include CustomValueType in comparisons.
    /// </summary>
    /// <param name="includeCustomValueType">Indicates whether to include CustomValueType in comparisons; set to true to include it, or false to exclude it.</param>
    /// <remarks>
    /// Custom Value has CustomValueType - should be included in some scenarios and not in others.
    /// </remarks>
    public CustomValue_Data_Comparer(bool includeCustomValueType = true)
    {
        // The flag is fixed for the comparer's lifetime. Equals and GetHashCode both read it, so
        // they always take the same branch.
        _includeCustomValueType = includeCustomValueType;
    }

    /// <summary>
    /// Determines whether two CustomValue objects are equal based on their non-key properties.
    /// </summary>
    /// <remarks>
    /// This method compares CustomValue objects by checking properties such as Value, Description, WebSite, FileBase64, IsDeleted, IsActive,
    /// and optionally CustomValueType, without considering unique identifiers like Id. It is designed for use in scenarios where
    /// instances might have different identifiers but should be considered equal if their other properties match. Case sensitivity
    /// is applied to string comparisons, and null references are handled by returning false unless both references are the same object.
    /// </remarks>
    /// <param name="x">The first CustomValue object to compare.</param>
    /// <param name="y">The second CustomValue object to compare.</param>
    /// <returns>True if both CustomValue objects are equal based on their non-key properties; otherwise, false.</returns>
    public bool Equals(CustomValue x, CustomValue y)
    {
        // Two references to one object, or two nulls, are equal at once; a single null side is
        // unequal.
        if (ReferenceEquals(x, y))
            return true;

        // Handle null cases
        if (x == null || y == null)
            return false;

        // Compare all CustomValue properties EXCEPT the Id
        if (string.Compare(x.Value, y.Value, false) != 0)
            return false;

        // string.Compare with ignoreCase false is case-sensitive and uses the current culture. Two
        // nulls compare equal, while null and an empty string do not.
        if (string.Compare(x.Description, y.Description, false) != 0)
            return false;

        if (string.Compare(x.WebSite, y.WebSite, false) != 0)
            return false;

        // With the flag on, ValueType is read on both sides, so each value must have one. With the
        // flag off, ValueType is never touched.
        if (_includeCustomValueType)
        {
            // Compare CustomValueType by CustomFieldTypeId
            if (x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
                return false;

            // Only type id 2 brings FileBase64 into the match in this branch. Two values of type 5
            // that differ only in FileBase64 are equal with the flag on, but unequal with it off.
            if (x.ValueType.CustomFieldTypeId == 2)
                // We only need to know if one of the values for Type = 'File' since otherwise we'll compare FileBase64 same way regardless!
                if (string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                    return false;
        }
        else
        {
            // Compare FileBase64 since type is File, Image, Video, Sound, PDF or EML, or plugin that depends on FileBase64
            if (string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                return false;
        }

        // DO NOT COMPARE CustomValueType and LastChangedByPlugin since they are passed on from parent CustomField
        // that has same properties (and were compared in CustomField comparer).

        // COMPARE *DELETED PROPERTY
        if (x.IsDeleted != y.IsDeleted)
            return false;

        // Fields are checked one by one and the first difference returns false, so the cheap
        // string checks run before any file content is compared.
        if (x.IsActive != y.IsActive)
            return false;

        return true;
    }

    /// <summary>
    /// Returns a hash code for the specified CustomValue object instance.
    /// </summary>
    /// <remarks>
    /// The hash code is computed from the object's Value, Description, WebSite, IsDeleted, IsActive and FileBase64 properties, and optionally
    /// its CustomValueType, to ensure consistency with the Equals method.
    /// If the object is null, the method returns 0.
    /// </remarks>
    /// <param name="obj">CustomValue object instance.</param>
    /// <returns>Hash code.</returns>
    public int GetHashCode(CustomValue obj)
    {
        if (obj != null)
        {
            // 2166136261 is larger than int.MaxValue, so the cast needs unchecked. Each step then
            // multiplies by 16777619 and XORs in one field.
            var thisHash = unchecked((int)2166136261);
            // Null strings contribute fixed codes, -1, -2 and -3, one per field, instead of a
            // string hash.
            thisHash = unchecked((thisHash * 16777619) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1));
            thisHash = unchecked((thisHash * 16777619) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2));
            thisHash = unchecked((thisHash * 16777619) ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3));

            thisHash = unchecked((thisHash * 16777619) ^ obj.IsDeleted.GetHashCode());
            thisHash = unchecked((thisHash * 16777619) ^ obj.IsActive.GetHashCode());

            // The branches mirror Equals: the type id is hashed only with the flag on, and
            // FileBase64 only where Equals compares it.
            if (_includeCustomValueType)
            {
                thisHash = unchecked((thisHash * 16777619) ^ obj.ValueType.CustomFieldTypeId.GetHashCode());

                if (obj.ValueType.CustomFieldTypeId == 2)
                    // We only need to know if one of the values for Type = 'File' since otherwise we'll compare FileBase64 same way regardless!
                    thisHash = unchecked((thisHash * 16777619) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1));
            }
            else
            {
                // With the flag off, FileBase64 is always hashed, just as Equals always compares
                // it.
                thisHash = unchecked((thisHash * 16777619) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1));
            }

            return thisHash;
        }
        // A null value hashes to 0.
        return 0;
    }
}
