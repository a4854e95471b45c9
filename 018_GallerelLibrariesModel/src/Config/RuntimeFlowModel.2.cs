using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Runtime-backed flow payload for FlowVisualizer hydration.
    /// </summary>
    [global::System.Serializable]
    public sealed class RuntimeFlowModel
    {
        /// <summary>
        /// Gets or sets the normalized Gallerel application name for this flow.
        /// </summary>
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets deterministic runtime steps.
        /// </summary>
        public List<RuntimeFlowStepModel> Steps { get; set; } = new();

        /// <summary>
        /// Returns a deterministic step list for the requested flow role.
        /// </summary>
        public IEnumerable<RuntimeFlowStepModel> StepsForRole(FlowRole role) =>
            this.Steps
                .Where(step => step.Role == role)
                .OrderBy(step => step.OrderIndex);
    }

    /// <summary>
    /// Runtime-backed flow step payload for FlowVisualizer hydration.
    /// </summary>
    [global::System.Serializable]
    public sealed class RuntimeFlowStepModel
    {
        /// <summary>
        /// Gets or sets the deterministic flow role for this step.
        /// </summary>
        public FlowRole Role { get; set; }

        /// <summary>
        /// Gets or sets the artifact type for this step.
        /// </summary>
        public FlowArtifactType ArtifactType { get; set; }

        /// <summary>
        /// Gets or sets artifact name to render in diagram.
        /// </summary>
        public string ArtifactName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets topology node id when artifact maps to a component/node.
        /// </summary>
        public string? TopologyNodeId { get; set; }

        /// <summary>
        /// Gets or sets normalized adapter family label (for example SAP/FILE).
        /// </summary>
        public string? AdapterFamily { get; set; }

        /// <summary>
        /// Gets or sets the business label candidate for this step.
        /// </summary>
        public string? BusinessLabelCandidate { get; set; }

        /// <summary>
        /// Gets or sets source schema label for trace steps.
        /// </summary>
        public string? SourceSchema { get; set; }

        /// <summary>
        /// Gets or sets target schema label for trace steps.
        /// </summary>
        public string? TargetSchema { get; set; }

        /// <summary>
        /// Gets or sets whether this step identifies a component-side technical link anchor.
        /// </summary>
        public bool IsLinkAnchor { get; set; }

        /// <summary>
        /// Gets or sets deterministic step order.
        /// </summary>
        public int OrderIndex { get; set; }
    }
}
