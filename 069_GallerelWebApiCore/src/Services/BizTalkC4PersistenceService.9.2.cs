/*
 * Part of a service that turns BizTalk topology graphs into C4 diagram data. Runtime-flow edges
 * are grouped into buckets keyed by order, endpoints and message type; counts are summed, the
 * observed time window is widened, and each bucket becomes one edge. When only runtime evidence
 * exists, synthetic edges are used instead. Other methods map node types to C4 element kinds, sort
 * and validate the input graphs, build the diagram-set description and choose which diagram types
 * to persist. A node's monitoring resource is found by querying the resource manager within the
 * node's monitoring agent and keeping the best-scoring match.
 */
using System.Globalization;
using System.Text.Json;

using Microsoft.AspNetCore.Hosting;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Contracts.LogRestApi.Dev;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.ApiControllers.Models;

namespace Gallerel.WebAPICore.Services
{
   public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
   {
      /// <summary>
      /// Returns the aggregated runtime edges together with top-level skip reasons; per-bucket
      /// degradation notes are kept on each bucket rather than in that list.
      /// </summary>
      private DynamicRuntimeEdgeSelectionResult AggregateDynamicRuntimeEdges(
         BizTalkTopologyGraphDto topology)
      {
         // ToDictionary throws if two node IDs differ only by case, because keys are compared
         // case-insensitively.
         var nodeById = topology.Nodes.ToDictionary(
            node => node.Id,
            StringComparer.OrdinalIgnoreCase);

         // Only runtime-flow edges whose source and target both exist as nodes are kept.
         var edges = topology.Edges
            .Where(edge => string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase))
            .Where(edge => nodeById.ContainsKey(edge.SourceId) && nodeById.ContainsKey(edge.TargetId))
            .ToList();

         // When no real runtime edges survive but runtime evidence exists, synthetic edges are
         // used. They did not pass the endpoint filter above, so the loop below still checks their
         // endpoints.
         if (edges.Count == 0 && HasRuntimeEvidence(topology))
         {
            edges = BuildSyntheticRuntimeEdges(topology);
         }

         if (edges.Count == 0)
         {
            return new DynamicRuntimeEdgeSelectionResult(
               new List<BizTalkTopologyEdgeDto>(),
               new List<string>());
         }

         var skipReasons = new List<string>();
         var buckets = new Dictionary<string, DynamicRuntimeEdgeAccumulator>(StringComparer.OrdinalIgnoreCase);

         foreach (var edge in edges)
         {
            if (!nodeById.TryGetValue(edge.SourceId, out var sourceNode) ||
                !nodeById.TryGetValue(edge.TargetId, out var targetNode))
            {
               skipReasons.Add(string.Create(
                  CultureInfo.InvariantCulture,
                  $"Skipped runtime step {edge.SourceId}->{edge.TargetId}: source or target node was missing."));
               continue;
            }

            // An order of 90 or higher is reported in skipReasons and dropped, so it never forms a
            // bucket.
            var order = GetDynamicEdgeOrder(edge, nodeById);
            if (order >= 90)
            {
               skipReasons.Add(string.Create(
                  CultureInfo.InvariantCulture,
                  $"Skipped runtime step {sourceNode.Label}->{targetNode.Label}: unsupported participant path."));
               continue;
            }

            var (messageTypeUrn, messageTypeKey, messageTypeCount) = ResolveRuntimeMessageType(
               edge,
               sourceNode,
               targetNode);

            // Example: order 10, source "rp1", target "orch1" and URN "urn:a#Order" give the key
            // "10|rp1|orch1|urn:a#Order". The dictionary ignores case, so edges differing only in
            // casing merge, and a null URN joins as an empty segment.
            var bucketKey = string.Join(
               "|",
               order.ToString(CultureInfo.InvariantCulture),
               edge.SourceId,
               edge.TargetId,
               messageTypeUrn);

            if (!buckets.TryGetValue(bucketKey, out var bucket))
            {
               // Transport, label, technology and message-type fields come only from the first
               // edge that creates the bucket; later edges in the same bucket add to the counts
               // but never change these fields. MessageTypeCount starts at 0 and is summed below.
               bucket = new DynamicRuntimeEdgeAccumulator(
                  sourceId: edge.SourceId,
                  targetId: edge.TargetId,
                  edgeType: edge.EdgeType,
                  order: order,
                  transportType: BizTalkTopologyLabelHelper.FirstNonBlank(
                     edge.Properties?.GetValueOrDefault(RuntimeFlowActionPropertyKey),
                     BizTalkTopologyLabelHelper.GetFirstLabelSegment(edge.Label),
                     edge.EdgeType),
                  label: BizTalkTopologyLabelHelper.FirstNonBlank(
                     edge.Properties?.GetValueOrDefault(RuntimeFlowSegmentPropertyKey),
                     "Observed"),
                  technology: BizTalkTopologyLabelHelper.FirstNonBlank(
                     edge.Properties?.GetValueOrDefault(RuntimeFlowTechnologyPropertyKey),
                     edge.Technology,
                     targetNode.Technology),
                  messageTypeUrn: messageTypeUrn,
                  messageTypeKey: messageTypeKey,
                  messageTypeCount: 0);
               buckets.Add(bucketKey, bucket);
            }

            // Each metric is read per edge by ReadLongMetric from a property key plus a label
            // marker, and summed into the bucket. For example, two edges reading 3 and 4 instances
            // give InstanceCount 7.
            bucket.InstanceCount += BizTalkTopologyLabelHelper.ReadLongMetric(
               edge.Label,
               edge.Properties,
               RuntimeFlowInstanceCountPropertyKey,
               "instance(s)");
            bucket.CompletedCount += BizTalkTopologyLabelHelper.ReadLongMetric(
               edge.Label,
               edge.Properties,
               RuntimeFlowCompletedCountPropertyKey,
               "completed");
            bucket.FailedCount += BizTalkTopologyLabelHelper.ReadLongMetric(
               edge.Label,
               edge.Properties,
               RuntimeFlowFailedCountPropertyKey,
               "failed/terminated");
            bucket.ObservedCount += BizTalkTopologyLabelHelper.ReadLongMetric(
               edge.Label,
               edge.Properties,
               RuntimeFlowObservedCountPropertyKey,
               "logpoint(s)");
            bucket.MessageTypeCount += messageTypeCount;

            var (firstSeen, lastSeen, collectionQualityNote) = ResolveRuntimeWindow(
               edge,
               sourceNode,
               targetNode);

            // Each edge can only widen the bucket's window, through Min for FirstSeen and Max for
            // LastSeen.
            bucket.FirstSeen = BizTalkTopologyLabelHelper.Min(bucket.FirstSeen, firstSeen);
            bucket.LastSeen = BizTalkTopologyLabelHelper.Max(bucket.LastSeen, lastSeen);

            // An explicit skip-reason property takes precedence over the collection-quality note
            // from ResolveRuntimeWindow; blank results are not recorded.
            var degradedSkipReason = BizTalkTopologyLabelHelper.FirstNonBlank(
               edge.Properties?.GetValueOrDefault(RuntimeFlowSkipReasonPropertyKey),
               collectionQualityNote);

            if (!string.IsNullOrWhiteSpace(degradedSkipReason))
            {
               bucket.SkipReasons.Add(degradedSkipReason);
            }
         }

         // The sort makes output order stable: step order first, then source, target and
         // message-type key, all ignoring case. Each bucket becomes exactly one edge.
         var dynamicEdges = buckets.Values
            .OrderBy(bucket => bucket.Order)
            .ThenBy(bucket => bucket.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.MessageTypeKey, StringComparer.OrdinalIgnoreCase)
            .Select(BuildRuntimeFlowEdge)
            .ToList();

         // Buckets can be empty here when every edge was skipped; the synthetic fallback then
         // applies, and the skip reasons collected so far are still returned.
         if (dynamicEdges.Count == 0 && HasRuntimeEvidence(topology))
         {
            dynamicEdges = BuildSyntheticRuntimeEdges(topology);
         }

         return new DynamicRuntimeEdgeSelectionResult(dynamicEdges, skipReasons);
      }

      /// <summary>
      /// Unlisted node types fall to Container, so only applications, external systems, external
      /// endpoints and the two instance kinds differ from the default.
      /// </summary>
      private static C4ElementKind MapNodeTypeToComponentElement(string nodeType)
      {
         return nodeType switch
         {
            "Application" or "ReferencedApplication" => C4ElementKind.SoftwareSystem,
            "ExternalSystem" => C4ElementKind.ExternalSoftwareSystem,
            "ExternalEndpoint" => C4ElementKind.ExternalContainer,
            "ReceivePort" or "ReceiveLocation" => C4ElementKind.Container,
            "SendPort" => C4ElementKind.Container,
            "SendPortGroup" => C4ElementKind.ContainerInstance,
            "Orchestration" => C4ElementKind.Container,
            "Pipeline" or "Map" or "Schema" => C4ElementKind.Container,
            "MessageType" => C4ElementKind.Container,
            "MessageBox" => C4ElementKind.ContainerInstance,
            _ => C4ElementKind.Container,
         };
      }

      /// <summary>
      /// Unlike the component mapping, ReferencedApplication is external here, and most other types
      /// become Component.
      /// </summary>
      private static C4ElementKind MapNodeTypeToDynamicElement(string nodeType)
      {
         return nodeType switch
         {
            "Application" => C4ElementKind.SoftwareSystem,
            "ReferencedApplication" => C4ElementKind.ExternalSoftwareSystem,
            // BizTalk External System = an SFTP/email/any adapter server, seen from our diagrams. Render it
            // like a referenced external application.
            "ExternalSystem" => C4ElementKind.ExternalSoftwareSystem,
            "ExternalEndpoint" => C4ElementKind.ExternalComponent,
            "SendPortGroup" or "MessageBox" => C4ElementKind.ComponentInstance,
            _ => C4ElementKind.Component,
         };
      }

      /// <summary>
      /// Sorting by application name, ignoring case, gives later steps a stable order. A null list
      /// throws ArgumentNullException and an empty list throws ArgumentException.
      /// </summary>
      private static IReadOnlyList<BizTalkTopologyGraphDto> NormalizeTopologies(
         IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
      {
         ArgumentNullException.ThrowIfNull(topologyGraphs);

         var normalized = topologyGraphs
            .OrderBy(topology => topology.ApplicationName, StringComparer.OrdinalIgnoreCase)
            .ToList();

         if (normalized.Count == 0)
         {
            throw new ArgumentException("At least one BizTalk topology graph is required.", nameof(topologyGraphs));
         }

         return normalized;
      }

      private static string BuildDiagramSetDescription(
         IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
         BizTalkSnapshotProvenance provenance)
      {
         var applicationSummary = topologyGraphs.Count == 1
            ? $"Auto-generated from BizTalk application '{topologyGraphs[0].ApplicationName}'."
            : $"Auto-generated from BizTalk applications '{string.Join("', '", topologyGraphs.Select(topology => topology.ApplicationName))}'.";

         // Invariant culture and the round-trip "O" format keep the text independent of server
         // locale; a null environment prints "n/a".
         return string.Create(
            CultureInfo.InvariantCulture,
            $"{applicationSummary} Source: {provenance.Source}. Environment: {provenance.EnvironmentIdentifier ?? "n/a"}. Runtime evidence: {(provenance.RuntimeEvidenceContributed ? "yes" : "no")}. Generated: {provenance.GeneratedAtUtc:O}.");
      }

      private static bool ShouldGenerateLandscapeDiagram(
         List<C4DiagramType> requestedTypes,
         int applicationCount)
      {
         // No requested types means defaults, where a landscape is produced only for more than one
         // application.
         if (requestedTypes.Count == 0)
         {
            return applicationCount > 1;
         }

         return requestedTypes.Contains(C4DiagramType.Landscape);
      }

      /// <summary>
      /// Resolves the exact diagram type set to persist for one BizTalk Application.
      /// Static artifact diagrams are semantic and are suppressed when topology has no
      /// persisted artifact relationships. DynamicRuntime is emitted only when
      /// topology evidence contains retained runtime edges.
      /// </summary>
      private static List<C4DiagramType> ResolveApplicationDiagramTypes(
         List<C4DiagramType> requestedTypes,
         BizTalkTopologyGraphDto topology)
      {
         // Example: with no request, a topology holding one Orchestration node and runtime
         // evidence resolves to Context, Container, Component and DynamicRuntime.
         if (requestedTypes.Count == 0)
         {
            var resolved = new List<C4DiagramType> { C4DiagramType.Context };

            if (HasRenderableArtifacts(topology))
            {
               resolved.Add(C4DiagramType.Container);
               resolved.Add(C4DiagramType.Component);
            }

            if (HasRuntimeEvidence(topology))
            {
               resolved.Add(C4DiagramType.DynamicRuntime);
            }

            return resolved;
         }

         var exactSelection = new List<C4DiagramType>();
         // Duplicates are removed and first-request order is kept. Types not listed in the switch,
         // such as Landscape, are dropped here because the landscape is decided separately by
         // ShouldGenerateLandscapeDiagram.
         foreach (var type in requestedTypes.Distinct())
         {
            switch (type)
            {
               case C4DiagramType.Context:
               case C4DiagramType.Container:
               case C4DiagramType.Component:
                  // Exact selection means exact selection. Do not drop semantic diagrams because
                  // persisted edges happen to be absent; the importer may still contribute valid
                  // nodes/relationships or evidence-backed runtime data from another diagram type.
                  exactSelection.Add(type);
                  break;
               // A requested DynamicRuntime diagram is silently omitted when the topology has no
               // runtime evidence.
               case C4DiagramType.DynamicRuntime:
                  if (HasRuntimeEvidence(topology))
                  {
                     exactSelection.Add(type);
                  }

                  break;
            }
         }

         return exactSelection;
      }

      private static bool HasRenderableArtifacts(BizTalkTopologyGraphDto topology)
      {
         // A single node of any other type, such as one SendPort, is enough to return true.
         return topology.Nodes.Any(node => node.NodeType is not (
            "Application" or
            "ReferencedApplication" or
            "ExternalEndpoint" or
            "ExternalSystem"));
      }

      /// <summary>
      /// Returns an ID only if the node has properties, the monitoring flag is true, and the
      /// agent-ID property parses as a positive integer. For example "12" gives 12, while "0" or
      /// "abc" give null.
      /// </summary>
      private int? TryGetMonitoringAgentId(BizTalkTopologyNodeDto topologyNode)
      {
         if (topologyNode.Properties is null)
         {
            return null;
         }

         if (!IsTrue(topologyNode.Properties, MonitoringEnabledPropertyKey))
         {
            return null;
         }

         if (!topologyNode.Properties.TryGetValue(MonitoringAgentIdPropertyKey, out var monitorAgentIdRaw) ||
             !int.TryParse(monitorAgentIdRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var monitorAgentId) ||
             monitorAgentId <= 0)
         {
            return null;
         }

         return monitorAgentId;
      }

      private Resource? TryResolveMonitoringResource(BizTalkTopologyNodeDto topologyNode)
      {
         // Without a resource manager, agent ID or search terms, no lookup is attempted and null
         // is returned.
         if (_resourceManager is null)
         {
            return null;
         }

         var monitorAgentId = TryGetMonitoringAgentId(topologyNode);
         if (!monitorAgentId.HasValue)
         {
            return null;
         }

         var searchTerms = BuildMonitoringSearchTerms(topologyNode).ToList();
         if (searchTerms.Count == 0)
         {
            return null;
         }

         var expectedCategory = ResolveExpectedCategoryName(topologyNode.NodeType);
         var resourceMap = new List<Resource>();

         // One query per term runs within the node's monitoring agent, with up to 200 results
         // each. Results from all terms are pooled, so the same resource can appear more than
         // once.
         foreach (var term in searchTerms)
         {
            var matches = _resourceManager.GetAll(
               showAll: false,
               take: 200,
               skip: 1,
               filter: term,
               monitorStatusCodes: null,
               monitorAgentIds: [monitorAgentId.Value],
               monitorGroupIds: null,
               resourceSubTypes: null,
               autoHealingStates: null,
               customMetaDataItemFilters: null,
               ids: null,
               commaDelimitedKeepSearchForTags: null,
               commaDelimitedRemoveSearchForTags: null,
               recentlyDeletedCIsHoursBack: null,
               propertyToSortBy: string.Empty,
               descending: true);

            if (matches.Count > 0)
            {
               resourceMap.AddRange(matches);
            }
         }

         if (resourceMap.Count == 0)
         {
            return null;
         }

         // Normalized, non-blank terms are what ScoreResourceCandidate compares against, alongside
         // the category expected for the node type.
         var normalizedTerms = searchTerms
            .Select(NormalizeTextForMatch)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

         // Candidates are de-duplicated by ResourceId, keeping the first seen. The highest score
         // wins, and ties go to the alphabetically first name, ignoring case. Null is returned
         // when no candidate has an ID.
         return resourceMap
            .Where(resource => resource.ResourceId.HasValue)
            .GroupBy(resource => resource.ResourceId!.Value)
            .Select(group => group.First())
            .Select(resource => new
            {
               Resource = resource,
               Score = ScoreResourceCandidate(resource, normalizedTerms, expectedCategory),
            })
            .OrderByDescending(candidate => candidate.Score)
            .ThenBy(candidate => candidate.Resource.Name, StringComparer.OrdinalIgnoreCase)
            .Select(candidate => candidate.Resource)
            .FirstOrDefault(resource => resource.ResourceId.HasValue);
      }
   }
}
