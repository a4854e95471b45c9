/*
 * Compares Contract objects by the inherited repository data plus System, Service,
 * TransportContract, C4ContainerType and C4Technology, each through its own comparer or operator.
 * The includeArtifactRenaming flag is passed straight to Repository_Data_Comparer. GetHashCode
 * starts from the base hash and mixes in the same fields except TransportContract.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class Contract_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Contract>
    {
        public Contract_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
        {
        }

        public bool Equals(Contract x, Contract y)
        {
            // Ignore CustomFields and MetaData. They are Object     

            if (!base.Equals(x, y))
                return false;

            // Are both NULL?
            if (x == null && y == null)
                return true;

            // System and Service are matched by Standard_UniqueName_Comparer, the same comparer
            // the hash uses for them.
            var stringComparer = new Standard_UniqueName_Comparer();

            if (!stringComparer.Equals(x.System, y.System))
                return false;

            if (!stringComparer.Equals(x.Service, y.Service))
                return false;

            // TransportContract is left out of the hash; equal contracts still get equal hashes,
            // and only more unequal contracts end up sharing a hash.
            var transportComparer = new TransportContract_Data_Comparer();

            if (!transportComparer.Equals(x.TransportContract, y.TransportContract))
                return false;

            if (x.C4ContainerType != y.C4ContainerType)
                return false;

            // string.Equals here is ordinal and case-sensitive, and it treats two nulls as equal.
            if (!string.Equals(x.C4Technology, y.C4Technology))
                return false;

            return true;
        }

        public int GetHashCode(Contract obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                var hash = base.GetHashCode(obj);

                var stringComparer = new Standard_UniqueName_Comparer();

                hash = (hash * 16777619) ^ stringComparer.GetHashCode(obj.System);
                hash = (hash * 16777619) ^ stringComparer.GetHashCode(obj.Service);
                hash = (hash * 16777619) ^ obj.C4ContainerType.GetHashCode();
                hash = (hash * 16777619) ^ (obj.C4Technology?.GetHashCode() ?? 0);

                return hash;
            }
        }
    }
}
