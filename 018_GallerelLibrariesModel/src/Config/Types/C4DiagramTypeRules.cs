/*
 * Immutable records that give the stored diagram-type rules a typed shape. C4DiagramTypeRules
 * groups the Scope, Subject, node-placement and boundary constraints, and uses one
 * C4BoundaryBindingRule for each entry in Boundaries. The records only hold data and check nothing
 * themselves, so whatever reads them has to enforce the lists.
 */
namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// The typed contract for a C4 diagram type's rules, materialized from the persisted
/// <c>ConfigDiagramType.Rules</c> JSON blob. No behavioral methods — this type is
/// a contract.
/// </summary>
/// <param name="Scope">Entity types permitted in the Scope role.</param>
/// <param name="ScopeRequired">Whether a Scope entity must be present for this view.</param>
/// <param name="Subject">Entity types permitted in the Subject role; empty means non-selectable.</param>
/// <param name="SubjectBoundary">Boundary node type that, when placed, serves as the view's subject; null if none.</param>
/// <param name="Nodes">Per-Node-type placement constraints: allowed parent Node types (or boundary entity types).</param>
/// <param name="Boundaries">Per-boundary confinement constraints. Keys are boundary <c>EntityType</c> enum values.</param>
public sealed record C4DiagramTypeRules(
    IReadOnlyList<int> Scope,
    bool ScopeRequired,
    IReadOnlyList<int> Subject,
    int? SubjectBoundary,
    IReadOnlyDictionary<int, IReadOnlyList<int>> Nodes,
    IReadOnlyDictionary<int, C4BoundaryBindingRule> Boundaries);

/// <summary>
/// One boundary's entry in C4DiagramTypeRules.Boundaries, pairing a Domain flag with a list of int
/// entity-type values; the record enforces nothing about either.
/// </summary>
public sealed record C4BoundaryBindingRule(
    bool Domain,
    IReadOnlyList<int> Entities);
