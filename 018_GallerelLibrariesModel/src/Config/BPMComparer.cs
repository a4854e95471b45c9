namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Helper class to Equal BPM classes
    /// </summary>
    public class BPMComparer : System.Collections.Generic.IEqualityComparer<BPM>
    {
        /// <summary>
        /// Two maps are equal when BPMId matches, whatever their other content. Two maps whose ids
        /// are both null also compare equal.
        /// </summary>
        public bool Equals(BPM x, BPM y)
        {
            // Do they have the same unique id ?

            // If references are the same 
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // If either is null, they are not equal
            if (x is null || y is null)
            {
                return false;
            }

            if (x.BPMId == y.BPMId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes BPMId only, which keeps it consistent with Equals. A null id hashes to 0.
        /// </summary>
        public int GetHashCode(BPM obj)
        {
            return obj.BPMId.GetHashCode();
        }
    }
}
