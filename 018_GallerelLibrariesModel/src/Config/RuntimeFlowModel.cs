/*
 * Holds an application's runtime flow as a flat list of steps, each tagged with a FlowRole, an
 * artifact type and name, and an OrderIndex. StepsForRole returns the steps for one role sorted by
 * OrderIndex.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public sealed class RuntimeFlowModel
{
    public string ApplicationName { get; set; } = string.Empty;
    public List<RuntimeFlowStepModel> Steps { get; set; } = [];

    public IEnumerable<RuntimeFlowStepModel> StepsForRole(FlowRole role)
    {
        // Deferred LINQ: the filter runs on enumeration, and steps with equal OrderIndex keep
        // their list order because OrderBy is stable.
        return this.Steps
            .Where(step => step.Role == role)
            .OrderBy(step => step.OrderIndex);
    }
}

[Serializable]
public sealed class RuntimeFlowStepModel
{
    public FlowRole Role { get; set; }
    public FlowArtifactType ArtifactType { get; set; }
    public string ArtifactName { get; set; } = string.Empty;
    public string TopologyNodeId { get; set; }
    public string AdapterFamily { get; set; }
    public string BusinessLabelCandidate { get; set; }
    public string SourceSchema { get; set; }
    public string TargetSchema { get; set; }
    public bool IsLinkAnchor { get; set; }
    public int OrderIndex { get; set; }
}
