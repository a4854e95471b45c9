/*
 * Adds EndPoint-typed Equals and GetHashCode overloads that only forward to the id comparer's base
 * methods, giving callers endpoint signatures.
 */
using Gallerel.Libraries.Model.Config.Logic.EndPoints;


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
