using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Participant resolution problem surfaced for Dynamic Log View consumers.
    /// </summary>
    [Serializable]
    public class DynamicLogViewParticipantIssue
    {
        /// <summary>
        /// Gets or sets the stable issue category.
        /// </summary>
        public ParticipantIssueKind IssueKind { get; set; }

        /// <summary>
        /// Gets or sets the operator-facing explanation.
        /// </summary>
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets message event identifiers affected by the issue when applicable.
        /// </summary>
        public List<Guid> AffectedEventIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Gets or sets service candidates when the issue is a same-name collision in the Service registry.
        /// </summary>
        public List<DynamicLogViewCandidate> CandidateServices { get; set; } = new List<DynamicLogViewCandidate>();

        /// <summary>
        /// Gets or sets contract candidates when the issue is a same-name collision in the Contract registry.
        /// </summary>
        public List<DynamicLogViewCandidate> CandidateContracts { get; set; } = new List<DynamicLogViewCandidate>();

        /// <summary>
        /// Gets or sets system candidates when the issue is a same-name collision in the System registry.
        /// </summary>
        public List<DynamicLogViewCandidate> CandidateSystems { get; set; } = new List<DynamicLogViewCandidate>();
    }
}
