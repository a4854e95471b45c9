/*
 * Computes, with no I/O, the link list for one open diagram: inferred targets for each bound node,
 * for each boundary with an effective binding and for the diagram itself, followed by the stored
 * links that survive de-duplication and the access checks. Resolve builds one SetIndex from the
 * input: the filtered and ordered candidate diagrams, the node bindings per diagram and an owner
 * map. Every target rule filters that index, so pills keep the index order within each rule. One
 * key set of (node, boundary, target) is shared by the inferred pass and the stored pass, so the
 * first link recorded for a key wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// The resolver behind the C4 diagram page's clickable-pills navigation, computed at read time per diagram.
    /// <para>
    /// Given the open diagram, the other diagrams of its set and the node-binding / owner facts, it infers for each
    /// node and boundary on the open diagram, and for the diagram itself, the diagrams to navigate to:
    /// </para>
    /// <list type="bullet">
    ///   <item><description>a System element → drill down to its Container diagrams, its own System diagram, and every View touching it;</description></item>
    ///   <item><description>a Container / Component element → drill down to the Component diagram whose subject it is, the owning System's Container diagrams, and every View holding it;</description></item>
    ///   <item><description>a boundary → the same targets as an element bound to the boundary's effective entity;</description></item>
    ///   <item><description>the diagram itself → zoom out to its parents and link to its siblings scoped to the same System; unscoped set-wide views link to one another.</description></item>
    /// </list>
    /// <para>
    /// The merge is additive and non-persisting: inferred links come first, a stored link with the same
    /// (from node, from boundary, target) key is dropped, and inferred rows carry <c>C4DiagramLinkId = 0</c>,
    /// <see cref="InferredGenerationKey"/> and their pill kind.
    /// </para>
    /// </summary>
    public static class C4NavigationResolver
    {
        /// <summary>Generation key of the computed (non-persisted) links; their C4DiagramLinkId is 0.</summary>
        public const string InferredGenerationKey = "runtime-inferred";

        /// <summary>
        /// Scope entity type value that IsScopedTo, DiagramTargets and IsScopeSystemBoundary treat
        /// as System scope; any other scope type counts as unscoped for navigation.
        /// </summary>
        private const int SystemScopeEntityType = 1;

        /// <summary>
        /// Compute the diagram's full link set — the computed navigation inferences followed by the visible stored
        /// links not already covered by an inference. Pure: no I/O.
        /// </summary>
        public static List<C4DiagramLinkModel> Resolve(C4NavigationInput input)
        {
            // After this check the members of input are dereferenced without further null checks.
            ArgumentNullException.ThrowIfNull(input);

            // Built once per call; the index already excludes the open diagram, so no pill ever
            // targets the diagram it sits on.
            var index = new SetIndex(input);
            var inferred = new List<C4DiagramLinkModel>();
            // Key shapes: node pills use (nodeId, null, target), boundary pills use (null,
            // boundaryId, target) and diagram pills use (null, null, target), so the same target
            // can appear once per node, once per boundary and once at diagram level.
            var keys = new HashSet<(int? nodeId, int? boundaryId, int targetDiagramId)>();

            // Node pills: the element's targets per entity type, in order.
            foreach (var node in input.Source.Nodes)
            {
                // Nodes without a repository binding get no pills; bound types other than System,
                // Container or Component fall through the switch in ElementTargets and yield
                // nothing.
                if (node.RepositoryEntityType == C4NodeEntityType.Unspecified || node.RepositoryEntityId == null) continue;
                foreach (var (target, kind) in ElementTargets(index, node.RepositoryEntityType, node.RepositoryEntityId.Value))
                {
                    Add(node.C4DiagramNodeId, null, target, kind);
                }
            }

            // Boundary pills: the targets of the boundary's effective binding.
            foreach (var boundary in input.Source.Boundaries)
            {
                // Null means the boundary has neither its own System, Container or Component
                // binding nor the shape of a scope-System boundary.
                var binding = EffectiveBoundaryBinding(input.Source, boundary);
                if (binding == null) continue;

                foreach (var (target, kind) in ElementTargets(index, binding.Value.entityType, binding.Value.entityId))
                {
                    Add(null, boundary.C4DiagramBoundaryId, target, kind);
                }
            }

            // Diagram-level pills: zoom-out parents and siblings of the open diagram itself.
            foreach (var (target, kind) in DiagramTargets(index, input.Source))
            {
                Add(null, null, target, kind);
            }

            // Inferred links first; a stored link with the same key is dropped.
            var result = new List<C4DiagramLinkModel>(inferred);
            // Stored links keep their input order and always come after every inferred link.
            foreach (var stored in input.StoredLinks)
            {
                // The key check runs before the access check, so a stored link matching an
                // inferred key is dropped even when its own visibility would have allowed it.
                if (keys.Contains((stored.SourceC4DiagramNodeId, stored.SourceC4DiagramBoundaryId, stored.TargetC4DiagramId))) continue;
                if (!IsManualLinkVisible(input, stored)) continue;
                result.Add(ManualLink(stored));
            }
            return result;

            // Local function sharing keys and inferred with the loops above; the first pill kind
            // recorded for a key is the one kept.
            void Add(int? nodeId, int? boundaryId, C4DiagramModel target, C4NavigationPillKind kind)
            {
                // HashSet.Add returns false for a key already present, so a repeated (node,
                // boundary, target) adds nothing.
                if (keys.Add((nodeId, boundaryId, target.C4DiagramId)))
                {
                    inferred.Add(InferredLink(input.Source, nodeId, boundaryId, target, kind));
                }
            }
        }

        /// <summary>Targets of an element pill (see the class docs for the per-type rules).</summary>
        private static IEnumerable<(C4DiagramModel target, C4NavigationPillKind kind)> ElementTargets(SetIndex index, C4NodeEntityType entityType, int entityId)
        {
            // Only System, Container and Component produce targets; any other entity type yields
            // an empty sequence.
            switch (entityType)
            {
                case C4NodeEntityType.System:
                    // Drill down to its Container diagrams; its own System diagram; every View touching it.
                    foreach (var container in index.Targets(C4DiagramType.Container, d => IsScopedTo(d, entityId))) yield return (container, C4NavigationPillKind.DrillDown);
                    // Marked Relationship rather than DrillDown, so LinkTypeOf compares the
                    // abstraction levels of the open diagram and the target to pick the link type.
                    foreach (var system in index.Targets(C4DiagramType.System, d => IsScopedTo(d, entityId))) yield return (system, C4NavigationPillKind.Relationship);
                    // A View qualifies when it binds the System itself or any Container or
                    // Component whose owner fact names this System.
                    foreach (var view in index.Targets(C4DiagramType.View, d => index.Touches(d, entityId))) yield return (view, C4NavigationPillKind.RelatedDiagrams);
                    break;

                case C4NodeEntityType.Container:
                case C4NodeEntityType.Component:
                    // Drill down to the Component diagram(s) whose subject is the entity itself.
                    foreach (var own in index.Targets(C4DiagramType.Component, d => d.SubjectEntityType == entityType && d.SubjectEntityId == entityId)) yield return (own, C4NavigationPillKind.DrillDown);

                    // The owning System's Container diagrams — no owner fact = no System-level pills.
                    var owner = index.OwnerOf(entityType, entityId);
                    // Without an owner fact for this entity, only the Component-diagram and View
                    // pills can appear.
                    if (owner != null)
                    {
                        var ownerSystemId = owner.Value;
                        foreach (var container in index.Targets(C4DiagramType.Container, d => IsScopedTo(d, ownerSystemId))) yield return (container, C4NavigationPillKind.OwnerNavigation);
                    }

                    // Views whose nodes hold a binding for the same entity.
                    foreach (var view in index.Targets(C4DiagramType.View, d => index.Holds(d, entityType, entityId))) yield return (view, C4NavigationPillKind.RelatedDiagrams);
                    break;
            }
        }

        /// <summary>Diagram-level targets: zoom-out parents (kind 5) then siblings (kind 6).</summary>
        private static IEnumerable<(C4DiagramModel target, C4NavigationPillKind kind)> DiagramTargets(SetIndex index, C4DiagramModel source)
        {
            // Only a System scope with an id counts; a diagram with another scope type takes the
            // unscoped branch below.
            var scopedSystemId = source.ScopeEntityType == SystemScopeEntityType ? source.ScopeEntityId : null;
            // For unscoped Enterprise, View and Deployment diagrams, every set-wide view becomes a
            // sibling; unscoped diagrams of other types get no diagram-level pills.
            if (scopedSystemId == null)
            {
                // Unscoped: the set-wide views are siblings of one another.
                return source.DiagramType is C4DiagramType.Enterprise or C4DiagramType.View or C4DiagramType.Deployment
                    ? Siblings(index.Targets(IsSetWideView))
                    : Array.Empty<(C4DiagramModel, C4NavigationPillKind)>();
            }

            var s = scopedSystemId.Value;
            // Enterprise parents are found through node bindings (Holds), not through scope,
            // because set-wide diagrams are not System-scoped.
            IEnumerable<C4DiagramModel> EnterpriseParents() => index.Targets(C4DiagramType.Enterprise, d => index.Holds(d, C4NodeEntityType.System, s)); // the Enterprise diagram(s) holding the System as a node
            IEnumerable<C4DiagramModel> Scoped(C4DiagramType type) => index.Targets(type, d => IsScopedTo(d, s));
            IEnumerable<C4DiagramModel> Touching() => index.Targets(C4DiagramType.View, d => index.Touches(d, s));

            switch (source.DiagramType)
            {
                case C4DiagramType.System:
                    // Order here is the pill order: Enterprise parents first, then the System's
                    // Container diagrams, then Views touching the System, then its Deployment
                    // diagrams.
                    return ZoomOut(EnterpriseParents()).Concat(Siblings(Scoped(C4DiagramType.Container).Concat(Touching()).Concat(Scoped(C4DiagramType.Deployment))));

                case C4DiagramType.Container:
                    var systemDiagrams = Scoped(C4DiagramType.System).ToList();
                    // System diagrams of the same System take precedence as zoom-out parents;
                    // Enterprise parents are used only when none exist. Example: with no readable
                    // System diagram scoped to System 7, a Container diagram scoped to 7 zooms out
                    // to the Enterprise diagrams that bind System 7.
                    return ZoomOut(systemDiagrams.Count > 0 ? systemDiagrams : EnterpriseParents()).Concat(Siblings(Scoped(C4DiagramType.Deployment).Concat(Touching())));

                case C4DiagramType.Component:
                    // Both subject fields must be set; otherwise the Component diagram gets no
                    // View siblings, only its zoom-out parents.
                    var subjectViews = source.SubjectEntityType is { } subjectType && source.SubjectEntityId is { } subjectId
                        ? index.Targets(C4DiagramType.View, d => index.Holds(d, subjectType, subjectId))
                        : Array.Empty<C4DiagramModel>();
                    // Zooms out to the Container diagrams scoped to the same System as the
                    // Component diagram.
                    return ZoomOut(Scoped(C4DiagramType.Container)).Concat(Siblings(subjectViews));

                case C4DiagramType.View:
                    // A scoped View has no zoom-out pill; its System, Container and other
                    // same-System View diagrams are all siblings.
                    return Siblings(Scoped(C4DiagramType.System).Concat(Scoped(C4DiagramType.Container)).Concat(Scoped(C4DiagramType.View)));

                case C4DiagramType.Deployment:
                    // Touching adds Views linked by binding; Views scoped to the same System but
                    // binding nothing relevant are not included here.
                    return Siblings(Scoped(C4DiagramType.System).Concat(Scoped(C4DiagramType.Container)).Concat(Touching()));

                // Every remaining case, including a System-scoped Enterprise diagram, yields no
                // diagram-level pills.
                default:
                    return Array.Empty<(C4DiagramModel, C4NavigationPillKind)>();
            }
        }

        /// <summary>
        /// NavigationUp pills map to the ZoomOut link type in LinkTypeOf.
        /// </summary>
        private static IEnumerable<(C4DiagramModel target, C4NavigationPillKind kind)> ZoomOut(IEnumerable<C4DiagramModel> targets) => targets.Select(target => (target, C4NavigationPillKind.NavigationUp));

        /// <summary>
        /// Navigation pills fall to the default branch of LinkTypeOf and become Peer links.
        /// </summary>
        private static IEnumerable<(C4DiagramModel target, C4NavigationPillKind kind)> Siblings(IEnumerable<C4DiagramModel> targets) => targets.Select(target => (target, C4NavigationPillKind.Navigation));

        /// <summary>
        /// An Enterprise diagram is set-wide whatever its scope, while a View or Deployment diagram
        /// is set-wide only when HasScope is false; the is-pattern binds before &amp;&amp;.
        /// </summary>
        private static bool IsSetWideView(C4DiagramModel diagram) => diagram.DiagramType == C4DiagramType.Enterprise || (diagram.DiagramType is C4DiagramType.View or C4DiagramType.Deployment && !HasScope(diagram));

        /// <summary>
        /// A null or non-positive scope type fails the pattern, so a diagram with only a scope id
        /// still counts as unscoped.
        /// </summary>
        private static bool HasScope(C4DiagramModel diagram) => diagram.ScopeEntityType is > 0 && diagram.ScopeEntityId != null;

        private static bool IsScopedTo(C4DiagramModel diagram, int systemId) => diagram.ScopeEntityType == SystemScopeEntityType && diagram.ScopeEntityId == systemId;

        /// <summary>Stored-link access: the target's set must be readable, and the target's state decides which set must be modifiable.</summary>
        private static bool IsManualLinkVisible(C4NavigationInput input, C4DiagramLinkModel stored)
        {
            // When the target is absent from StoredLinkTargets, TryGetValue leaves target null,
            // which selects the source-set rule below.
            input.StoredLinkTargets.TryGetValue(stored.TargetC4DiagramId, out var target);
            // A target whose set the user cannot read is hidden before any state-based rule
            // applies.
            if (target != null && !input.Access.CanReadSet(target.C4DiagramSetId)) return false;
            // Unknown and Locked targets need modify rights on the open diagram's set; Published
            // targets need only the read check above; any other state needs modify rights on the
            // target's own set. Example: a Pending target in a set the user can read but not
            // modify is hidden.
            return target == null
                ? input.Access.CanModifySet(input.Source.C4DiagramSetId)
                : target.DiagramState switch
                  {
                      C4DiagramState.Locked => input.Access.CanModifySet(input.Source.C4DiagramSetId),
                      C4DiagramState.Published => true,
                      _ => input.Access.CanModifySet(target.C4DiagramSetId),
                  };
        }

        /// <summary>
        /// Source node and boundary names stay unset on inferred rows; the id of 0 and
        /// IsAutoCreated = true separate them from stored rows.
        /// </summary>
        private static C4DiagramLinkModel InferredLink(C4DiagramModel source, int? nodeId, int? boundaryId, C4DiagramModel target, C4NavigationPillKind kind)
            => new()
               {
                   C4DiagramLinkId = 0,
                   SourceC4DiagramId = source.C4DiagramId,
                   SourceC4DiagramNodeId = nodeId,
                   SourceC4DiagramBoundaryId = boundaryId,
                   TargetC4DiagramId = target.C4DiagramId,
                   TargetDiagramName = target.Name,
                   TargetDiagramSetId = target.C4DiagramSetId,
                   LinkType = LinkTypeOf(kind, source, target),
                   IsAutoCreated = true,
                   GenerationKey = InferredGenerationKey,
                   PillKind = kind,
               };

        /// <summary>
        /// Copies the stored row field by field, but forces IsAutoCreated to false and PillKind to
        /// Unspecified whatever the stored values were.
        /// </summary>
        private static C4DiagramLinkModel ManualLink(C4DiagramLinkModel stored)
            => new()
               {
                   C4DiagramLinkId = stored.C4DiagramLinkId,
                   SourceC4DiagramId = stored.SourceC4DiagramId,
                   SourceC4DiagramNodeId = stored.SourceC4DiagramNodeId,
                   SourceC4DiagramBoundaryId = stored.SourceC4DiagramBoundaryId,
                   SourceNodeName = stored.SourceNodeName,
                   SourceBoundaryName = stored.SourceBoundaryName,
                   TargetC4DiagramId = stored.TargetC4DiagramId,
                   TargetDiagramName = stored.TargetDiagramName,
                   TargetDiagramSetId = stored.TargetDiagramSetId,
                   LinkType = stored.LinkType,
                   IsAutoCreated = false,
                   GenerationKey = stored.GenerationKey,
                   PillKind = C4NavigationPillKind.Unspecified, // stored links have no inferred pill semantics
               };

        /// <summary>
        /// Maps a pill kind and its endpoints to the link type: drill-down pills are Drill-down, zoom-out pills are
        /// Zoom-out; System and owner pills compare the endpoints' abstraction levels (down ⇒ Drill-down,
        /// up ⇒ Zoom-out, same ⇒ Peer); every other pill is Peer.
        /// </summary>
        public static C4DiagramLinkType LinkTypeOf(C4NavigationPillKind kind, C4DiagramModel source, C4DiagramModel target)
        {
            switch (kind)
            {
                case C4NavigationPillKind.DrillDown: return C4DiagramLinkType.DrillDown;
                case C4NavigationPillKind.NavigationUp: return C4DiagramLinkType.ZoomOut;
                case C4NavigationPillKind.Relationship:
                case C4NavigationPillKind.OwnerNavigation:
                    // Only these two kinds depend on the endpoints; a higher target level means
                    // drill-down, a lower one zoom-out, and equal levels give Peer, as when a
                    // System-diagram pill sits on another System diagram.
                    var sourceLevel = C4LinkCandidateService.GetAbstractionLevel(source.DiagramType);
                    var targetLevel = C4LinkCandidateService.GetAbstractionLevel(target.DiagramType);
                    return targetLevel > sourceLevel ? C4DiagramLinkType.DrillDown
                         : targetLevel < sourceLevel ? C4DiagramLinkType.ZoomOut
                         : C4DiagramLinkType.Peer;
                default:
                    return C4DiagramLinkType.Peer;
            }
        }

        /// <summary>
        /// A boundary's effective repository binding: its own binding when set to a System / Container /
        /// Component, else a "System boundary" (alias <c>sys_{scope id}</c>, display name == the diagram's scope
        /// entity name, or the generated boundary key) on a System-scoped diagram resolves to <c>(System, scope id)</c>.
        /// </summary>
        public static (C4NodeEntityType entityType, int entityId)? EffectiveBoundaryBinding(C4DiagramModel diagram, C4DiagramBoundaryModel boundary)
        {
            ArgumentNullException.ThrowIfNull(diagram);
            ArgumentNullException.ThrowIfNull(boundary);

            // The boundary's own binding counts only when both type and id are set and the cast
            // value is System, Container or Component; any other stored type falls through to the
            // scope check.
            if (boundary.RepositoryEntityType is { } boundaryType && boundary.RepositoryEntityId is { } boundaryId && (C4NodeEntityType)boundaryType is C4NodeEntityType.System or C4NodeEntityType.Container or C4NodeEntityType.Component)
            {
                return ((C4NodeEntityType)boundaryType, boundaryId);
            }

            // IsScopeSystemBoundary returns true only when ScopeEntityId is non-null, so the
            // forced Value is present on that path.
            return IsScopeSystemBoundary(diagram, boundary) ? (C4NodeEntityType.System, diagram.ScopeEntityId!.Value) : null;
        }

        public static bool IsScopeSystemBoundary(C4DiagramModel diagram, C4DiagramBoundaryModel boundary)
        {
            // Only diagrams with a System scope and a scope id can have a scope-System boundary.
            if (diagram.ScopeEntityType != SystemScopeEntityType || diagram.ScopeEntityId == null) return false;
            // The boundary must have BoundaryType 2 and no domain, and it must be top-level (no
            // parent boundary).
            if (boundary.BoundaryType != 2 || boundary.DomainId is not null || boundary.ParentC4DiagramBoundaryId is not null) return false;

            // Any one of the three matches below is enough, and each ignores case: for scope id 42
            // the alias "SYS_42" matches.
            if (string.Equals(boundary.Alias, $"sys_{diagram.ScopeEntityId.Value}", StringComparison.OrdinalIgnoreCase)) return true;
            var scopeName = diagram.ScopeEntityName?.Trim();
            // Both names are trimmed before comparing; a blank scope name skips this test instead
            // of matching an empty display name.
            if (!string.IsNullOrWhiteSpace(scopeName) && string.Equals(boundary.DisplayName?.Trim(), scopeName, StringComparison.OrdinalIgnoreCase)) return true;
            // The key is built from the set id and the scope id; for set 3 and scope 42 it is
            // "gen:boundary:l2:3:42".
            return string.Equals(boundary.GenerationKey, $"gen:boundary:l2:{diagram.C4DiagramSetId}:{diagram.ScopeEntityId.Value}", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A node pill is shown iff it would resolve — a repository binding of an entity type the user can see.</summary>
        public static bool CanViewRepositoryItem(C4DiagramNodeModel node, C4NavigationAccess access)
            => node.RepositoryEntityType != C4NodeEntityType.Unspecified && node.RepositoryEntityId != null && access.CanViewEntityType(node.RepositoryEntityType);

        /// <summary>A boundary pill is shown iff it is a Domain boundary the user may view, or resolves to a binding whose entity type the user may view.</summary>
        public static bool CanViewRepositoryItem(C4DiagramModel diagram, C4DiagramBoundaryModel boundary, C4NavigationAccess access)
        {
            // Domain boundaries depend only on CanViewDomains, even when they also carry a
            // repository binding.
            if (boundary.DomainId != null) return access.CanViewDomains;
            // Uses the same binding rule as Resolve, so a pill is shown only for a boundary that
            // can actually produce targets.
            var binding = EffectiveBoundaryBinding(diagram, boundary);
            return binding != null && access.CanViewEntityType(binding.Value.entityType);
        }

        /// <summary>
        /// The set view resolution runs over: the other diagrams of the open diagram's set that are readable in
        /// their state (Published; editors add Pending), with the node bindings per diagram and the owning System
        /// per Container / Component so the per-element lookups stay linear.
        /// </summary>
        private sealed class SetIndex
        {
            /// <summary>
            /// Candidate targets in their fixed order; every Targets query keeps this order, which
            /// decides pill order within a rule.
            /// </summary>
            private readonly List<C4DiagramModel> _targets;

            /// <summary>
            /// Node bindings per diagram id; the HashSet collapses repeated bindings of the same
            /// entity on one diagram.
            /// </summary>
            private readonly Dictionary<int, HashSet<(C4NodeEntityType entityType, int entityId)>> _bindingsByDiagram = new();
            /// <summary>
            /// Owning System id per Container or Component; entities with no entry give null from
            /// OwnerOf.
            /// </summary>
            private readonly Dictionary<(C4NodeEntityType entityType, int entityId), int> _owners = new();

            public SetIndex(C4NavigationInput input)
            {
                var source = input.Source;
                // Modify rights on the open diagram's set decide whether Pending diagrams become
                // candidates; other states are never included.
                var editor = input.Access.CanModifySet(source.C4DiagramSetId);
                // Deterministic order: Published before Pending, then name, then id.
                _targets = input.SetDiagrams
                               .Where(d => d.C4DiagramId != source.C4DiagramId && d.C4DiagramSetId == source.C4DiagramSetId && (d.DiagramState == C4DiagramState.Published || (editor && d.DiagramState == C4DiagramState.Pending)))
                               .GroupBy(d => d.C4DiagramId).Select(g => g.First())
                               .OrderBy(d => d.DiagramState == C4DiagramState.Published ? 0 : 1)
                               .ThenBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                               .ThenBy(d => d.C4DiagramId)
                               .ToList();

                foreach (var fact in input.Facts.NodeBindings)
                {
                    // Creates the binding set the first time a diagram id appears, then reuses it
                    // for later facts on that diagram.
                    if (!_bindingsByDiagram.TryGetValue(fact.C4DiagramId, out var set)) _bindingsByDiagram[fact.C4DiagramId] = set = new();
                    set.Add((fact.RepositoryEntityType, fact.RepositoryEntityId));
                }

                foreach (var fact in input.Facts.Owners)
                {
                    // Indexer assignment, so when several owner facts name the same entity, the
                    // last one wins.
                    _owners[(fact.EntityType, fact.EntityId)] = fact.SystemId;
                }
            }

            /// <summary>
            /// Applies the predicate to every candidate regardless of type; used for the set-wide
            /// sibling list.
            /// </summary>
            public IEnumerable<C4DiagramModel> Targets(Func<C4DiagramModel, bool> predicate) => _targets.Where(predicate);

            /// <summary>
            /// The type filter runs first, so the predicate only sees diagrams of the requested
            /// type.
            /// </summary>
            public IEnumerable<C4DiagramModel> Targets(C4DiagramType type, Func<C4DiagramModel, bool> predicate) => _targets.Where(d => d.DiagramType == type && predicate(d));

            /// <summary>
            /// TryGetValue avoids a throw for entities with no owner fact and returns null instead.
            /// </summary>
            public int? OwnerOf(C4NodeEntityType entityType, int entityId) => _owners.TryGetValue((entityType, entityId), out var id) ? id : null;

            /// <summary>
            /// A diagram with no binding facts holds nothing, so Holds returns false for it.
            /// </summary>
            public bool Holds(C4DiagramModel diagram, C4NodeEntityType entityType, int entityId)
                => _bindingsByDiagram.TryGetValue(diagram.C4DiagramId, out var set) && set.Contains((entityType, entityId));

            /// <summary>True when the diagram holds the System itself or a bound Container / Component the System owns.</summary>
            public bool Touches(C4DiagramModel diagram, int systemId)
                => _bindingsByDiagram.TryGetValue(diagram.C4DiagramId, out var set) && set.Any(b => b.entityType == C4NodeEntityType.System && b.entityId == systemId || (b.entityType is C4NodeEntityType.Container or C4NodeEntityType.Component && OwnerOf(b.entityType, b.entityId) == systemId));
        }
    }
}
