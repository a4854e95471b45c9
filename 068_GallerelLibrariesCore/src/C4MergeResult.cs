using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A single logical change between two diagram snapshots, keyed by alias.
/// </summary>
public sealed class C4MergeChange
{
    /// <summary>
    /// An explicit parameterless constructor keeps object-initializer construction available
    /// alongside the init-only properties.
    /// </summary>
    public C4MergeChange()
    {
    }

    /// <summary>
    /// Alias rather than database identifier keys the change, since identifiers may differ between
    /// snapshots.
    /// </summary>
    public C4MergeChangeType ChangeType { get; init; }
    public string EntityKind { get; init; } = string.Empty;
    public string Alias { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
}

/// <summary>
/// A conflict encountered during three-way merge.
/// </summary>
public sealed class C4MergeConflict
{
    public C4MergeConflict()
    {
    }

    public C4MergeConflictType ConflictType { get; init; }
    /// <summary>
    /// Only conflicts left as Unresolved block the merge; any other resolution counts as settled.
    /// </summary>
    public C4MergeResolution Resolution { get; init; }
    public string EntityKind { get; init; } = string.Empty;
    public string Alias { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
}

/// <summary>
/// Aggregate diff and conflict report.
/// </summary>
public sealed class C4MergeReport
{
    public List<C4MergeChange> Changes { get; } = new();
    public List<C4MergeConflict> Conflicts { get; } = new();

    /// <summary>
    /// False for an empty conflict list, so a report with no conflicts is always treated as
    /// mergeable.
    /// </summary>
    public bool HasUnresolvedConflicts => Conflicts.Any(c => c.Resolution == C4MergeResolution.Unresolved);
}

/// <summary>
/// Result of a three-way merge: merged diagram plus the merge report.
/// </summary>
public sealed class C4MergeResult
{
    /// <summary>
    /// Defaults to an empty diagram so readers never see null even when no merge output was
    /// assigned.
    /// </summary>
    public C4DiagramModel Merged { get; init; } = new();
    public C4MergeReport Report { get; init; } = new();
}

public enum C4MergeChangeType { Added, Modified, Retained }

/// <summary>
/// RuntimeStepOrder is never produced by the merge service.
/// </summary>
public enum C4MergeConflictType { ModifyModify, ParentRehome, EdgeRetarget, RuntimeStepOrder }

public enum C4MergeResolution { SourceWins, TargetWins, KeptBoth, Unresolved, KeptSource, KeptTarget, RequiresUser }
