/*
 * Decides whether two Integration entities hold the same data. The base repository comparer checks
 * the shared fields first. The Services and Contracts lists are then compared as sets of unique
 * names. GetHashCode starts from the base hash and folds in each list's distinct entries with XOR,
 * so list order and repeated entries do not change the result.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire Integration entity.
/// </summary>
public class Integration_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Integration>
{
    /// <summary>
    /// The flag is passed to the base comparer, which then includes ArtifactRenaming in both Equals
    /// and GetHashCode.
    /// </summary>
    public Integration_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming) { }

    /// <inheritdoc/>
    public bool Equals(Integration? x, Integration? y)
    {
        // The shared fields decide first, and the lists are read only when those match.
        if (base.Equals(x, y) == false)
            return false;

        var comparer = new Standard_UniqueName_Comparer();

        // Except yields the distinct entries of one list that are missing from the other. Checking
        // both directions means the lists hold the same names, so [A, A, B] and [B, A] count as
        // equal. Services must be non-null here, because Except throws on a null sequence.
        var differenceOfService1 = x.Services.Except(y.Services, comparer);
        var differenceOfService2 = y.Services.Except(x.Services, comparer);

        if (differenceOfService1.Count() > 0 || differenceOfService2.Count() > 0)
            return false;

        var differenceOfContract1 = x.Contracts.Except(y.Contracts, comparer);
        var differenceOfContract2 = y.Contracts.Except(x.Contracts, comparer);

        if (differenceOfContract1.Count() > 0 || differenceOfContract2.Count() > 0)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(Integration obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);

            var comparer = new Standard_UniqueName_Comparer();

            // Services and contracts are folded as sets, ignoring order and repeated entries,
            // so integrations that Equals treats as equal get the same hash code.
            var servicesHash = 0;
            foreach (var service in obj.Services.Distinct(comparer))
                servicesHash ^= comparer.GetHashCode(service!);
            // Example: distinct service hashes 5 and 3 give 5 ^ 3 = 6 in either order.
            hashCode = hashCode * 16777619 ^ servicesHash;

            var contractsHash = 0;
            foreach (var contract in obj.Contracts.Distinct(comparer))
                contractsHash ^= comparer.GetHashCode(contract!);
            hashCode = hashCode * 16777619 ^ contractsHash;

            return hashCode;
        }

        return 0;
    }
}
