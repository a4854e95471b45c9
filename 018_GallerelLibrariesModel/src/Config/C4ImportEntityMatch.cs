using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// How one imported element (container, component, boundary or actor) matches the repository.
/// </summary>
[Serializable]
public class C4ImportEntityMatch
{
    public string ImportAlias { get; set; } = string.Empty;

    public string ImportName { get; set; } = string.Empty;

    public string? ImportTechnology { get; set; }

    public string? ImportDescription { get; set; }

    public C4ImportEntityKind EntityKind { get; set; }

    public C4ElementKind? ImportC4ElementKind { get; set; }

    public C4ImportActorKind? ImportActorKind { get; set; }

    public int? ImportPositionHint { get; set; }

    /// <summary>
    /// The C4BoundaryType value of an imported boundary.
    /// </summary>
    public int? ImportBoundaryType { get; set; }

    public bool IsSubjectBoundary { get; set; }

    /// <summary>
    /// The C4ContainerType value suggested for a new container.
    /// </summary>
    public int? SuggestedContainerType { get; set; }

    /// <summary>
    /// The C4ComponentType value suggested for a new component.
    /// </summary>
    public int? SuggestedComponentType { get; set; }

    public string? SuggestedCreateName { get; set; }

    public C4ImportMatchStatus MatchStatus { get; set; }

    /// <summary>
    /// Entity types the element may be bound to.
    /// </summary>
    public List<C4NodeEntityType> AllowedBindings { get; set; } = [];

    public bool AllowsDomain { get; set; }

    public bool CanCreate { get; set; }

    /// <summary>
    /// Repository type name shown for the element, e.g. "Domain" or "Contract".
    /// </summary>
    public string? RepositoryEntityType { get; set; }

    public C4NodeEntityType ResolvedEntityType { get; set; }

    public List<C4ImportRepositoryEntityCandidate> CandidateEntities { get; set; } = [];

    public int? MatchedEntityId { get; set; }

    public string? MatchedEntityName { get; set; }

    public string? MatchedDescription { get; set; }

    public int? MatchedC4Type { get; set; }

    public string? MatchedC4PersonRole { get; set; }

    public int? MatchedDefaultBoundaryType { get; set; }

    public int? ComponentTypeId { get; set; }

    public string? ComponentTypeName { get; set; }

    public int? ComponentTypeIconSource { get; set; }

    public string? ComponentTypeIconReference { get; set; }

    public string? ConflictDetails { get; set; }
}
