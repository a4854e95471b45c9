using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Complete request-local navigation state. The source and set diagrams provide prefetched C4 facts,
/// optional stored links replace generated links in the returned target collections, and store-backed
/// PlantUML sources can be supplied lazily without changing this façade contract.
/// </summary>
public sealed class C4NavigationInput
{
    /// <summary>
    /// The canonical diagram under navigation.
    /// </summary>
    public required C4DiagramModel Source { get; init; }

    /// <summary>
    /// Readable diagram instances that may terminate Out navigation. The source should also be included when readable.
    /// </summary>
    public IReadOnlyList<C4DiagramModel> SetDiagrams { get; init; } = [];

    /// <summary>
    /// Materialized set-member/global-entity facts already fetched by the caller.
    /// </summary>
    public C4SetNavigationFacts Facts { get; init; } = new();

    /// <summary>
    /// Loaded, non-deleted stored links. A present invariant-K link for the requested pair is authoritative.
    /// </summary>
    public IReadOnlyList<C4DiagramLinkModel> StoredLinks { get; init; } = [];

    /// <summary>
    /// Target diagram lookup keyed by <see cref="C4DiagramLinkModel.EntityTargetDiagramId"/>.
    /// This keeps the facade PlantUML-source agnostic.
    /// </summary>
    public IReadOnlyDictionary<int, C4DiagramModel> StoredLinkTargets { get; init; } = new Dictionary<int, C4DiagramModel>();

    /// <summary>
    /// Authorization state converted into facts before matching starts and reused for core action authorization.
    /// </summary>
    public C4NavigationAccess Access { get; init; } = C4NavigationAccess.Unrestricted;
}
