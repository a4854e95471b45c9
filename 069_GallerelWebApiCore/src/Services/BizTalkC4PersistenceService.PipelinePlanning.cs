/*
 * Lays out the inside of one service for a component diagram, keeping nodes, boundaries and flows
 * in the builder's shared collections (_nodes, _nodeIds, _boundaries, _flows, _flowKeys). A
 * pipeline is expanded into one component per parsed pipeline component inside a pipeline
 * boundary, or shown as a single pipeline node when no stage data exists. Synthetic nodes get ids
 * formed from subject.Id plus a suffix. Flows are then added between node ids, fanned out once per
 * message-type node and deduplicated by source, target, label and message-type node. The
 * provenance records hold where a diagram snapshot came from and how external parties were
 * grounded.
 */
using System.Collections.Frozen;
using System.Security.Cryptography;
using System.Globalization;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Plugins;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services.BizTalkArticles;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;


namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    private sealed record BizTalkSnapshotProvenance(
        string Source,
        string EnvironmentIdentifier,
        IReadOnlyList<string> SelectedApplications,
        DateTimeOffset GeneratedAtUtc,
        bool RuntimeEvidenceContributed);

    /// <summary>
    /// Carries the five values of BizTalkSnapshotProvenance plus the diagram's type and subject,
    /// the primary application, whether referenced applications are included, and one grounding
    /// entry per external party.
    /// </summary>
    private sealed record BizTalkSnapshotProvenancePayload(
        string Source,
        string EnvironmentIdentifier,
        IReadOnlyList<string> SelectedApplications,
        DateTimeOffset GeneratedAtUtc,
        bool RuntimeEvidenceContributed,
        string DiagramType,
        string DiagramSubjectName,
        string DiagramSubjectKey,
        string PrimaryApplication,
        bool IncludesReferencedApplications,
        IReadOnlyList<BizTalkExternalPartyGroundingProvenance> ExternalPartyGroundings);

    private sealed partial record BizTalkExternalPartyGroundingProvenance(
        string PartyKey,
        string Label,
        string Mode,
        int? SystemId,
        string? SystemName);

    private sealed partial class ServiceComponentPlanBuilder
    {
        /// <summary>
        /// Returns only the stage component nodes newly added by this call, in parsed stage order.
        /// It returns an empty list when there are no stages, which is also the case where the
        /// single fallback pipeline node is used.
        /// </summary>
        private List<Gallerel.WebApiCore.ApiControllers.Dtos.BizTalkTopologyNodeDto> AddPipeline(bool isSend)
        {
            var name = PipelineName(isSend);
            // Both a missing property bag and a missing key give null here, and the parser
            // receives that null unchanged.
            var encodedComponents = subject.Properties?.GetValueOrDefault(isSend ? "SendPipelineData" : "ReceivePipelineData");
            var stages = BizTalkPipelineDefinitionParser.Parse(encodedComponents);
            var components = new List<BizTalkTopologyNodeDto>();
            if (stages.Count > 0)
            {
                // Added whenever stages exist; when no pipeline name is known, the title falls
                // back to "Send Pipeline" or "Receive Pipeline".
                _boundaries.Add(new ServiceComponentBoundary(ServiceComponentPipelineBoundaryKey, $"Pipeline - {name ?? (isSend ? "Send Pipeline" : "Receive Pipeline")}", C4BoundaryType.Enterprise, PipelineBoundaryTypeLabel, ServiceComponentSubjectBoundaryKey));
                // The ordinal runs across all stages and is not reset per stage. For example, two
                // components in stage 1 and one in stage 2 give suffixes __stage1_c0, __stage1_c1
                // and __stage2_c2.
                var ordinal = 0;
                foreach (var stage in stages)
                {
                    foreach (var component in stage.Components)
                    {
                        // The invariant culture keeps the digits in the id independent of the
                        // server culture. Technology holds the stage name, which StageLabel later
                        // reads.
                        var componentNode = Synthetic(string.Create(CultureInfo.InvariantCulture, $"__stage{stage.StageOrder}_c{ordinal++}"), "PipelineComponent", component.DisplayName, stage.StageName, $"{stage.StageName} stage · {component.RawName}");
                        // An id that is already present is skipped, but the ordinal has still
                        // advanced.
                        if (_nodeIds.Add(componentNode.Id))
                        {
                            _nodes.Add(new ServiceComponentNode(componentNode, C4ElementKind.Component, ServiceComponentRole.PipelineStage, ServiceComponentPipelineBoundaryKey));
                            components.Add(componentNode);
                        }
                    }
                }

                return components;
            }

            // With no stages and no name, nothing is added for the pipeline at all.
            if (name is not null)
            {
                // The match ignores case, so a name containing "passthru" also gets the
                // pass-through description.
                var description = name.Contains("PassThru", StringComparison.OrdinalIgnoreCase)
                    ? "no stages: pass-through"
                    : "stage detail not available (the port holds no pipeline data)";
                var pipeline = Synthetic("__pipeline", PipelineBoundaryTypeLabel, name, "BizTalk pipeline", $"Pipeline | {(isSend ? "Send" : "Receive")} | {description}");
                AddInside(pipeline, C4ElementKind.Component, ServiceComponentRole.Pipeline);
            }

            return components;
        }

        private string? PipelineName(bool isSend)
        {
            // A label from the owner's pipeline metadata nodes takes precedence over the raw
            // SendPipeline or ReceivePipeline property.
            var metadataLabels = index.Nodes(isSend
                ? index.SendPipelinesByOwner.GetValueOrDefault(subject.Id)
                : index.ReceivePipelinesByOwner.GetValueOrDefault(subject.Id), PipelineBoundaryTypeLabel);
            return BizTalkTopologyLabelHelper.FirstNonBlank(metadataLabels.FirstOrDefault()?.Label, subject.Properties?.GetValueOrDefault(isSend ? "SendPipeline" : "ReceivePipeline"));
        }

        private string? StageLabel(BizTalkTopologyNodeDto stage, bool isSend)
            => BuildPipelineStepLabel(subject, isSend, stage.Technology ?? string.Empty);
        
        private BizTalkTopologyNodeDto Synthetic(string suffix, string nodeType, string? label, string technology, string? description)
        {
            // Because the id is subject.Id plus the suffix, synthetic ids are distinct only while
            // their suffixes differ for the same owner.
            return new BizTalkTopologyNodeDto
            {
                Id = subject.Id + suffix,
                NodeType = nodeType,
                Label = label,
                Technology = technology,
                Description = description,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["ApplicationName"] = BizTalkTopologyLabelHelper.FirstNonBlank(subject.Properties?.GetValueOrDefault("ApplicationName"), topology.ApplicationName) ?? string.Empty,
                },
            };
        }
        
        private static bool IsDashed(BizTalkTopologyEdgeDto subscription)
            => BizTalkRouteTopologyEdges.IsDashedByProperty(subscription);
        
        // One flow per message-type child. Messaging publishes a separate subscription edge for each of a
        // receive port's message types; dropping the qualifier collapsed those parallel edges so that only one
        // flow survived, while duplicating a subscription's outputs yields a flow per message type. Generation
        // always concerns message-type nodes, so a flow is produced per child (bare flow when there are none).
        private void AddFlowPerMessageType(string sourceId, string targetId, string? label, string? technology = null, IReadOnlyList<string>? messageTypes = null, int? stage = null, bool dashed = false)
        {
            // With no message-type nodes, exactly one flow is added, and it has no message-type
            // property.
            if (messageTypes is not { Count: > 0 })
            {
                AddFlow(sourceId, targetId, label, technology, null, stage, dashed);
                return;
            }

            // Each message-type id becomes part of the dedupe key, so two ids give two parallel
            // flows with the same source, target and label instead of one.
            foreach (var messageTypeNodeId in messageTypes)
            {
                AddFlow(sourceId, targetId, label, technology, messageTypeNodeId, stage, dashed);
            }
        }

        // messageTypeNodeId pins a flow to one message-type member in RelationModel order so
        // consumers can reconstruct a Port-to-Port subscription route (connector -> port -> Route -> message
        // type / orchestration) by joining member -> Route -> flow, instead of repeating the same flow per
        // member. Null keeps the member-agnostic flows (stage chain, Location relay).
        private void AddFlow(string sourceId, string targetId, string? label, string? technology = null, string? messageTypeNodeId = null, int? stage = null, bool dashed = false)
        {
            // Never mint a flow onto a pseudo-node (self-flow), and never add the same flow twice.
            if (string.Equals(sourceId, targetId, StringComparison.OrdinalIgnoreCase)
                || !_flowKeys.Add(string.Join('\u0001', sourceId, targetId, label, messageTypeNodeId)))
            {
                return;
            }

            // Keys are case-insensitive, and a property is written only when its value is present.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (messageTypeNodeId is not null)
            {
                properties[MessageTypeNodeEdgePropertyKey] = messageTypeNodeId;
            }
            if (stage is not null)
            {
                // Stored with the invariant culture, so the order reads back as plain digits.
                properties[RelOrderEdgePropertyKey] = stage.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            if (dashed)
            {
                // Set only when dashed is true; solid flows have no Dashed key at all.
                properties["Dashed"] = "true";
            }

            // Every flow built here has the same edge type, ServiceComponentFlowEdgeType.
            _flows.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceId,
                TargetId = targetId,
                EdgeType = ServiceComponentFlowEdgeType,
                Label = label,
                Technology = technology,
                Properties = properties,
            });
        }
    }
}
