/*
 * Adds EndPoint-typed Equals and GetHashCode overloads that only forward to the id comparer's base
 * methods, giving callers endpoint signatures.
 */
using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Provides an equality comparer for <see cref="EndPoint"/>
/// </summary>
public class EndPoint_Id_Comparer : Standard_Id_Comparer
{
    public virtual bool Equals(EndPoint x, EndPoint y)
    {
        return base.Equals(x, y);
    }

    public virtual int GetHashCode(EndPoint obj)
    {
        return base.GetHashCode(obj);
    }
}

/// <summary>
/// Identifies an endpoint by its name, URI, direction, type and log agent. Name and URI are
/// compared without regard to case.
/// </summary>
public class EndPoint_Unique_Comparer : IEqualityComparer<EndPoint>
{
    public bool Equals(EndPoint x, EndPoint y)
    {
        if (Object.ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        if (string.Compare(x.Name, y.Name, true) != 0)
            return false;

        if (string.Compare(x.URI, y.URI, true) != 0)
            return false;

        if (x.DirectionId != y.DirectionId)
            return false;

        // EndPointType must not be null on either side.
        if (x.EndPointType.EndPointTypeId != y.EndPointType.EndPointTypeId)
            return false;

        // The log agents must be both null or equal under LogAgent_Value_Comparer.
        if (x.LogAgent != null && y.LogAgent != null)
        {
            var logAgentComparer = new LogAgent_Value_Comparer();
            if (!logAgentComparer.Equals(x.LogAgent, y.LogAgent))
                return false;
        }
        else if (x.LogAgent != null || y.LogAgent != null)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(EndPoint obj)
    {
        if (obj == null)
            return 0;

        unchecked
        {
            var hash = (int)2166136261;

            // URI directional name is unique per contract
            hash = (hash * 16777619) ^ obj.Name.ToLower().GetHashCode();
            hash = (hash * 16777619) ^ obj.URI.ToLower().GetHashCode();
            hash = (hash * 16777619) ^ obj.DirectionId.GetHashCode();
            hash = (hash * 16777619) ^ obj.EndPointType.EndPointTypeId.GetHashCode();
            // The hash uses only LogAgentValueId, so LogAgent_Value_Comparer must treat agents
            // with equal ids as equal, or they will be compared by Equals but hashed
            // differently.
            hash = (hash * 16777619) ^ (obj.LogAgent != null ? obj.LogAgent.LogAgentValueId.GetHashCode() : -3);

            return hash;
        }
    }
}
