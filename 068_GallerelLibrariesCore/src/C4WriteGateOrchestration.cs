/*
 * Plain data shapes returned by the invariant validator, the projection service and the
 * concurrency check, plus the projection request. Every list property starts as an empty list, so
 * a freshly built object needs no null checks unless a caller assigns null.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    /// <summary>Stable invariant validator result (SaveContract 2.3, section 7 rules 2,3,6,7,8,9,10,14,15,17,18).</summary>
    public sealed class C4GraphInvariantResult
    {
        /// <summary>
        /// The validator sets this to true exactly when Violations is empty.
        /// </summary>
        public bool IsValid { get; set; }
        public List<C4InvariantViolation> Violations { get; set; } = new List<C4InvariantViolation>();
    }

    /// <summary>A single violation with a stable code and path (SaveContract 7.1 -> C4003/C4004/C4017).</summary>
    public sealed class C4InvariantViolation
    {
        public C4GraphInvariantCode Code { get; set; }
        public int EntityId { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds segments such as the collection, the id as text and a field name, for example
        /// connectors, 12, source.
        /// </summary>
        public List<string> Path { get; set; } = new List<string>();
    }

    /// <summary>Projection request by stable ids (SaveContract 7.13, section 7.A.4).</summary>
    public sealed class C4ProjectionRequest
    {
        public int? FocalNodeId { get; set; }
        /// <summary>
        /// When both focal ids are set, the projection uses the boundary and ignores the node
        /// except for IsFocal.
        /// </summary>
        public int? FocalBoundaryId { get; set; }
        /// <summary>
        /// Read only for a focal boundary, to open its direct children by id. The projection sorts
        /// its own copy for the hints.
        /// </summary>
        public List<int> ExpandedBoundaryIds { get; set; } = new List<int>();
        /// <summary>
        /// When true, every direct child of the focal boundary is opened and no continuations are
        /// produced.
        /// </summary>
        public bool PreloadBoundaryChildren { get; set; }
    }

    public sealed class C4ProjectionResult
    {
        public List<C4ProjectionNode> Nodes { get; set; } = new List<C4ProjectionNode>();
        public List<C4ProjectionEdge> Edges { get; set; } = new List<C4ProjectionEdge>();
        public List<C4ProjectionContinuation> Continuations { get; set; } = new List<C4ProjectionContinuation>();
        public C4ProjectionViewHints ViewHints { get; set; } = new C4ProjectionViewHints();
    }

    public sealed class C4ProjectionNode
    {
        public int NodeId { get; set; }
        public string Alias { get; set; }
        public string DisplayName { get; set; }
        public string Kind { get; set; }
        public int? BoundaryId { get; set; }
        public string BoundaryAlias { get; set; }
        public string RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }
        /// <summary>
        /// True only for the node whose id equals the request's FocalNodeId.
        /// </summary>
        public bool IsFocal { get; set; }
    }

    public sealed class C4ProjectionEdge
    {
        public int EdgeId { get; set; }
        public int SourceNodeId { get; set; }
        public int TargetNodeId { get; set; }
        public string Direction { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Filled from the connector's Protocol.
        /// </summary>
        public string Technology { get; set; }
        /// <summary>
        /// A null value sorts after all numbered edges in the projection.
        /// </summary>
        public int? RelOrder { get; set; }
    }

    public sealed class C4ProjectionContinuation
    {
        public int BoundaryId { get; set; }
        public string BoundaryAlias { get; set; }
        /// <summary>
        /// Counts only nodes sitting directly in the collapsed boundary, not those in its nested
        /// boundaries.
        /// </summary>
        public int HiddenChildNodeCount { get; set; }
    }

    /// <summary>Transient view hints only; clearing cannot alter persisted geometry (section 7.A.6).</summary>
    public sealed class C4ProjectionViewHints
    {
        public int? FocusNodeId { get; set; }
        public int? FocusBoundaryId { get; set; }
        /// <summary>
        /// Kept ascending. It holds the request's ids plus, for a node focus, the focal node's
        /// boundary.
        /// </summary>
        public List<int> ExpandedBoundaryIds { get; set; } = new List<int>();
        /// <summary>
        /// Filled when the graph is null or when the focal node or boundary is not found.
        /// </summary>
        public List<string> Warnings { get; set; } = new List<string>();
    }

    /// <summary>Concurrency result on context/latest and save-plan validation (SaveContract 7.1, 7.11).</summary>
    public sealed class C4ConcurrencyConflict
    {
        public string ClientETag { get; set; }
        public string ServerETag { get; set; }
        /// <summary>
        /// CheckWrite fills this with Reload, ApplyAsPatch and CreateBranchFromCurrent, in that
        /// order.
        /// </summary>
        public List<C4ConcurrencyAction> SuggestedActions { get; set; } = new List<C4ConcurrencyAction>();
    }
}
