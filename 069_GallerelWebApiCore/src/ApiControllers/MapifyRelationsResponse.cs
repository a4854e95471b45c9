namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// The graph MapifyController returns for one focal repository item: its nodes, the edges between them
/// and the focal item's description and web site.
/// </summary>
public class MapifyRelationsResponse
{
    public List<MapifyNode> Nodes { get; set; } = new();
    public List<MapifyEdge> Edges { get; set; } = new();
    public string? FocalDescription { get; set; }
    public string? FocalWebSite { get; set; }
}

/// <summary>One repository item in a Mapify graph; Id is built from its type and id.</summary>
public class MapifyNode
{
    public string Id { get; set; }
    public string Label { get; set; }
    public string Type { get; set; }
    public bool IsDeleted { get; set; }
    public string? Description { get; set; }
    public int? IconSource { get; set; }
    public string? IconReference { get; set; }
}

/// <summary>A relation between two Mapify nodes, by their ids.</summary>
public class MapifyEdge
{
    public string Source { get; set; }
    public string Target { get; set; }
    public string Label { get; set; }
}
