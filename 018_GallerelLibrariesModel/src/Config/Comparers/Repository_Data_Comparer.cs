/*
 * Extends the standard data comparison with the fields every repository item shares. These are an
 * optional ArtifactRenaming check and the CustomFields and CustomMetaDatas lists, compared as
 * sets. The derived entity comparers call into it first and then add their own fields. Both Equals
 * and GetHashCode read the flag given at construction, so they agree on whether ArtifactRenaming
 * counts. The two private helpers apply one null rule to each list.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing all common Properties in the InRepositoryItem base class.
/// </summary>
public class Repository_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<IRepositoryItem>
{
    /// <summary>
    /// When this is false, items that differ only in ArtifactRenaming compare equal.
    /// </summary>
    private readonly bool _includeArtifactRenaming;

    public Repository_Data_Comparer(bool includeArtifactRenaming)
    {
        _includeArtifactRenaming = includeArtifactRenaming;
    }

    /// <inheritdoc/>
    public bool Equals(IRepositoryItem? x, IRepositoryItem? y)
    {
        if (x is null && y is null)
            return true;

        if (base.Equals(x, y) == false)
            return false;

        // The comparison is case-sensitive, and two null names match.
        if (_includeArtifactRenaming && string.Compare(x.ArtifactRenaming, y.ArtifactRenaming) != 0)
            return false;

        // Custom fields are matched with the in-item comparer, not by identity.
        var comparerCustomFields = new CustomField_InItem_Comparer();

        if (CompareCustomFieldsIn(x.CustomFields, y.CustomFields, comparerCustomFields) == false)
            return false;

        var comparerCustomMetaDatas = new CustomMetaData_InItem_Comparer();

        if (CompareCustomMetaDatasIn(x.CustomMetaDatas, y.CustomMetaDatas, comparerCustomMetaDatas) == false)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(IRepositoryItem obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);

            // The name is mixed in only under the same flag as Equals, with -1 for a null name.
            if (_includeArtifactRenaming)
                hashCode = hashCode * 16777619 ^ (obj.ArtifactRenaming is null ? -1 : obj.ArtifactRenaming.GetHashCode());

            // CustomMetaDatas are left out of the hash. Equal items still hash alike, since Equals
            // checks the metadata as well.
            if (obj.CustomFields is not null)
            {
                // Custom fields are hashed with the in-item comparer used in Equals, with duplicates
                // and order ignored.
                var comparerCustomFields = new CustomField_InItem_Comparer();
                var fieldsHash = 0;
                foreach (var tag in obj.CustomFields.Distinct(comparerCustomFields))
                    fieldsHash ^= comparerCustomFields.GetHashCode(tag);
                hashCode = hashCode * 16777619 ^ fieldsHash;
            }

            return hashCode;
        }

        return 0;
    }

    /// <summary>
    /// Returns true when both lists are null and false when only one is. Otherwise it returns true
    /// only when each list's distinct entries all appear in the other under the comparer. An empty
    /// list and null are not equal. The check is symmetric, so swapping the arguments gives the
    /// same answer.
    /// </summary>
    private static bool CompareCustomMetaDatasIn(List<CustomMetaData>? yList, List<CustomMetaData>? xList, CustomMetaData_InItem_Comparer comparer)
    {
        if (xList is not null && yList is not null)
        {
            var difference1 = yList.Except(xList, comparer);
            var difference2 = xList.Except(yList, comparer);

            if (difference1.Count() > 0 || difference2.Count() > 0)
                return false;
        }
        else
        {
            if (yList is null && xList is not null)
                return false;

            if (xList is null && yList is not null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the same rules as CompareCustomMetaDatasIn, here to custom fields.
    /// </summary>
    private static bool CompareCustomFieldsIn(List<CustomField>? yList, List<CustomField>? xList, CustomField_InItem_Comparer comparer)
    {
        if (xList is not null && yList is not null)
        {
            var difference1 = yList.Except(xList, comparer);
            var difference2 = xList.Except(yList, comparer);

            if (difference1.Count() > 0 || difference2.Count() > 0)
                return false;
        }
        else
        {
            if (yList is null && xList is not null)
                return false;

            if (xList is null && yList is not null)
                return false;
        }

        return true;
    }
}
