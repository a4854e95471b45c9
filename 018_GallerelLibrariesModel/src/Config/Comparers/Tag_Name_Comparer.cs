namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Treats two tags as equal when their names match without regard to case.
/// </summary>
public class Tag_Name_Comparer : IEqualityComparer<Tag>
{
    public bool Equals(Tag x, Tag y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        return string.Compare(x.Name, y.Name, true) == 0;
    }

    public int GetHashCode(Tag obj)
    {
        if (obj == null)
            return 0;

        // A null name hashes to -1, apart from a null tag; lowercasing keeps the hash in step
        // with the case-insensitive Equals.
        return obj.Name == null ? -1 : obj.Name.ToLower().GetHashCode();
    }
}
