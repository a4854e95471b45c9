/*
 * Saves a diagram boundary and, when the boundary's repository binding changed on a functional
 * subject boundary, copies that binding onto the nodes of other diagrams that navigate into this
 * diagram. SaveAsync opens one ambient ReadCommitted transaction scope, so the boundary update and
 * every node update commit together or not at all. ResolveZoomInSourcesAsync looks only at
 * diagrams in the same diagram set that are functional, zoomed and have the same scope entity, and
 * collects the source nodes of their navigation links into this diagram. Only the nodes that were
 * actually rewritten are returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Saves a diagram subject boundary. The boundary save and the rebinding of functional zoom-in
    /// nodes all happen in one transaction.
    /// </summary>
    public class C4BoundaryLineageManager : BaseManager
    {
        /// <summary>
        /// The repositories are either built from the connection string and user by the short
        /// constructor or passed in by the caller through the longer one.
        /// </summary>
        private readonly C4DiagramRepository _diagrams;
        private readonly C4DiagramBoundaryRepository _boundaries;
        private readonly C4DiagramNodeRepository _nodes;

        public C4BoundaryLineageManager(string connectionString, string currentUser)
            : this(connectionString, currentUser, new C4DiagramRepository(connectionString, currentUser), new C4DiagramBoundaryRepository(connectionString, currentUser), new C4DiagramNodeRepository(connectionString, currentUser))
        {
        }

        public C4BoundaryLineageManager(string connectionString, string currentUser, C4DiagramRepository diagrams, C4DiagramBoundaryRepository boundaries, C4DiagramNodeRepository nodes)
            : base(connectionString, currentUser)
        {
            _diagrams = diagrams;
            _boundaries = boundaries;
            _nodes = nodes;
        }

        /// <summary>
        /// Returns true when the diagram is functional and the boundary is a subject boundary bound to a
        /// repository entity.
        /// </summary>
        public static bool IsLineageAuthoritative(C4DiagramModel diagram, C4DiagramBoundaryModel boundary)
        {
            // Every condition must hold: an entity type of 0, or an id of 0 or less, counts as
            // unbound, so such a boundary never propagates its binding.
            return diagram.DiagramMode == C4DiagramMode.Functional && boundary.IsSubjectBoundary && boundary.RepositoryEntityType.HasValue && boundary.RepositoryEntityType.Value != 0 && boundary.RepositoryEntityId.HasValue && boundary.RepositoryEntityId.Value > 0;
        }

        /// <summary>
        /// Saves a boundary. When the binding changed and the boundary is lineage authoritative, propagates the new binding onto the functional zoom-in
        /// nodes of other zoomed functional diagrams of the same scope that navigate into this diagram.
        /// </summary>
        public async Task<IReadOnlyList<C4DiagramNodeModel>> SaveAsync(C4DiagramModel diagram, C4DiagramBoundaryModel boundary, bool bindingChanged, Guid correlationId)
        {
            var rebound = new List<C4DiagramNodeModel>();
            // Async flow is enabled so the ambient transaction stays current across the awaits
            // below; the scope is disposed at the end of the method, which rolls back unless
            // Complete was called.
            using var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = System.Transactions.TransactionManager.DefaultTimeout
            }, System.Transactions.TransactionScopeAsyncFlowOption.Enabled);

            // The boundary is always saved, whether or not any rebinding follows.
            await _boundaries.UpdateAsync(boundary, correlationId);

            if (bindingChanged && IsLineageAuthoritative(diagram, boundary))
            {
                // The null-forgiving access cannot fail here because IsLineageAuthoritative has
                // already checked HasValue and a non-zero type.
                var entityType = (C4NodeEntityType)boundary.RepositoryEntityType!.Value;

                var sourceNodes = await ResolveZoomInSourcesAsync(diagram);
                foreach (var node in sourceNodes)
                {
                    // Nodes already bound to the same type and id are skipped, so they are neither
                    // written again nor reported in the result.
                    if (node.RepositoryEntityType == entityType && node.RepositoryEntityId == boundary.RepositoryEntityId)
                        continue;
                    node.RepositoryEntityType = entityType;
                    node.RepositoryEntityId = boundary.RepositoryEntityId;
                    await _nodes.UpdateAsync(node, correlationId);
                    rebound.Add(node);
                }
            }

            // Complete is reached only when every update succeeded; an exception skips it, and
            // disposing the scope then rolls back the boundary save too.
            scope.Complete();
            return rebound;
        }

        /// <summary>
        /// Finds functional zoom-in nodes that act as source for navigation links INTO the given functional diagram. Those nodes are the
        /// candidates for binding parity with the target's subject boundary.
        /// </summary>
        private async Task<List<C4DiagramNodeModel>> ResolveZoomInSourcesAsync(C4DiagramModel diagram)
        {
            // Only diagrams in the same diagram set as the target are candidates.
            var allDiagrams = await _diagrams.GetAllAsync(c4DiagramSetId: diagram.C4DiagramSetId);
            var result = new List<C4DiagramNodeModel>();

            foreach (var other in allDiagrams)
            {
                if (other.C4DiagramId == diagram.C4DiagramId)
                    continue;
                if (other.DiagramMode != C4DiagramMode.Functional || other.DiagramState != C4DiagramState.Zoomed)
                    continue;
                if (other.ScopeEntityType != diagram.ScopeEntityType || other.ScopeEntityId != diagram.ScopeEntityId)
                    continue;

                // A null navigation result is treated as no links.
                var links = await _diagrams.ResolveNavigationAsync(other.C4DiagramId) ?? new List<C4DiagramLinkModel>();
                // Only navigation links that start at a node and end at this diagram count; the
                // set removes duplicate source node ids.
                var sourceNodeIds = links
                    .Where(link => link.TargetC4DiagramId == diagram.C4DiagramId && link.LinkType == C4DiagramLinkType.Navigation && link.SourceC4DiagramNodeId.HasValue)
                    .Select(link => link.SourceC4DiagramNodeId!.Value)
                    .ToHashSet();
                if (sourceNodeIds.Count == 0)
                    continue;

                // The diagram is loaded again by id to get its nodes; a null result adds nothing
                // for that diagram.
                var sourceDiagram = await _diagrams.GetByIdAsync(other.C4DiagramId);
                var boundaryNodes = sourceDiagram?.Nodes.Where(n => sourceNodeIds.Contains(n.C4DiagramNodeId)) ?? Array.Empty<C4DiagramNodeModel>();
                result.AddRange(boundaryNodes);
            }
            return result;
        }
    }
}
