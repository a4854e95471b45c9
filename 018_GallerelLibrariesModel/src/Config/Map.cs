/*
 * Holds a relation graph. MapObject entries are the nodes, each with a type, depth and icon data,
 * and MapRelation entries are typed, labelled links from one id and MapType to another. Map
 * bundles both lists.
 */
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;
#nullable disable
[Serializable]
public class MapObject
{
    public int Id { get; set; }
    public string Name { get; set; }
    public MapType Type { get; set; }
    public int Depth { get; set; }
    public bool IsDeleted { get; set; }
    public int? IconSource { get; set; }
    public string IconReference { get; set; }
    public ArticleDocumentType? DocumentType { get; set; }
}

[Serializable]
public class MapRelation
{
    public int Id { get; set; }
    public MapType Type { get; set; }
    public int OtherId { get; set; }
    public MapType OtherType { get; set; }
    public RelationType RelationType { get; set; }
    public string Label { get; set; }

}

[Serializable]
public class Map
{
    public List<MapObject> MapObjects { get; set; }
    public List<MapRelation> MapRelations { get; set; }

    /// <summary>
    /// Pagination is left out of Newtonsoft JSON output and input.
    /// </summary>
    [JsonIgnore]
    public Pagination Pagination { get; set; }
}
