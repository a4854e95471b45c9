using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Resolves the C4 diagrams to navigate to within a C4 diagram set.
    /// </summary>
    public sealed class C4DiagramResolver : IC4DiagramResolver
    {
        private readonly IC4DiagramService _diagramService;

        public C4DiagramResolver(IC4DiagramService diagramService)
        {
            // This fails fast at construction, so a missing service never shows up later as a null
            // reference during resolving.
            _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        }

        /// <summary>
        /// Resolves the best-matching C4 diagram for the supplied navigation criteria.
        /// Active (non-Deleted) diagrams are considered; candidates are ranked by
        /// (DiagramState Approved &gt;&gt; Draft), then Changed desc, then C4DiagramId desc.
        /// Returns null when no candidate exists.
        /// </summary>
        public async Task<C4DiagramModel?> ResolveNavigationTargetAsync(
            int c4DiagramSetId,
            C4DiagramType diagramType,
            int? scopeEntityType,
            int? scopeEntityId)
        {
            // Passing the set and type to the service narrows the fetch. The candidate filter
            // below still decides the result.
            var all = await _diagramService.GetAllAsync(
                c4DiagramSetId: c4DiagramSetId,
                diagramType: (int)diagramType).ConfigureAwait(false);

            // The type is filtered again here, so the result holds even if the service returns a
            // wider set. A null scope matches only a null scope, never 0.
            var candidates = all
                .Where(d => d.DiagramState != C4DiagramState.Deleted)
                .Where(d => d.DiagramType == diagramType)
                .Where(d => d.ScopeEntityType == scopeEntityType)
                .Where(d => d.ScopeEntityId == scopeEntityId)
                .ToList();

            return SelectPreferred(candidates);
        }

        /// <summary>
        /// Resolves the best matching existing C4 diagram for every (DiagramType, ScopeEntityType?, ScopeEntityId?)
        /// tuple present in the supplied C4 diagram set.
        /// Excludes tuples that have no active (non-Deleted) diagrams.
        /// </summary>
        public async Task<IReadOnlyList<C4DiagramModel>> ResolveNavigationTargetsAsync(int c4DiagramSetId)
        {
            var all = await _diagramService.GetAllAsync(c4DiagramSetId: c4DiagramSetId).ConfigureAwait(false);

            // Each (type, scope type, scope id) tuple yields at most one diagram. Groups whose
            // SelectPreferred result is null are dropped.
            return all
                .Where(d => d.DiagramState != C4DiagramState.Deleted)
                .GroupBy(d => (d.DiagramType, d.ScopeEntityType, d.ScopeEntityId))
                .Select(group => SelectPreferred(group.ToList()))
                .Where(d => d is not null)
                .Cast<C4DiagramModel>()
                .OrderBy(d => d.DiagramType)
                .ThenBy(d => d.ScopeEntityType ?? 0)
                .ThenBy(d => d.ScopeEntityId ?? 0)
                .ThenBy(d => d.C4DiagramId)
                .ToList();
        }

        /// <summary>
        /// Only Approved and Draft diagrams can win. A list holding only other non-Deleted states
        /// returns null, the same as an empty list.
        /// </summary>
        private static C4DiagramModel? SelectPreferred(List<C4DiagramModel> candidates)
        {
            // This early exit keeps an empty group or an empty filter result from needing both
            // queries below.
            if (candidates.Count == 0) return null;

            // An Approved diagram always beats any Draft, even a newer one. Within a state, the
            // latest Changed wins and the higher C4DiagramId breaks ties, so two diagrams with
            // equal Changed values give a stable result.
            return candidates
                .Where(d => d.DiagramState == C4DiagramState.Approved)
                .OrderByDescending(d => d.Changed)
                .ThenByDescending(d => d.C4DiagramId)
                .FirstOrDefault()
                ?? candidates
                    .Where(d => d.DiagramState == C4DiagramState.Draft)
                    .OrderByDescending(d => d.Changed)
                    .ThenByDescending(d => d.C4DiagramId)
                    .FirstOrDefault();
        }
    }
}
