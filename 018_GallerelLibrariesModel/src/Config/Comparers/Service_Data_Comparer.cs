/*
 * Compares two Service entities by checking the repository base fields first, then the System by
 * unique name. It then compares the transport contracts, inbound relations and outbound relations,
 * each as a set. Transport contracts are matched by full data through
 * TransportContract_Data_Comparer, and relations are matched by unique name. GetHashCode takes the
 * base hash and mixes in a sum over each list's distinct entries, so list order and repeats never
 * change it. The System does not enter the hash.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire Service entity.
/// </summary>
public class Service_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Service>
{
    /// <summary>
    /// The flag goes to the base comparer, which uses it for ArtifactRenaming.
    /// </summary>
    public Service_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming) { }

    /// <inheritdoc/>
    public bool Equals(Service? x, Service? y)
    {
        if (base.Equals(x, y) == false)
            return false;

        // A null that reaches this point is equal only if both arguments are null.
        if (x is null || y is null)
            return ReferenceEquals(x, y);

        var uniqueNameComparer = new Standard_UniqueName_Comparer();
        var transportContractDataComparer = new TransportContract_Data_Comparer();
        
        // The System is matched by unique name only, not by its full data.
        if (uniqueNameComparer.Equals(x.System, y.System) == false)
            return false;

        // Except is applied in both directions, so each distinct contract on one side needs a
        // full-data match on the other; for example, [A, A] and [A] are equal. Both lists must be
        // non-null.
        var differenceOfTransportContracts1 = x.TransportContracts.Except(y.TransportContracts, transportContractDataComparer);
        var differenceOfTransportContracts2 = y.TransportContracts.Except(x.TransportContracts, transportContractDataComparer);

        if (differenceOfTransportContracts1.Count() > 0 || differenceOfTransportContracts2.Count() > 0)
            return false;

        // Relations are compared by unique name only.
        var differenceOfServiceRelationsInbound1 = x.ServiceRelationsInbound.Except(y.ServiceRelationsInbound, uniqueNameComparer);
        var differenceOfServiceRelationsInbound2 = y.ServiceRelationsInbound.Except(x.ServiceRelationsInbound, uniqueNameComparer);

        if (differenceOfServiceRelationsInbound1.Count() > 0 || differenceOfServiceRelationsInbound2.Count() > 0)
            return false;

        var differenceOfServiceRelationsOutbound1 = x.ServiceRelationsOutbound.Except(y.ServiceRelationsOutbound, uniqueNameComparer);
        var differenceOfServiceRelationsOutbound2 = y.ServiceRelationsOutbound.Except(x.ServiceRelationsOutbound, uniqueNameComparer);

        if (differenceOfServiceRelationsOutbound1.Count() > 0 || differenceOfServiceRelationsOutbound2.Count() > 0)
            return false;

        return true;
    }
    
    /// <inheritdoc/>
    public int GetHashCode(Service obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);
            
            // For the hash, contracts go through StandardNoneIsDeleted_UniqueName_Comparer, both
            // for Distinct and for each entry's hash.
            var transportContractComparer = new StandardNoneIsDeleted_UniqueName_Comparer();

            var transportContractsHash = 0;
            foreach (var transportContract in obj.TransportContracts.Distinct(transportContractComparer))
                transportContractsHash += transportContractComparer.GetHashCode(transportContract!);
            hashCode = hashCode * 16777619 ^ transportContractsHash;
            
            var serviceComparer = new Standard_UniqueName_Comparer();

            // Relations are hashed regardless of order and duplicates, as Equals ignores both.
            var inboundHash = 0;
            foreach (var serviceRelationsInbound in obj.ServiceRelationsInbound.Distinct(serviceComparer))
                inboundHash += serviceComparer.GetHashCode(serviceRelationsInbound!);
            hashCode = hashCode * 16777619 ^ inboundHash;

            var outboundHash = 0;
            foreach (var serviceRelationsOutbound in obj.ServiceRelationsOutbound.Distinct(serviceComparer))
                outboundHash += serviceComparer.GetHashCode(serviceRelationsOutbound!);
            hashCode = hashCode * 16777619 ^ outboundHash;

            return hashCode;
        }

        return 0;
    }
}
