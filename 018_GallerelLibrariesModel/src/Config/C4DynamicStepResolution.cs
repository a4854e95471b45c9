using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// How one step (connector) of a Dynamic diagram resolves through Transport Contracts.
/// </summary>
[Serializable]
public class C4DynamicStepResolution
{
    public int C4DiagramConnectorId { get; set; }

    public int? StepOrder { get; set; }

    public int? MessageTypeId { get; set; }

    public string? MessageTypeName { get; set; }

    public C4DynamicStepEnd Source { get; set; } = new();

    public C4DynamicStepEnd Target { get; set; } = new();

    public string Summary { get; set; } = string.Empty;

    public List<C4DynamicStepIssue> Issues { get; set; } = [];
}

/// <summary>
/// One end (node) of a Dynamic step and what it resolves to.
/// </summary>
[Serializable]
public class C4DynamicStepEnd
{
    public int C4DiagramNodeId { get; set; }

    public string Name { get; set; } = string.Empty;

    public C4DynamicStepEndKind Kind { get; set; }

    public C4NodeEntityType? ResolvedEntityType { get; set; }

    public int? ResolvedEntityId { get; set; }

    public string? ResolvedEntityName { get; set; }

    public List<string> TransportContracts { get; set; } = [];
}

/// <summary>
/// Why a Dynamic step can't be resolved, or resolves only in part.
/// </summary>
[Serializable]
public class C4DynamicStepIssue
{
    public C4DynamicStepIssueKind IssueKind { get; set; }

    /// <summary>
    /// The node the issue is about; null when it is about the step as a whole.
    /// </summary>
    public int? C4DiagramNodeId { get; set; }

    public string Reason { get; set; } = string.Empty;
}
