/*
 * Turns a BizTalk pipeline's parsed stage definition into a chain of component nodes inside the
 * pipeline's boundary on a C4 diagram. Each component becomes an external-system node, and a
 * connector joins it to the node before it, starting from the pipeline node itself. The running
 * node order is passed in and handed back, so callers can keep numbering later nodes after the
 * inserted steps.
 */
using System.Globalization;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Assisted path for BizTalk C4 diagram creation. Persists C4DiagramNode/Connector rows.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    private enum FilterSourceKind
    {
        ReceivePort,
        Orchestration
    }

    private enum FilterCriterionKind
    {
        Name,
        Type
    }

    private enum ContextLayoutLane
    {
        Left,
        Center,
        Right
    }

    private enum BizTalkExternalEndpointDirection
    {
        Unknown = 0,
        Inbound = 1,
        Outbound = 2,
        Bidirectional = 3
    }

    private async Task<int> InsertPipelineStepsAsync(
        BizTalkTopologyNodeDto pipelineNode,
        BizTalkTopologyNodeDto ownerNode,
        int pipelineNodeId,
        int diagramId,
        int setId,
        int pipelineBoundaryId,
        int nodeOrder)
    {
        // The PipelineType property on the pipeline node decides which of the owner's properties
        // is parsed: "Send" in any casing reads SendPipelineData, and any other value or a missing
        // one reads ReceivePipelineData.
        var stages = BizTalkPipelineDefinitionParser.Parse(
            string.Equals(pipelineNode.Properties?.GetValueOrDefault("PipelineType"), "Send", StringComparison.OrdinalIgnoreCase)
                ? ownerNode.Properties?.GetValueOrDefault("SendPipelineData")
                : ownerNode.Properties?.GetValueOrDefault("ReceivePipelineData"));

        // With no stages, nothing is inserted and the caller's node order comes back unchanged.
        if (stages.Count == 0)
        {
            return nodeOrder;
        }

        // The chain is anchored on the pipeline node, so the first connector runs from the
        // pipeline to its first component.
        var previousNodeId = pipelineNodeId;
        var relOrder = 1;
        // The component counter is not reset per stage, so ids stay unique across stages: with two
        // components in stage 1 and one in stage 2, the third id ends in _c2.
        var componentOrder = 0;

        foreach (var stage in stages)
        {
            foreach (var component in stage.Components)
            {
                // For pipeline id "P1" and stage order 2, the first component gets id
                // "P1__stage2_c0".
                var stepNode = new BizTalkTopologyNodeDto
                {
                    Id = $"{pipelineNode.Id}__stage{stage.StageOrder}_c{componentOrder++}",
                    NodeType = "PipelineComponent",
                    Label = component.DisplayName,
                    Technology = stage.StageName,
                    Description = string.Create(CultureInfo.InvariantCulture, $"{stage.StageName} stage · {component.RawName}")
                };

                // nodeOrder is post-incremented, so each step takes the current order and the next
                // step gets the following one.
                var nextNodeId = await InsertNodeAsync(
                    diagramId,
                    setId,
                    stepNode,
                    pipelineBoundaryId,
                    C4ElementKind.ExternalSystem,
                    nodeOrder++,
                    false,
                    null,
                    null,
                    null);

                await _diagramService.InsertConnectorAsync(new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = previousNodeId,
                    TargetC4DiagramNodeId = nextNodeId,
                    Label = BuildPipelineStepLabel(ownerNode, pipelineNode, stage.StageName),
                    RelOrder = relOrder++,
                    GenerationSource = GenerationSourceBizTalk
                }, _generationCorrelationId);

                // Each new node becomes the source of the next connector, which links the
                // components in sequence.
                previousNodeId = nextNodeId;
            }
        }

        return nodeOrder;
    }
}
