/*
 * Compares EndPoint objects by the inherited repository data plus URI, direction, endpoint type id
 * and log agent. GetHashCode starts from the base hash and adds URI, DirectionId and the log
 * agent's value id. It leaves the endpoint type out, and equal endpoints still hash alike.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class EndPoint_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<EndPoint>
    {
        public EndPoint_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
        {
        }

        public bool Equals(EndPoint x, EndPoint y)
        {
            // Ignore CustomFields and MetaData. They are Object     

            if (x == null && y == null)
                return true;

            if (!base.Equals(x, y))
                return false;

            // URI is compared case-sensitively, and two null URIs are equal.
            if (string.Compare(x.URI, y.URI, false) != 0)
                return false;

            if (x.DirectionId != y.DirectionId)
                return false;

            if (x.EndPointType.EndPointTypeId != y.EndPointType.EndPointTypeId)
                return false;

            // When both log agents are present they go through LogAgent_Value_Comparer; exactly
            // one present means unequal, and both null passes.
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
                var hash = base.GetHashCode(obj);

                hash = (hash * 16777619) ^ obj.URI.GetHashCode();
                hash = (hash * 16777619) ^ obj.DirectionId.GetHashCode();
                // A missing log agent adds -1, so endpoints with and without one usually hash
                // differently.
                hash = (hash * 16777619) ^ (obj.LogAgent != null ? obj.LogAgent.LogAgentValueId.GetHashCode() : -1);

                return hash;
            }
        }
    }
}
