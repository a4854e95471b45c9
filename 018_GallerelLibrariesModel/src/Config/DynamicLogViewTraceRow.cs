using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// One ordered step in a Dynamic Log View transport-leg trace.
    /// </summary>
    [Serializable]
    public class DynamicLogViewTraceRow
    {
        /// <summary>
        /// Gets or sets the 1-based order within the trace result set.
        /// </summary>
        public int StepOrder { get; set; }

        /// <summary>
        /// Gets or sets the grouping key (Catastrophic: event id; Container: correlation when sufficient, otherwise event id).
        /// </summary>
        public string GroupingKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the message event identifier.
        /// </summary>
        public Guid EventId { get; set; }

        /// <summary>
        /// Gets or sets the message guid when present in log.
        /// </summary>
        public Guid? MessageGuid { get; set; }

        /// <summary>
        /// Gets or sets body size in bytes when present.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Gets or sets body count when present.
        /// </summary>
        public int? NumberOfMessageBodies { get; set; }

        /// <summary>
        /// Gets or sets the log database row id.
        /// </summary>
        public int LogDatabaseId { get; set; }

        /// <summary>
        /// Gets or sets the event timestamp.
        /// </summary>
        public DateTimeOffset LogDateTime { get; set; }

        /// <summary>
        /// Gets or sets the message type id.
        /// </summary>
        public int MessageTypeId { get; set; }

        /// <summary>
        /// Gets or sets the message type name when resolved from repository lookup.
        /// </summary>
        public string MessageTypeName { get; set; }

        /// <summary>
        /// Gets or sets the endpoint id.
        /// </summary>
        public int EndPointId { get; set; }

        /// <summary>
        /// Gets or sets the endpoint name.
        /// </summary>
        public string EndPointName { get; set; }

        /// <summary>
        /// Gets or sets the endpoint URI.
        /// </summary>
        public string EndPointUri { get; set; }

        /// <summary>
        /// Gets or sets the endpoint type name.
        /// </summary>
        public string EndPointTypeName { get; set; }

        /// <summary>
        /// Gets or sets the log agent name.
        /// </summary>
        public string LogAgentName { get; set; }

        /// <summary>
        /// Gets or sets raw direction code (1=source, 2=destination).
        /// </summary>
        public int? Direction { get; set; }

        /// <summary>
        /// Gets or sets log status id.
        /// </summary>
        public long? LogStatusId { get; set; }

        /// <summary>
        /// Gets or sets log status text.
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets processing state.
        /// </summary>
        public ProcessingState ProcessingState { get; set; }

        /// <summary>
        /// Gets or sets the transport contract id when known.
        /// </summary>
        public int? TransportContractId { get; set; }

        /// <summary>
        /// Gets or sets the transport contract name when known.
        /// </summary>
        public string TransportContractName { get; set; }

        /// <summary>
        /// Gets or sets the resolved display participant kind.
        /// </summary>
        public ParticipantResolutionKind ResolvedParticipantKind { get; set; }

        /// <summary>
        /// Gets or sets the display participant name.
        /// </summary>
        public string ResolvedParticipantName { get; set; }

        /// <summary>
        /// Gets or sets candidate services for this leg's endpoint.
        /// </summary>
        public List<DynamicLogViewCandidate> ServiceCandidates { get; set; } = new List<DynamicLogViewCandidate>();

        /// <summary>
        /// Gets or sets candidate contracts for this leg's endpoint.
        /// </summary>
        public List<DynamicLogViewCandidate> ContractCandidates { get; set; } = new List<DynamicLogViewCandidate>();

        /// <summary>
        /// Gets or sets candidate systems for this leg's endpoint.
        /// </summary>
        public List<DynamicLogViewCandidate> SystemCandidates { get; set; } = new List<DynamicLogViewCandidate>();

        /// <summary>
        /// Gets or sets issues specific to this trace row.
        /// </summary>
        public List<DynamicLogViewParticipantIssue> Issues { get; set; } = new List<DynamicLogViewParticipantIssue>();
    }
}
