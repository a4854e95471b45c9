#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// An imported icon offered to the user: either created as a new component type or matched to an
/// existing one.
/// </summary>
[Serializable]
public class C4ImportIconSuggestion
{
    public string HostAlias { get; set; } = string.Empty;

    public List<string> AdditionalHostAliases { get; set; } = [];

    public string? Name { get; set; }

    public string? SvgContent { get; set; }

    public bool CreateAsComponentType { get; set; }

    public int? MatchedComponentTypeId { get; set; }

    /// <summary>
    /// The host alias followed by the additional ones.
    /// </summary>
    public IEnumerable<string> GetAllAliases() => new[] { HostAlias }.Concat(AdditionalHostAliases ?? []);
}
