/*
 * Compares roles by Name alone, ignoring case under the current culture; GetHashCode uses
 * StringComparer.CurrentCultureIgnoreCase, so names that differ only in case land in the same
 * bucket, as Equals requires.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Role_NameComparer
/// </summary>
public class Role_NameComparer : IEqualityComparer<Role>
{
    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool Equals(Role x, Role y)
    {
        if (object.ReferenceEquals(x, y)) return true;

        if (x == null || y == null)
            return false;

        return string.Compare(x.Name, y.Name, true) == 0;
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(Role obj)
    {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
    }
}
