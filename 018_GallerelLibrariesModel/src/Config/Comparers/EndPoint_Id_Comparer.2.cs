namespace Gallerel.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Adds EndPoint-typed overloads that forward to Standard_Id_Comparer.
    /// </summary>
    public class EndPoint_Id_Comparer : Standard_Id_Comparer
    {
        // The default Standard_Id_Comparer is used to compare Id.

        public virtual bool Equals(EndPoint x, EndPoint y)
        {
            return base.Equals(x, y);
        }

        public virtual int GetHashCode(EndPoint obj)
        {
            return base.GetHashCode(obj);
        }
    }
}
