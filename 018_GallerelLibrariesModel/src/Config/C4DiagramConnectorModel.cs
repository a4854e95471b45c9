/*
 * Describes one connector between two nodes of a C4 diagram, with label, protocol, order, endpoint
 * coordinates, direction, line style, message type and waypoints. Newtonsoft.Json writes the
 * connector id and both node ids under shorter names.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4DiagramConnectorModel
    {
        [JsonProperty("ConnectorId")]
        public int C4DiagramConnectorId { get; set; }

        public int C4DiagramId { get; set; }

        [JsonProperty("SourceNodeId")]
        public int SourceC4DiagramNodeId { get; set; }

        [JsonProperty("TargetNodeId")]
        public int TargetC4DiagramNodeId { get; set; }

        public string? Label { get; set; }

        public string? Protocol { get; set; }

        public int? RelOrder { get; set; }

        public double? X1 { get; set; }
        public double? Y1 { get; set; }
        public double? X2 { get; set; }
        public double? Y2 { get; set; }

        /// <summary>
        /// New instances start at 1, and so does JSON that leaves this key out.
        /// </summary>
        public int Direction { get; set; } = 1;

        public bool IsBidirectional { get; set; }

        public bool IsDashed { get; set; }

        public int? MessageTypeId { get; set; }

        public string? MessageTypeName { get; set; }

        /// <summary>
        /// Waypoints travel as a single raw JSON string, not as a parsed list.
        /// </summary>
        public string? WaypointsJson { get; set; }

        public string? GenerationSource { get; set; }
    }
}
