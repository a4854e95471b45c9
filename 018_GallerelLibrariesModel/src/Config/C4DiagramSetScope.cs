namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Which C4 diagram sets a search may read: none, every set, or only the listed ones.
/// </summary>
public sealed class C4DiagramSetScope
{
    private C4DiagramSetScope(bool all, List<int> setIds)
    {
        All = all;
        SetIds = setIds;
    }

    public static C4DiagramSetScope None { get; } = new(false, []);

    public static C4DiagramSetScope Every { get; } = new(true, []);

    public static C4DiagramSetScope Only(IEnumerable<int> setIds) => new(false, setIds.ToList());

    /// <summary>
    /// True when every set may be read; SetIds is then empty.
    /// </summary>
    public bool All { get; }

    public List<int> SetIds { get; }
}
