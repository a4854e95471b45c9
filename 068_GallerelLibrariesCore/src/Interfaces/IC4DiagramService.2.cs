namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;

/// <summary>
/// Domain service for C4 diagram CRUD and C4 diagram set operations (TC-36).
/// </summary>
public interface IC4DiagramService
{
    // ── C4 Diagrams ──────────────────────────────────────────────────

    /// <summary>
    /// Gets all C4 diagrams with optional filtering, pagination, and sorting.
    /// </summary>
    Task<List<C4DiagramModel>> GetAllAsync(int? ownerId = null, bool? isShared = null, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Name", int? diagramState = null, int? level = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null);

    /// <summary>
    /// Counts all C4 diagrams matching the given filter.
    /// </summary>
    Task<int> CountAllAsync(string filter = "", int? diagramState = null, int? level = null, bool? isShared = null, List<int> tagIds = null, List<KeyValuePair<int, int>> scopeEntities = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string diagramSetName = null, int? c4DiagramSetId = null);

    /// <summary>
    /// Gets a single C4 diagram with all child data (boundaries, nodes, behaviors).
    /// </summary>
    Task<C4DiagramModel> GetByIdAsync(int c4DiagramId);

    /// <summary>
    /// Inserts a new C4 diagram with all child data.
    /// </summary>
    Task<C4DiagramModel> InsertAsync(C4DiagramModel diagram, Guid correlationId);

    /// <summary>
    /// Updates an existing C4 diagram and replaces all child data.
    /// </summary>
    Task<C4DiagramModel> UpdateAsync(C4DiagramModel diagram, Guid correlationId);

    /// <summary>
    /// Deletes a C4 diagram (cascade removes all child rows).
    /// </summary>
    Task DeleteAsync(int c4DiagramId, Guid correlationId);

    /// <summary>
    /// Promotes a draft diagram: sets Active to true, Draft to false on the target.
    /// Demotes the current active diagram in the same set to draft.
    /// </summary>
    Task<C4DiagramModel> PromoteAsync(int c4DiagramId, Guid correlationId);

    /// <summary>
    /// Gets view mode data for a diagram — visible boundaries and behaviors based on allowed resources.
    /// When <paramref name="useContracts"/> is true, contracts are not traversed as viewable items.
    /// </summary>
    Task<C4DiagramViewModeModel> GetViewModeAsync(int c4DiagramId, bool useContracts = false, List<int> allowedResourceIds = null);

    // ── C4 Diagram Sets ──────────────────────────────────────────────

    /// <summary>
    /// Gets a C4 diagram set with its diagrams (including per-diagram tags).
    /// </summary>
    Task<C4DiagramSetModel> GetSetAsync(int setId);

    /// <summary>
    /// Gets all C4 diagram sets with their diagrams (including per-diagram tags).
    /// </summary>
    Task<List<C4DiagramSetModel>> GetAllSetsAsync();

    /// <summary>
    /// Creates a C4 diagram set.
    /// </summary>
    Task<C4DiagramSetModel> CreateSetAsync(C4DiagramSetModel set, Guid correlationId);

    /// <summary>
    /// Updates a C4 diagram set.
    /// </summary>
    Task<C4DiagramSetModel> UpdateSetAsync(C4DiagramSetModel set, Guid correlationId);

    /// <summary>
    /// Deletes a C4 diagram set and cascades to C4_Diagram and all child rows.
    /// </summary>
    Task DeleteSetAsync(int setId, Guid correlationId);

    // ── T-004 Cross-Snapshot Link Navigation ─────────────────────────

    /// <summary>
    /// Gets C4 diagram links for navigation from a specific diagram snapshot.
    /// </summary>
    /// <param name="diagramId">The source diagram snapshot ID.</param>
    /// <returns>List of links from the diagram (including cross-set navigation links).</returns>
    Task<List<C4DiagramLinkModel>> GetLinksForDiagramAsync(int diagramId);

    /// <summary>
    /// Creates a C4 diagram link between two entities within a set, or between diagrams
    /// in different sets for inter-level navigation.
    /// </summary>
    Task<int> CreateLinkAsync(C4DiagramLinkModel link, Guid correlationId);

    /// <summary>
    /// Deletes a C4 diagram link by ID.
    /// </summary>
    Task DeleteLinkAsync(int linkId, Guid correlationId);

    // ── C4 Usage (cross-feature integration) ───────────────────────────

    /// <summary>
    /// Gets C4 diagram usage for a specific service/resource item.
    /// Aggregates usage across all diagrams (across all versions) in a set.
    /// </summary>
    /// <param name="serviceId">The service (resource item) ID.</param>
    /// <returns>List of C4DiagramUsageModel with diagram usage info; empty list if no usage.</returns>
    Task<List<C4DiagramUsageModel>> GetServiceC4UsageAsync(int serviceId);

    /// <summary>
    /// Gets C4 diagram usage for a specific integration application (system) item.
    /// Aggregates usage across all diagrams (across all versions) in a set.
    /// </summary>
    /// <param name="systemId">The integration application ID.</param>
    /// <returns>List of C4DiagramUsageModel with diagram usage info; empty list if no usage.</returns>
    Task<List<C4DiagramUsageModel>> GetSystemC4UsageAsync(int systemId);

    /// <summary>
    /// Gets map relations sourced from all active C4 diagrams for the Map view overlay.
    /// Returns MapObject list (one per active diagram) and MapRelation list (one per diagram-to-diagram link).
    /// SourceApplicationKey = C4 set (business domain), TargetApplicationKey = linked set (business domain).
    /// ResourceName = diagram name, MessageFormatName = diagram type (room name).
    /// </summary>
    Task<(List<MapObject> objects, List<MapRelation> relations)> GetC4DiagramMapRelationsAsync();

    // ── T-030 C4 Connectors ─────────────────────────────────────────

    /// <summary>
    /// Creates a draft-only connector on a diagram.
    /// </summary>
    Task<C4DiagramConnectorModel> InsertConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId);

    /// <summary>
    /// Updates a draft-only connector on a diagram.
    /// </summary>
    Task<C4DiagramConnectorModel> UpdateConnectorAsync(C4DiagramConnectorModel connector, Guid correlationId);

    /// <summary>
    /// Deletes a draft-only connector by ID.
    /// </summary>
    Task DeleteConnectorAsync(int connectorId, Guid correlationId);

    // ── C4 Diagram Set/Diagram tag operations (ANP-4441, ANP-4299) ──────────────────

    /// <summary>
    /// Gets all tags linked to a C4 diagram.
    /// </summary>
    Task<List<ArticleTag>> GetTagsByC4DiagramIdAsync(int c4DiagramId);

    /// <summary>
    /// Links a tag to a C4 diagram.
    /// </summary>
    Task InsertTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId);

    /// <summary>
    /// Unlinks a tag from a C4 diagram.
    /// </summary>
    Task DeleteTagInC4DiagramAsync(int tagId, int c4DiagramId, Guid correlationId);

    /// <summary>
    /// Replaces all tag assignments for a C4 diagram (removes existing, adds new).
    /// </summary>
    Task ReplaceTagsInC4DiagramAsync(int c4DiagramId, IEnumerable<int> tagIds, Guid correlationId);
}
