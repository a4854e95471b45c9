/*
 * Declares C4 diagram work over a BizTalkTopologyGraph: one call recommends diagrams, and one call
 * generates each diagram kind.
 */
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Generates C4 diagrams from BizTalk topology graphs.
/// </summary>
public interface IBizTalkC4DiagramService
{
    List<BizTalkC4DiagramRecommendation> RecommendDiagrams(BizTalkTopologyGraph graph);

    BizTalkC4DiagramResult GenerateContextDiagram(BizTalkTopologyGraph graph);

    BizTalkC4DiagramResult GenerateContainerDiagram(BizTalkTopologyGraph graph);

    BizTalkC4DiagramResult GenerateComponentDiagram(BizTalkTopologyGraph graph);

    /// <summary>
    /// When no mode is passed, mode defaults to HappyPathSummary.
    /// </summary>
    BizTalkC4DiagramResult GenerateDynamicDiagram(BizTalkTopologyGraph graph, BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary);
}
