/*
 * Extends the repository data comparison to contracts. After the shared fields pass, it matches
 * the linked system and service through Standard_UniqueName_Comparer, then the transport contract
 * through TransportContract_Data_Comparer, then the two C4 fields. The constructor flag goes to
 * the base class and decides whether ArtifactRenaming counts. GetHashCode starts from the base
 * hash and folds in the system and service hashes from the same unique-name comparer and the C4
 * fields. Contracts whose linked objects are separate instances can therefore still be equal and
 * hash alike.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="Contract"/> objects that compares the base properties and
/// compares System and Service by their unique Name property.
/// </summary>
/// <remarks>
/// This comparer supports comparing Contract objects where System and Service
/// references are different instances but have the same Name property. This enables comparison between
/// objects across different contexts (e.g., source instance vs. target instance) where referential
/// identity is not preserved due to serialization/deserialization.
/// </remarks>
public class Contract_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Contract>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Contract_Data_Comparer"/> class.
    /// </summary>
    /// <param name="includeArtifactRenaming">Whether to include ArtifactRenaming in comparison.</param>
    public Contract_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    /// <summary>
    /// Determines whether two contract objects are equal by comparing the base properties, the transport contract and
    /// the C4 properties, and comparing System and Service references by their unique Name property instead of reference equality.
    /// </summary>
    /// <param name="x">Contract 1.</param>
    /// <param name="y">Contract 2.</param>
    /// <returns>
    /// True if both contracts are equal with matching System and Service names; 
    /// false otherwise.
    /// </returns>
    public new bool Equals(Contract x, Contract y)
    {
        // First, compare all base properties using the base class comparer
        if (base.Equals(x, y) == false)
            return false;

        // Handle null cases
        if (x == null && y == null)
            return true;

        // A new Standard_UniqueName_Comparer is built on every call. It serves both the System and
        // the Service, and the Service is checked only after the System matched.
        var standardUniqueNameComparer = new Standard_UniqueName_Comparer();

        // Compare System by Name instead of reference
        if (standardUniqueNameComparer.Equals(x.System, y.System) == false)
            return false;

        // Compare Service by Name instead of reference
        if (standardUniqueNameComparer.Equals(x.Service, y.Service) == false)
            return false;

        // The transport contracts are compared only once system and service agree, and the C4
        // fields come last, so the first difference found ends the method.
        var transportContractDataComparer = new TransportContract_Data_Comparer();

        if (transportContractDataComparer.Equals(x.TransportContract, y.TransportContract) == false)
            return false;

        // C4ContainerType is compared with !=, and C4Technology ordinally, so 'Api' and 'api'
        // count as different.
        if (x.C4ContainerType != y.C4ContainerType)
            return false;

        if (string.Equals(x.C4Technology, y.C4Technology, StringComparison.Ordinal) == false)
            return false;

        return true;
    }

    /// <summary>
    /// Generates a hash code for the specified <see cref="Contract"/> instance by computing a hash based on all
    /// base properties, the Names of the contract's referenced
    /// <see cref="Gallerel.Libraries.Model.Config.Logic.System.System"/> and <see cref="Service"/>, and the C4 properties.
    /// </summary>
    /// <remarks>
    /// This implementation ensures that two Contract objects with different System and Service 
    /// instances but identical properties and referenced Names will generate the same hash code.
    /// </remarks>
    /// <param name="obj">Contract instance.</param>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public new int GetHashCode(Contract obj)
    {
        // A null contract hashes to 0.
        if (obj != null)
        {
            // Unlike the other hashes in these comparers, this one starts from the base comparer's
            // result instead of the FNV offset basis, so the base fields are mixed in before the
            // names.
            var baseHash = base.GetHashCode(obj);

            // Use FNV-1a hash algorithm for better distribution
            var standardUniqueNameComparer = new Standard_UniqueName_Comparer();

            // Include System's Name in hash calculation
            var systemNameHash = standardUniqueNameComparer.GetHashCode(obj.System);

            // Include Service's Name in hash calculation
            var serviceNameHash = standardUniqueNameComparer.GetHashCode(obj.Service);

            // Combine all hash components using FNV-1a
            var thisHash = unchecked((baseHash * 16777619) ^ systemNameHash);
            thisHash = unchecked((thisHash * 16777619) ^ serviceNameHash);
            thisHash = unchecked((thisHash * 16777619) ^ obj.C4ContainerType.GetHashCode());
            // A null C4Technology adds 0. String hashing is ordinal, matching the ordinal
            // comparison in Equals. TransportContract is compared in Equals but not hashed, so
            // contracts that differ only there share a code and Equals tells them apart.
            thisHash = unchecked((thisHash * 16777619) ^ (obj.C4Technology?.GetHashCode() ?? 0));
            return thisHash;
        }

        return 0;
    }
}
