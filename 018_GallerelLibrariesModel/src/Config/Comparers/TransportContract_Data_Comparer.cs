/*
 * Compares two TransportContract entities by the fields handled in
 * StandardNoneIsDeleted_Data_Comparer. It then compares their message types, matched by unique
 * name, and their endpoints, matched by EndPoint_Unique_Comparer, each as a set. GetHashCode adds
 * the hash of every distinct message type and endpoint to the base hash, so order and duplicates
 * have no effect.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire TransportContract entity.
/// </summary>
public class TransportContract_Data_Comparer : StandardNoneIsDeleted_Data_Comparer, IEqualityComparer<TransportContract>
{
    public TransportContract_Data_Comparer()
    {

    }

    /// <inheritdoc/>
    public bool Equals(TransportContract? x, TransportContract? y)
    {
        // The base fields decide first, and the lists are read only if those match.
        if (base.Equals(x, y) == false)
            return false;

        // This is reached with a null only when the base comparer accepted it. Two nulls are
        // equal; a single null is not.
        if (x is null || y is null)
            return x is null && y is null;

        var uniqueNameComparer = new Standard_UniqueName_Comparer();

        // Except in both directions requires the same distinct names on each side. MessageTypes
        // must not be null.
        var differenceOfMessageTypes1 = x.MessageTypes.Except(y.MessageTypes, uniqueNameComparer);
        var differenceOfMessageTypes2 = y.MessageTypes.Except(x.MessageTypes, uniqueNameComparer);

        if (differenceOfMessageTypes1.Count() > 0 || differenceOfMessageTypes2.Count() > 0)
            return false;

        var endPointUniqueComparer = new EndPoint_Unique_Comparer();

        // Endpoints are matched by EndPoint_Unique_Comparer rather than by full data.
        var differenceOfEndPoints1 = x.EndPoints.Except(y.EndPoints, endPointUniqueComparer);
        var differenceOfEndPoints2 = y.EndPoints.Except(x.EndPoints, endPointUniqueComparer);

        if (differenceOfEndPoints1.Count() > 0 || differenceOfEndPoints2.Count() > 0)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(TransportContract obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);
            
            var comparer = new Standard_UniqueName_Comparer();

            // Entries are hashed independently of list order and repetition.
            foreach (var entry in obj.MessageTypes.Distinct(comparer))
                hashCode += comparer.GetHashCode(entry!);

            var endpointComparer = new EndPoint_Unique_Comparer();

            // Each distinct endpoint's hash is added straight onto the running hash, and addition
            // gives the same result for any order.
            foreach (var entry in obj.EndPoints.Distinct(endpointComparer))
                hashCode += endpointComparer.GetHashCode(entry!);

            return hashCode;
        }

        return 0;
    }
}
