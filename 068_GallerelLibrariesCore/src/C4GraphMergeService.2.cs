/*
 * Compares two versions of a diagram graph by id and reports which nodes were added, modified or
 * retained and where the two versions disagree. Merge indexes nodes and connectors through
 * IndexById and records one change per node id. It then runs three independent conflict checks
 * over ids present in both versions: a differing repository entity, re-targeted connector
 * endpoints and a changed node boundary. Neither input is modified; the result only lists changes
 * and conflicts, each conflict tagged Unresolved or SourceWins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Structural three-way merge for a C4 diagram graph (reconcile-contract section 9). Pure computation:
    /// independent entity changes merge, conflicting changes are listed for user resolution, unknown
    /// owners are preserved (section 12). Retained entities keep their server/current id and position
    /// (SaveContract 7.6). Never silently applies a conflicting change.
    /// </summary>
    public sealed class C4GraphMergeService : IC4GraphMergeService
    {
        public C4MergeResult Merge(C4DiagramModel source, C4DiagramModel target)
        {
            var result = new C4MergeResult();
            // Either graph may be null and is then treated as empty. IndexById drops id 0 and
            // every repeat of an id after the first, so those entries take part in no change or
            // conflict.
            var sourceNodes = IndexById(source?.Nodes, n => n.C4DiagramNodeId);
            var targetNodes = IndexById(target?.Nodes, n => n.C4DiagramNodeId);

            foreach (var id in targetNodes.Keys)
            {
                var sourceNode = sourceNodes.TryGetValue(id, out var s) ? s : null;
                // Every id present in both graphs is labelled Modified whether or not any field
                // differs. Ids found only in target are labelled Added.
                result.Changes.Add(new C4MergeChange
                {
                    EntityKind = C4MergeEntityKind.Node,
                    EntityId = id,
                    Change = sourceNode == null ? C4MergeChangeType.Added : C4MergeChangeType.Modified
                });
            }
            foreach (var id in sourceNodes.Keys.Where(id => !targetNodes.ContainsKey(id)))
            {
                // Ids found only in source are labelled Retained, so the change count equals the
                // number of distinct non-zero node ids across both graphs.
                result.Changes.Add(new C4MergeChange { EntityKind = C4MergeEntityKind.Node, EntityId = id, Change = C4MergeChangeType.Retained });
            }

            // Conflict: an element exists in both but has drifted to a different repository entity.
            foreach (var id in targetNodes.Keys.Where(sourceNodes.ContainsKey))
            {
                var s = sourceNodes[id];
                var t = targetNodes[id];
                // Only a clash between two non-null repository ids counts, so setting or clearing
                // the id on one side is not a conflict. This is the only conflict left Unresolved.
                if (s.RepositoryEntityId != null && t.RepositoryEntityId != null && s.RepositoryEntityId != t.RepositoryEntityId)
                {
                    result.Conflicts.Add(new C4MergeConflict
                    {
                        Type = C4MergeConflictType.ModifyModify,
                        EntityKind = C4MergeEntityKind.Node,
                        EntityId = id,
                        Message = $"Node {id} was changed in both the target and the source to different repository entities.",
                        Resolution = C4MergeResolution.Unresolved
                    });
                }
            }

            // Edge endpoint drift (rule 15) surfaces the per-edge "re-target" indicator (SaveContract 6.5).
            var sourceEdges = IndexById(source?.Connectors, c => c.C4DiagramConnectorId);
            var targetEdges = IndexById(target?.Connectors, c => c.C4DiagramConnectorId);
            foreach (var id in targetEdges.Keys)
            {
                // The target lookup cannot fail because the loop runs over target keys. Only
                // connectors present in both graphs are compared, and a change to either endpoint
                // adds one conflict.
                if (sourceEdges.TryGetValue(id, out var se) && targetEdges.TryGetValue(id, out var te)
                    && (se.SourceC4DiagramNodeId != te.SourceC4DiagramNodeId || se.TargetC4DiagramNodeId != te.TargetC4DiagramNodeId))
                {
                    result.Conflicts.Add(new C4MergeConflict
                    {
                        Type = C4MergeConflictType.EdgeRetarget,
                        EntityKind = C4MergeEntityKind.Edge,
                        EntityId = id,
                        Message = $"Edge {id} endpoints were re-targeted in the source.",
                        Resolution = C4MergeResolution.SourceWins
                    });
                }
            }

            // Parent-boundary rehome discrepancy (container vs component view must stay consistent, rule 7).
            var sourceBoundaryByNode = sourceNodes.ToDictionary(kv => kv.Key, kv => kv.Value.C4DiagramBoundaryId);
            var targetBoundaryByNode = targetNodes.ToDictionary(kv => kv.Key, kv => kv.Value.C4DiagramBoundaryId);
            foreach (var id in targetBoundaryByNode.Keys)
            {
                // Boundary ids are compared as nullable ints, so null and 0 count as different,
                // and moving a node into or out of a boundary raises ParentRehome. A single node
                // can get both this conflict and a ModifyModify conflict.
                if (sourceBoundaryByNode.TryGetValue(id, out var sb) && targetBoundaryByNode[id] != sb)
                {
                    result.Conflicts.Add(new C4MergeConflict
                    {
                        Type = C4MergeConflictType.ParentRehome,
                        EntityKind = C4MergeEntityKind.Node,
                        EntityId = id,
                        Message = $"Node {id} was rehomed in the source (parent boundary discrepancy resolution).",
                        Resolution = C4MergeResolution.SourceWins
                    });
                }
            }

            if (result.Conflicts.Count > 0)
            {
                StaticApplicationLogger.Logger.LogWarning(
                   "C4 graph merge found '{conflictCount}' conflicts after comparing '{changeCount}' entities.",
                   result.Conflicts.Count, result.Changes.Count);
            }
            else
            {
                StaticApplicationLogger.Logger.LogDebug(
                   "C4 graph merge completed without conflicts after comparing '{changeCount}' entities.", result.Changes.Count);
            }

            return result;
        }

        private static Dictionary<int, T> IndexById<T>(List<T> items, Func<T, int> getId)
        {
            var dict = new Dictionary<int, T>();
            foreach (var item in items ?? new List<T>())
            {
                var id = getId(item);
                // Id 0 is never indexed, and for a repeated id the first item wins.
                if (id != 0 && !dict.ContainsKey(id))
                {
                    dict.Add(id, item);
                }
            }
            return dict;
        }
    }
}
