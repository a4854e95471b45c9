/*
 * Declares operations that turn BizTalk topology graphs into C4 diagram sets for a domain user,
 * each returning a BizTalkC4GenerateResponse. GenerateAsync, AddToExistingSetAsync and
 * CreateNewVersionAsync each come in two forms: one takes a single graph, and the other takes a
 * read-only list of graphs together with a contextDiagramName. GenerateAsync and
 * CreateNewVersionAsync identify the set by diagramSetName, while AddToExistingSetAsync targets an
 * existing set by its integer id. In every overload the integration options may be omitted and
 * then default to null.
 */
using Gallerel.Libraries.Model.Config.BizTalk;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    public interface IBizTalkC4PersistenceService
    {
        Task<BizTalkC4GenerateResponse> GenerateAsync(string diagramSetName, List<C4DiagramType> diagramTypes, BizTalkTopologyGraphDto topologyGraph, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        Task<BizTalkC4GenerateResponse> GenerateAsync(string diagramSetName, List<C4DiagramType> diagramTypes, IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs, string contextDiagramName, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(int existingSetId, List<C4DiagramType> diagramTypes, BizTalkTopologyGraphDto topologyGraph, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(int existingSetId, List<C4DiagramType> diagramTypes, IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs, string contextDiagramName, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(string diagramSetName, List<C4DiagramType> diagramTypes, BizTalkTopologyGraphDto topologyGraph, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(string diagramSetName, List<C4DiagramType> diagramTypes, IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs, string contextDiagramName, string domainUser, BizTalkC4IntegrationOptions integrationOptions = null);
        /// <summary>
        /// Looks up by name alone, and the nullable int result lets an implementation report no
        /// match as null.
        /// </summary>
        Task<int?> FindConflictingSetAsync(string name);
    }
}
