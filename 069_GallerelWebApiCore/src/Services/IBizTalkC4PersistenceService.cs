using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Generates C4 diagrams from BizTalk topology graphs and persists them as diagram sets.
/// </summary>
public interface IBizTalkC4PersistenceService
{
    /// <summary>
    /// Generates the C4 diagrams and persists the diagram set.
    /// </summary>
    /// <param name="diagramSetName">Operator-entered name.</param>
    /// <param name="diagramTypes">The diagram types to generate.</param>
    /// <param name="topologyGraph">The BizTalk topology graph.</param>
    /// <param name="domainUser">Acting user.</param>
    /// <param name="integrationOptions">Optional Service+Integration persistence.</param>
    Task<BizTalkC4GenerateResponse> GenerateAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// Generates the C4 diagrams from multiple BizTalk topology graphs and persists the diagram set.
    /// </summary>
    /// <param name="diagramSetName">Operator-entered name.</param>
    /// <param name="diagramTypes">The diagram types to generate.</param>
    /// <param name="topologyGraphs">The BizTalk topology graphs.</param>
    /// <param name="contextDiagramName">The chosen context diagram name.</param>
    /// <param name="domainUser">Acting user.</param>
    /// <param name="integrationOptions">Optional Service+Integration persistence.</param>
    Task<BizTalkC4GenerateResponse> GenerateAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// Generates C4 diagrams from a BizTalk topology graph and adds them to an existing diagram set.
    /// </summary>
    Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
        int existingSetId,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// Generates C4 diagrams from multiple BizTalk topology graphs and adds them to an existing diagram set.
    /// </summary>
    Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
        int existingSetId,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// Generates a new diagram set as a new version.
    /// </summary>
    /// <param name="diagramSetName">Operator-entered name of the new set.</param>
    /// <param name="diagramTypes">The diagram types to generate.</param>
    /// <param name="topologyGraph">The BizTalk topology graph.</param>
    /// <param name="domainUser">Acting user.</param>
    /// <param name="integrationOptions">Optional Service+Integration persistence.</param>
    Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// The multi-graph twin of <see cref="CreateNewVersionAsync(string, List{C4DiagramType}, BizTalkTopologyGraphDto, string, BizTalkC4IntegrationOptions?)"/>.
    /// </summary>
    /// <param name="diagramSetName">Operator-entered name of the new set.</param>
    /// <param name="diagramTypes">The diagram types to generate.</param>
    /// <param name="topologyGraphs">The BizTalk topology graphs.</param>
    /// <param name="contextDiagramName">The chosen context diagram name.</param>
    /// <param name="domainUser">Acting user.</param>
    /// <param name="integrationOptions">Optional Service+Integration persistence.</param>
    Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null);

    /// <summary>
    /// The id of an existing diagram set with this name, or null when there is none.
    /// </summary>
    /// <param name="name">The name to look for.</param>
    Task<int?> FindConflictingSetAsync(string name);
}
