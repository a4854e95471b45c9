/*
 * Declares the async contract for C4 architecture diagrams, their sets, links between diagrams,
 * connectors, usage lookups and tags. Every operation that changes data takes a Guid correlation
 * id, while reads take none. Listing and counting share most filter arguments, so a pager can ask
 * for one page and the total with the same values.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IC4DiagramService
{
    /// <summary>
    /// CountAllAsync takes these filters except ownerId, orderBy and the paging pair, so a count is
    /// never narrowed by owner even when the listing is.
    /// </summary>
    Task<List<C4DiagramModel>> GetAllAsync(int? ownerId = null, bool? isShared = null, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Name", int? diagramState = null, int? level = null, List<int>? tagIds = null, List<KeyValuePair<int, int>>? scopeEntities = null, List<CustomMetaDataFilter>? customMetaDataFilters = null, string? diagramSetName = null, int? c4DiagramSetId = null, string? generationSource = null);
    /// <summary>The diagrams of a set (null: all) of one diagram type (null: any).</summary>
    Task<List<C4DiagramModel>> GetAllAsync(int? c4DiagramSetId, int? diagramType);
    Task<int> CountAllAsync(string filter = "", int? diagramState = null, int? level = null, bool? isShared = null, List<int>? tagIds = null, List<KeyValuePair<int, int>>? scopeEntities = null, List<CustomMetaDataFilter>? customMetaDataFilters = null, string? diagramSetName = null, int? c4DiagramSetId = null, string? generationSource = null);
    Task<C4DiagramModel> GetByIdAsync(int c4DiagramId);
    Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId);
    Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId);
    Task DeleteAsync(int c4DiagramId, Guid correlationId);

    Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId);
    /// <summary>
    /// useContracts defaults to false; allowedResourceIds and navigationAccess default to null and
    /// are passed by callers that must narrow the view.
    /// </summary>
    Task<C4DiagramViewModeModel> GetViewModeAsync(int c4DiagramId, bool useContracts = false, List<int>? allowedResourceIds = null, C4NavigationAccess? navigationAccess = null);
    /// <summary>
    /// Unlike GetByIdAsync, the set lookup has a nullable result, so callers must handle a missing
    /// set.
    /// </summary>
    Task<C4DiagramSetModel?> GetSetAsync(int setId);
    Task<C4DiagramSetModel> CreateSetAsync(C4DiagramSetModel set, Guid correlationId);
    Task<C4DiagramSetModel> UpdateSetAsync(C4DiagramSetModel set, Guid correlationId);
    Task DeleteSetAsync(int setId, Guid correlationId);
    Task<List<C4DiagramLinkModel>> GetLinksForDiagramAsync(int diagramId);
    /// <summary>
    /// CreateLinkAsync returns only the new link's id, while InsertConnectorAsync returns the whole
    /// connector model.
    /// </summary>
    Task<int> CreateLinkAsync(C4DiagramLinkModel link, Guid correlationId);
    Task DeleteLinkAsync(int linkId, Guid correlationId);
    Task<List<C4DiagramUsageModel>> GetServiceC4UsageAsync(int serviceId);
    Task<List<C4DiagramUsageModel>> GetSystemC4UsageAsync(int systemId);
    Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId);
    Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId);
    Task DeleteConnectorAsync(int connectorId, Guid correlationId);

    Task<List<Tag>> GetTagsByC4DiagramIdAsync(int c4DiagramId);
    Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId);
    Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId);
    /// <summary>
    /// Replace takes the full desired tag list for one diagram, whereas Insert and Delete change a
    /// single tag and diagram pair.
    /// </summary>
    Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId);
}
