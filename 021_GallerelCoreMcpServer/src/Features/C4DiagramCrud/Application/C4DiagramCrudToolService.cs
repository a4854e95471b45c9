/*
 * Implements the write-side MCP tools for C4 diagrams: listing, header reads, create, update,
 * delete, promote, clone, boundary, node and connector edits, tags, and custom-metadata links.
 * Most public methods check cancellation, validate request fields, load the diagram aggregate
 * through diagramService.GetByIdAsync, and then write through the diagram service, a repository or
 * the metadata store. Validation and not-found outcomes come back as plain strings in place of a
 * model, so callers must inspect the runtime type of an object result. Private TryMap helpers turn
 * tool integer codes into library enums, and cloning threads id maps from boundaries to nodes to
 * connectors.
 */
using System.ComponentModel;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Features.C4DiagramAssistance.Infrastructure;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Provides write-oriented MCP tool operations for C4 diagram lifecycle, layout, and shell management.
/// </summary>
public sealed class C4DiagramCrudToolService : IC4DiagramCrudToolService
{
    /// <summary>
    /// Scope entity codes enforced by ValidateCreateScopeInvariant: Container diagrams must be
    /// scoped to type 1 and Component diagrams to type 2.
    /// </summary>
    private const int SystemScopeEntityType = 1;
    private const int ServiceScopeEntityType = 2;
    /// <summary>
    /// Tool-facing boundary type codes accepted from callers; TryMapToolBoundaryType translates
    /// them to C4BoundaryType, and the container code maps to C4BoundaryType.Subject rather than to
    /// a member with the same name.
    /// </summary>
    private const int ToolBoundaryTypeSystem = 1;
    private const int ToolBoundaryTypeContainer = 2;
    private const int ToolBoundaryTypeEnterprise = 3;
    private const int ToolBoundaryTypeGeneric = 4;
    /// <summary>
    /// Tool-facing repository entity type codes for nodes; 0 is also the value AddNodeAsync
    /// substitutes when the request leaves the entity type null.
    /// </summary>
    private const int ToolNodeEntityTypeNone = 0;
    private const int ToolNodeEntityTypeSystem = 1;
    private const int ToolNodeEntityTypeService = 2;
    /// <summary>
    /// Tool-facing element kind codes for nodes, mapped by TryMapToolNodeElementKind; the mapped
    /// kind also chooses the generated alias prefix through GetNodeAliasPrefix.
    /// </summary>
    private const int ToolNodeElementKindPerson = 0;
    private const int ToolNodeElementKindSoftwareSystem = 1;
    private const int ToolNodeElementKindContainer = 2;
    private const int ToolNodeElementKindComponent = 3;
    /// <summary>
    /// Tool-facing node lifecycle codes; only these two are accepted on add or update, so no other
    /// LifecycleState member can be set through these tools.
    /// </summary>
    private const int ToolNodeLifecycleStateActive = 1;
    private const int ToolNodeLifecycleStateDraft = 2;
    /// <summary>
    /// Tool-facing connector direction codes. On input, 1 maps to C4RelationshipDirection.DTR and 2
    /// maps to RTL. On output, MapConnectorForTool turns a stored RTL back into 2 and any other
    /// stored value into 1.
    /// </summary>
    private const int ToolConnectorDirectionLeftToRight = 1;
    private const int ToolConnectorDirectionRightToLeft = 2;

    /// <summary>
    /// Aggregate service: each public method that works on one diagram loads it through this
    /// service first, and it also handles diagram, connector, tag and clone-rollback writes.
    /// </summary>
    private readonly Gallerel.Libraries.Core.Interfaces.IC4DiagramService diagramService;
    /// <summary>
    /// Boundary writes go straight to this repository instead of through diagramService; its
    /// InsertAsync result is used as the new boundary id.
    /// </summary>
    private readonly Gallerel.Libraries.Core.C4DiagramBoundaryRepository boundaryRepository;
    /// <summary>
    /// Node writes go straight to this repository; its InsertAsync result is used as the new node
    /// id on both the add and clone paths.
    /// </summary>
    private readonly Gallerel.Libraries.Core.C4DiagramNodeRepository nodeRepository;
    /// <summary>
    /// Synchronous store for the links between diagrams and custom metadata values, and the source
    /// of the definition listing.
    /// </summary>
    private readonly IC4DiagramCustomMetadataRepository customMetadataRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="C4DiagramCrudToolService"/> type.
    /// </summary>
    /// <param name="diagramService">The diagram service used for aggregate create, update, delete, and child-shell operations.</param>
    /// <param name="boundaryRepository">The boundary repository used for direct canvas crawling.</param>
    /// <param name="nodeRepository">The node repository used for direct canvas crawling.</param>
    /// <param name="customMetaDataManager">The metadata manager used for custom-value reference operations.</param>
    public C4DiagramCrudToolService(
        Gallerel.Libraries.Core.Interfaces.IC4DiagramService diagramService,
        Gallerel.Libraries.Core.C4DiagramBoundaryRepository boundaryRepository,
        Gallerel.Libraries.Core.C4DiagramNodeRepository nodeRepository,
        Gallerel.Libraries.Core.CustomMetaDataManager customMetaDataManager)
        : this(
            diagramService,
            boundaryRepository,
            nodeRepository,
            new C4DiagramCustomMetadataRepository(customMetaDataManager))
    {
    }

    /// <summary>
    /// Takes the metadata abstraction directly; the manager-based overload wraps its manager in
    /// C4DiagramCustomMetadataRepository and delegates here.
    /// </summary>
    public C4DiagramCrudToolService(
        Gallerel.Libraries.Core.Interfaces.IC4DiagramService diagramService,
        Gallerel.Libraries.Core.C4DiagramBoundaryRepository boundaryRepository,
        Gallerel.Libraries.Core.C4DiagramNodeRepository nodeRepository,
        IC4DiagramCustomMetadataRepository customMetadataRepository)
    {
        this.diagramService = diagramService;
        this.boundaryRepository = boundaryRepository;
        this.nodeRepository = nodeRepository;
        this.customMetadataRepository = customMetadataRepository;
    }

    /// <summary>
    /// Lists C4 diagrams with optional set filtering.
    /// </summary>
    /// <param name="setId">Optional set identifier used to narrow the result set.</param>
    /// <param name="filter">Optional diagram-name filter.</param>
    /// <param name="diagramType">Optional diagram type filter.</param>
    /// <param name="diagramState">Optional diagram state filter.</param>
    /// <param name="take">Maximum number of diagrams to return.</param>
    /// <param name="skip">Number of diagrams to skip before returning results.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A list of diagram headers.</returns>
    public async Task<IReadOnlyList<Gallerel.Libraries.Model.Config.C4DiagramModel>> ListDiagramsAsync(
        int? setId,
        string filter,
        int? diagramType,
        int? diagramState,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        // Cancellation is observed only before any work starts; the calls below receive no token.
        ct.ThrowIfCancellationRequested();

        (take, skip) = PagingHelper.Normalize(take, skip);

        // The name filter, with null turned into an empty string, is forwarded along with the
        // state and type filters. Set filtering and paging happen in memory afterwards, so skip
        // and take count within the set-filtered list.
        var diagrams = await diagramService.GetAllAsync(
            null,
            null,
            -1,
            -1,
            filter ?? string.Empty,
            "Name",
            diagramState,
            diagramType);

        // Example: setId 7 with skip 10 and take 5 keeps only set 7's diagrams and then returns
        // the 11th to 15th of them, in the order the service produced.
        if (setId.HasValue)
        {
            diagrams = diagrams
                .Where(diagram => diagram.C4DiagramSetId == setId.Value)
                .ToList();
        }

        return diagrams
            .Skip(skip)
            .Take(take)
            .ToList();
    }

    /// <summary>
    /// Reads the header metadata for a specific C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The diagram header when found; otherwise a user-facing not-found message.</returns>
    public async Task<object> GetDiagramHeaderAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        // A null lookup becomes a message string, so the object result is either a C4DiagramModel
        // or a string.
        return diagram is null
            ? $"No C4 diagram found with ID {diagramId}."
            : diagram;
    }

    /// <summary>
    /// Creates a new C4 diagram shell.
    /// </summary>
    /// <param name="request">The diagram shell creation request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The inserted diagram or validation message.</returns>
    public async Task<object> CreateDiagramAsync(CreateC4DiagramRequest request, CancellationToken ct = default)
    {
        // One sequential GUID per call is passed to the write as its correlation id.
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        // Checks run in a fixed order (name, type, state, then the scope rule) and return a
        // message string on the first failure; nothing is written until all of them pass.
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return "Diagram name is required.";
        }

        // Example: DiagramType 5 falls outside TryParseDiagramType's 0 to 4 range and returns the
        // type message without reaching the state check.
        if (!TryParseDiagramType(request.DiagramType, out var parsedDiagramType))
        {
            return $"Diagram type '{request.DiagramType}' is invalid. Supported values are 0=SystemLandscape, 1=Context, 2=Container, 3=Component, and 4=Dynamic.";
        }

        if (!TryParseDiagramState(request.DiagramState, out var parsedDiagramState))
        {
            return $"Diagram state '{request.DiagramState}' is invalid. Supported values are 1=Active, 2=Draft, and 3=Deleted.";
        }

        // The property pattern binds a non-null message; a null result means this type and scope
        // combination is allowed.
        if (ValidateCreateScopeInvariant(parsedDiagramType, request.ScopeEntityType, request.ScopeEntityId) is { } scopeValidationMessage)
        {
            return scopeValidationMessage;
        }

        // Only the name is trimmed; description, set id and scope values are stored as supplied,
        // and the set id is not looked up here.
        var diagram = new Gallerel.Libraries.Model.Config.C4DiagramModel
        {
            C4DiagramSetId = request.SetId,
            Name = request.Name.Trim(),
            Description = request.Description,
            DiagramType = parsedDiagramType,
            DiagramState = parsedDiagramState,
            ScopeEntityType = request.ScopeEntityType,
            ScopeEntityId = request.ScopeEntityId
        };

        // The model returned by InsertAsync is what the tool returns, not the local instance built
        // above.
        return await diagramService.InsertAsync(diagram, correlationId);
    }

    /// <summary>
    /// Updates the metadata fields of an existing diagram.
    /// </summary>
    /// <param name="request">The diagram update request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated diagram or validation/not-found message.</returns>
    public async Task<object> UpdateDiagramAsync(UpdateC4DiagramRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        // A supplied name that is empty or whitespace is rejected, while a null name means the
        // stored name is kept.
        if (request.Name is not null && string.IsNullOrWhiteSpace(request.Name))
        {
            return "When supplied, diagram name must not be empty.";
        }

        // Only name, description and state can be patched; the diagram type and scope set at
        // creation are not changed by this method.
        if (request.Name is null && request.Description is null && request.DiagramState is null)
        {
            return "At least one of name, description, or diagramState must be supplied.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // State is validated after the lookup, so an unknown id reports not-found even when the
        // state value is also invalid.
        if (request.DiagramState is not null)
        {
            if (!TryParseDiagramState(request.DiagramState.Value, out _))
            {
                return $"Diagram state '{request.DiagramState.Value}' is invalid. Supported values are 1=Active, 2=Draft, and 3=Deleted.";
            }
        }

        // Patch semantics: each null field keeps its stored value, so a description cannot be set
        // back to null through this method.
        diagram.Name = request.Name?.Trim() ?? diagram.Name;
        diagram.Description = request.Description ?? diagram.Description;
        // The raw int is cast to C4DiagramState only after TryParseDiagramState has accepted it
        // above.
        diagram.DiagramState = request.DiagramState.HasValue ? (Gallerel.Libraries.Model.Config.Types.C4DiagramState)request.DiagramState.Value : diagram.DiagramState;

        return await diagramService.UpdateAsync(diagram, correlationId);
    }

    /// <summary>
    /// Deletes a diagram together with its child boundaries, nodes, and connectors.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A user-facing confirmation or not-found message.</returns>
    public async Task<string> DeleteDiagramAsync(int diagramId, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        // The diagram is loaded first so that a missing id returns a message and the deleted
        // diagram's name can appear in the confirmation.
        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // The confirmation text says the children were removed; that removal is left to
        // diagramService.DeleteAsync, because nothing in this method deletes boundaries, nodes or
        // connectors one by one.
        await diagramService.DeleteAsync(diagramId, correlationId);
        return $"C4 diagram {diagramId} ('{diagram.Name}') was permanently deleted together with its child boundaries, nodes, and connectors.";
    }

    /// <summary>
    /// Promotes a draft diagram to active state.
    /// </summary>
    /// <param name="diagramId">The draft diagram identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The promoted diagram or validation/not-found message.</returns>
    public async Task<object> PromoteDiagramAsync(int diagramId, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // Only Draft diagrams can be promoted; any other state returns a message that names the
        // current state through the enum's text form.
        if (diagram.DiagramState != Gallerel.Libraries.Model.Config.Types.C4DiagramState.Draft)
        {
            return $"C4 diagram {diagramId} cannot be promoted because it is in '{diagram.DiagramState}' state. Only Draft diagrams can be promoted.";
        }

        return await diagramService.PromoteAsync(diagramId, correlationId);
    }

    /// <summary>
    /// Clones an existing diagram, including its boundaries, nodes, and connectors.
    /// </summary>
    /// <param name="request">The clone request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A clone result summary or user-facing validation/not-found message.</returns>
    public async Task<object> CloneDiagramAsync(CloneC4DiagramRequest request, CancellationToken ct = default)
    {
        // One correlation id is shared by the clone's diagram, boundary, node and connector
        // inserts and by any rollback delete.
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        var source = await diagramService.GetByIdAsync(request.DiagramId);

        if (source is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // The clone's state comes from the request, not the source, and is checked with the same
        // TryParseDiagramState rule used on create.
        if (!TryParseDiagramState(request.NewDiagramState, out var parsedDiagramState))
        {
            return $"Diagram state '{request.NewDiagramState}' is invalid. Supported values are 1=Active, 2=Draft, and 3=Archived.";
        }

        // Example: a source named 'Orders' with no NewName gives 'Orders (Copy)'; a supplied
        // NewName is trimmed and used as is.
        var cloneName = string.IsNullOrWhiteSpace(request.NewName)
            ? source.Name + " (Copy)"
            : request.NewName.Trim();

        // The conflict check is limited to the source's set and ignores case, so an existing
        // 'orders (copy)' in that set would block 'Orders (Copy)'.
        var nameConflict = await DiagramNameExistsInSetAsync(source.C4DiagramSetId, cloneName, ct);

        if (nameConflict)
        {
            return $"A C4 diagram named '{cloneName}' already exists in set {source.C4DiagramSetId}. Choose a different newName.";
        }

        // Stays 0 until the diagram insert succeeds; both catch blocks use it to decide whether a
        // partial clone exists to delete.
        var clonedDiagramId = 0;

        try
        {
            // The new header copies set, description, type, scope, sharing, owner and website from
            // the source; only Name and DiagramState come from the request.
            var clonedDiagram = await diagramService.InsertAsync(
                new Gallerel.Libraries.Model.Config.C4DiagramModel
                {
                    C4DiagramSetId = source.C4DiagramSetId,
                    Name = cloneName,
                    Description = source.Description,
                    DiagramType = source.DiagramType,
                    DiagramState = parsedDiagramState,
                    ScopeEntityType = source.ScopeEntityType,
                    ScopeEntityId = source.ScopeEntityId,
                    IsShared = source.IsShared,
                    OwnerId = source.OwnerId,
                    WebSite = source.WebSite
                },
                correlationId);

            clonedDiagramId = clonedDiagram.C4DiagramId;

            // Order matters. Boundaries go first so nodes can remap their boundary ids, and nodes
            // go before connectors so both endpoints can be remapped. Each step throws
            // InvalidOperationException when a mapping is missing, which lands in the catch below.
            var boundaryIdMap = await CloneBoundariesAsync(source, clonedDiagramId, ct, correlationId);
            var nodeIdMap = await CloneNodesAsync(source, clonedDiagramId, boundaryIdMap, ct, correlationId);
            var connectorCount = await CloneConnectorsAsync(source, clonedDiagramId, nodeIdMap, ct, correlationId);

            // The counts come from the two id maps and the connector loop, so they equal the
            // numbers of boundary, node and connector rows inserted for the clone.
            return new CloneC4DiagramResult(
                clonedDiagramId,
                cloneName,
                boundaryIdMap.Count,
                nodeIdMap.Count,
                connectorCount,
                (int)parsedDiagramState);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation is turned into a message string. If the diagram
            // row was already inserted, the partial clone is first deleted through the diagram
            // service.
            if (clonedDiagramId > 0)
            {
                try
                {
                    await diagramService.DeleteAsync(clonedDiagramId, correlationId);
                }
                catch (Exception cleanupException) when (cleanupException is not OperationCanceledException)
                {
                    // If the rollback delete itself fails, the message names both the source and
                    // the partial clone id and carries the cleanup error's text instead of the
                    // original error's.
                    return $"Failed to clone C4 diagram {request.DiagramId}, and rollback of the partial clone {clonedDiagramId} also failed: {cleanupException.Message}";
                }
            }

            return $"Failed to clone C4 diagram {request.DiagramId}: {ex.Message}";
        }
        catch (OperationCanceledException) when (clonedDiagramId > 0)
        {
            // On cancellation after the diagram insert, the partial clone is deleted and the
            // cancellation is rethrown; cancellation before that insert skips this clause and
            // propagates with nothing to undo.
            await diagramService.DeleteAsync(clonedDiagramId, correlationId);
            throw;
        }
    }

    /// <summary>
    /// Adds a boundary to a diagram.
    /// </summary>
    /// <param name="request">The create boundary request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The inserted boundary or validation/not-found message.</returns>
    public async Task<object> AddBoundaryAsync(CreateC4DiagramBoundaryRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        // Boundaries require a display name, unlike nodes, where displayName is optional.
        if (string.IsNullOrWhiteSpace(request.DisplayName))
        {
            return "Boundary displayName is required.";
        }

        if (request.Alias is not null && string.IsNullOrWhiteSpace(request.Alias))
        {
            return "When supplied, boundary alias must not be empty.";
        }

        // The type is validated before the diagram lookup, so a bad type is reported even for an
        // unknown diagram id.
        if (!TryMapToolBoundaryType(request.BoundaryType, out var parsedBoundaryType))
        {
            return $"Boundary type '{request.BoundaryType}' is invalid. Supported values are 1=System, 2=Container, 3=Enterprise, and 4=Generic.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // The default alias is 'bnd_' plus the current boundary count plus one; for example, a
        // diagram with 3 boundaries gives 'bnd_4'. A null Boundaries collection counts as 0, and
        // the generated alias is not compared with existing aliases here. The parent and domain
        // ids are stored as supplied.
        var boundary = new Gallerel.Libraries.Model.Config.C4DiagramBoundaryModel
        {
            C4DiagramId = request.DiagramId,
            Alias = request.Alias?.Trim() ?? $"bnd_{(diagram.Boundaries?.Count ?? 0) + 1}",
            DisplayName = request.DisplayName.Trim(),
            BoundaryType = (int)parsedBoundaryType,
            ParentC4DiagramBoundaryId = request.ParentBoundaryId,
            DomainId = request.DomainId,
            Description = request.Description,
            BoundaryOrder = request.BoundaryOrder,
            IsSubjectBoundary = request.IsSubjectBoundary
        };

        // The returned id is written back so the boundary returned to the caller carries it.
        boundary.C4DiagramBoundaryId = await boundaryRepository.InsertAsync(boundary, correlationId);
        return boundary;
    }

    /// <summary>
    /// Updates a boundary on a diagram.
    /// </summary>
    /// <param name="request">The update boundary request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated boundary or validation/not-found message.</returns>
    public async Task<object> UpdateBoundaryAsync(UpdateC4DiagramBoundaryRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        if (request.DisplayName is not null && string.IsNullOrWhiteSpace(request.DisplayName))
        {
            return "When supplied, boundary displayName must not be empty.";
        }

        if (request.Alias is not null && string.IsNullOrWhiteSpace(request.Alias))
        {
            return "When supplied, boundary alias must not be empty.";
        }

        // Every field is optional, but an update that supplies none of them is rejected before any
        // lookup.
        if (request.DisplayName is null
            && request.Alias is null
            && request.BoundaryType is null
            && request.ParentBoundaryId is null
            && request.DomainId is null
            && request.Description is null
            && request.BoundaryOrder is null
            && request.IsSubjectBoundary is null)
        {
            return "At least one boundary field must be supplied.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // The boundary is searched for only within the loaded diagram, so an id that belongs to
        // another diagram is reported as not found.
        var boundary = diagram.Boundaries.FirstOrDefault(item => item.C4DiagramBoundaryId == request.BoundaryId);

        if (boundary is null)
        {
            return $"No C4 boundary found with ID {request.BoundaryId} in diagram {request.DiagramId}.";
        }

        // Holds the default until a supplied type is mapped; it is written to the boundary only
        // when request.BoundaryType has a value.
        var parsedBoundaryType = default(Gallerel.Libraries.Model.Config.Types.C4BoundaryType);

        if (request.BoundaryType is not null)
        {
            if (!TryMapToolBoundaryType(request.BoundaryType.Value, out parsedBoundaryType))
            {
                return $"Boundary type '{request.BoundaryType.Value}' is invalid. Supported values are 1=System, 2=Container, 3=Enterprise, and 4=Generic.";
            }
        }

        // For each field, null means keep the stored value, so the parent, domain, description and
        // order cannot be set back to null through this method.
        boundary.DisplayName = request.DisplayName?.Trim() ?? boundary.DisplayName;
        boundary.Alias = request.Alias?.Trim() ?? boundary.Alias;
        boundary.BoundaryType = request.BoundaryType.HasValue ? (int)parsedBoundaryType : boundary.BoundaryType;
        boundary.ParentC4DiagramBoundaryId = request.ParentBoundaryId ?? boundary.ParentC4DiagramBoundaryId;
        boundary.DomainId = request.DomainId ?? boundary.DomainId;
        boundary.Description = request.Description ?? boundary.Description;
        boundary.BoundaryOrder = request.BoundaryOrder ?? boundary.BoundaryOrder;
        boundary.IsSubjectBoundary = request.IsSubjectBoundary ?? boundary.IsSubjectBoundary;

        // The instance taken from the loaded diagram is changed in place, saved, and returned.
        await boundaryRepository.UpdateAsync(boundary, correlationId);
        return boundary;
    }

    /// <summary>
    /// Permanently deletes a boundary from a diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="boundaryId">The boundary identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A user-facing confirmation or not-found message.</returns>
    public async Task<string> DeleteBoundaryAsync(int diagramId, int boundaryId, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // Checking membership in the loaded diagram stops a boundary from another diagram being
        // deleted through this diagram id.
        var boundary = diagram.Boundaries.FirstOrDefault(item => item.C4DiagramBoundaryId == boundaryId);

        if (boundary is null)
        {
            return $"No C4 boundary found with ID {boundaryId} in diagram {diagramId}.";
        }

        // The message's statement about node assignments describes what
        // boundaryRepository.DeleteAsync does; this method touches no nodes itself.
        await boundaryRepository.DeleteAsync(boundaryId, correlationId);
        return $"C4 boundary {boundaryId} ('{boundary.DisplayName}') was permanently deleted. Nodes assigned to this boundary will lose their boundary assignment but will not be deleted.";
    }

    /// <summary>
    /// Adds a node to a diagram.
    /// </summary>
    /// <param name="request">The create node request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The inserted node or validation/not-found message.</returns>
    public async Task<object> AddNodeAsync(CreateC4DiagramNodeRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        // DisplayName is optional for nodes, but when it is supplied it must contain
        // non-whitespace text.
        if (request.DisplayName is not null && string.IsNullOrWhiteSpace(request.DisplayName))
        {
            return "When supplied, node displayName must not be empty.";
        }

        if (request.Alias is not null && string.IsNullOrWhiteSpace(request.Alias))
        {
            return "When supplied, node alias must not be empty.";
        }

        if (!TryMapToolNodeElementKind(request.ElementKind, out var parsedElementKind))
        {
            return $"Element kind '{request.ElementKind}' is invalid. Supported values are 0=Person, 1=SoftwareSystem, 2=Container, and 3=Component.";
        }

        // A null repository entity type becomes 0 (None), which always maps, so this message only
        // appears for a supplied unknown code.
        if (!TryMapToolNodeEntityType(request.RepositoryEntityType ?? 0, out var parsedRepositoryEntityType))
        {
            return $"Repository entity type '{request.RepositoryEntityType}' is invalid. Supported values are 0=None, 1=System, and 2=Service.";
        }

        // LifecycleState is required here and must be 1 (Active) or 2 (Draft).
        if (!TryMapToolNodeLifecycleState(request.LifecycleState, out var parsedLifecycleState))
        {
            return $"Lifecycle state '{request.LifecycleState}' is invalid. Supported values are 1=Active and 2=Draft.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // The default alias joins the element kind prefix with the node count plus one; for
        // example, a Container on a diagram with 5 nodes gets 'ctr_6'. Text fields are trimmed,
        // while BoundaryId and RepositoryEntityId are stored as supplied.
        var node = new Gallerel.Libraries.Model.Config.C4DiagramNodeModel
        {
            C4DiagramId = request.DiagramId,
            C4DiagramBoundaryId = request.BoundaryId,
            Alias = request.Alias?.Trim() ?? $"{GetNodeAliasPrefix(parsedElementKind)}_{(diagram.Nodes?.Count ?? 0) + 1}",
            DisplayName = request.DisplayName?.Trim(),
            C4ElementKind = parsedElementKind,
            RepositoryEntityType = parsedRepositoryEntityType,
            RepositoryEntityId = request.RepositoryEntityId,
            Technology = request.Technology?.Trim(),
            Description = request.Description?.Trim(),
            LifecycleState = (int)parsedLifecycleState,
            NodeOrder = request.NodeOrder
        };

        // The id returned by the repository is written back so the returned node carries it.
        node.C4DiagramNodeId = await nodeRepository.InsertAsync(node, correlationId);
        return node;
    }

    /// <summary>
    /// Updates a node on a diagram.
    /// </summary>
    /// <param name="request">The update node request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated node or validation/not-found message.</returns>
    public async Task<object> UpdateNodeAsync(UpdateC4DiagramNodeRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        if (request.DisplayName is not null && string.IsNullOrWhiteSpace(request.DisplayName))
        {
            return "When supplied, node displayName must not be empty.";
        }

        if (request.Alias is not null && string.IsNullOrWhiteSpace(request.Alias))
        {
            return "When supplied, node alias must not be empty.";
        }

        // All ten fields are optional, but at least one must be supplied.
        if (request.ElementKind is null
            && request.DisplayName is null
            && request.Alias is null
            && request.BoundaryId is null
            && request.RepositoryEntityType is null
            && request.RepositoryEntityId is null
            && request.Technology is null
            && request.Description is null
            && request.LifecycleState is null
            && request.NodeOrder is null)
        {
            return "At least one node field must be supplied.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // The node is searched for only within the loaded diagram, so a node id from another
        // diagram is reported as not found.
        var node = diagram.Nodes.FirstOrDefault(item => item.C4DiagramNodeId == request.NodeId);

        if (node is null)
        {
            return $"No C4 node found with ID {request.NodeId} in diagram {request.DiagramId}.";
        }

        // Each parsed value starts as the stored value and is replaced only when the matching
        // request field is supplied and valid. The first invalid code returns a message before any
        // field is changed.
        var parsedElementKind = node.C4ElementKind;

        if (request.ElementKind is not null)
        {
            if (!TryMapToolNodeElementKind(request.ElementKind.Value, out parsedElementKind))
            {
                return $"Element kind '{request.ElementKind.Value}' is invalid. Supported values are 0=Person, 1=SoftwareSystem, 2=Container, and 3=Component.";
            }
        }

        var parsedRepositoryEntityType = node.RepositoryEntityType;

        if (request.RepositoryEntityType is not null)
        {
            if (!TryMapToolNodeEntityType(request.RepositoryEntityType.Value, out parsedRepositoryEntityType))
            {
                return $"Repository entity type '{request.RepositoryEntityType.Value}' is invalid. Supported values are 0=None, 1=System, and 2=Service.";
            }
        }

        // The stored int is cast to LifecycleState so it can share the out variable with
        // TryMapToolNodeLifecycleState.
        var parsedLifecycleState = (Gallerel.Libraries.Model.Config.Types.LifecycleState)node.LifecycleState;

        if (request.LifecycleState is not null)
        {
            if (!TryMapToolNodeLifecycleState(request.LifecycleState.Value, out parsedLifecycleState))
            {
                return $"Lifecycle state '{request.LifecycleState.Value}' is invalid. Supported values are 1=Active and 2=Draft.";
            }
        }

        // Assignments begin only after all three codes have been validated, so a rejected request
        // leaves the loaded node untouched.
        node.C4ElementKind = request.ElementKind is not null ? parsedElementKind : node.C4ElementKind;

        node.DisplayName = request.DisplayName?.Trim() ?? node.DisplayName;
        node.Alias = request.Alias?.Trim() ?? node.Alias;
        // A null BoundaryId keeps the current boundary, so a node cannot be taken out of all
        // boundaries through this method. A new boundary id is stored without being checked
        // against the diagram.
        node.C4DiagramBoundaryId = request.BoundaryId ?? node.C4DiagramBoundaryId;
        node.RepositoryEntityType = request.RepositoryEntityType is not null ? parsedRepositoryEntityType : node.RepositoryEntityType;
        node.RepositoryEntityId = request.RepositoryEntityId ?? node.RepositoryEntityId;
        node.Technology = request.Technology?.Trim() ?? node.Technology;
        node.Description = request.Description?.Trim() ?? node.Description;
        node.LifecycleState = request.LifecycleState is not null ? (int)parsedLifecycleState : node.LifecycleState;
        node.NodeOrder = request.NodeOrder ?? node.NodeOrder;

        await nodeRepository.UpdateAsync(node, correlationId);
        return node;
    }

    /// <summary>
    /// Permanently deletes a node from a diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="nodeId">The node identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A user-facing confirmation or not-found message.</returns>
    public async Task<string> DeleteNodeAsync(int diagramId, int nodeId, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        var node = diagram.Nodes.FirstOrDefault(item => item.C4DiagramNodeId == nodeId);

        if (node is null)
        {
            return $"No C4 node found with ID {nodeId} in diagram {diagramId}.";
        }

        // The row is deleted before the label is built, which works because the label reads the
        // node instance already loaded in memory.
        await nodeRepository.DeleteAsync(nodeId, correlationId);
        // The label falls back from DisplayName to EntityName to Alias, since nodes can be created
        // without a display name.
        var nodeLabel = node.DisplayName ?? node.EntityName ?? node.Alias;

        return $"C4 node {nodeId} ('{nodeLabel}') was permanently deleted together with all connectors that referenced it as a source or target.";
    }

    /// <summary>
    /// Adds a connector to a diagram.
    /// </summary>
    /// <param name="request">The create connector request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The inserted connector or validation/not-found message.</returns>
    public async Task<object> AddConnectorAsync(CreateC4DiagramConnectorRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        if (request.Label is not null && string.IsNullOrWhiteSpace(request.Label))
        {
            return "When supplied, connector label must not be empty.";
        }

        if (request.Protocol is not null && string.IsNullOrWhiteSpace(request.Protocol))
        {
            return "When supplied, connector protocol must not be empty.";
        }

        // Direction is required on create, and an unknown code fails before the diagram lookup.
        if (!TryMapToolConnectorDirection(request.Direction, out var parsedDirection))
        {
            return $"Direction '{request.Direction}' is invalid. Supported values are 1=left-to-right and 2=right-to-left.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        // Both endpoints must be nodes of this diagram; a connector whose source and target are
        // the same node passes both checks.
        if (!ContainsNode(diagram, request.SourceNodeId))
        {
            return $"No source C4 node found with ID {request.SourceNodeId} in diagram {request.DiagramId}.";
        }

        if (!ContainsNode(diagram, request.TargetNodeId))
        {
            return $"No target C4 node found with ID {request.TargetNodeId} in diagram {request.DiagramId}.";
        }

        var connector = new Gallerel.Libraries.Model.Config.C4DiagramConnectorModel
        {
            C4DiagramId = request.DiagramId,
            SourceC4DiagramNodeId = request.SourceNodeId,
            TargetC4DiagramNodeId = request.TargetNodeId,
            Label = request.Label?.Trim(),
            Protocol = request.Protocol?.Trim(),
            Direction = (int)parsedDirection,
            IsBidirectional = request.IsBidirectional,
            IsDashed = request.IsDashed,
            MessageTypeId = request.MessageTypeId,
            RelOrder = request.RelOrder
        };

        // The connector is written through the diagram service, not a repository, and the returned
        // row is re-mapped so that its Direction uses tool codes 1 and 2.
        var insertedConnector = await diagramService.InsertConnectorAsync(connector, correlationId);
        return MapConnectorForTool(insertedConnector);
    }

    /// <summary>
    /// Updates a connector on a diagram.
    /// </summary>
    /// <param name="request">The update connector request.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated connector or validation/not-found message.</returns>
    public async Task<object> UpdateConnectorAsync(UpdateC4DiagramConnectorRequest request, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        if (request.Label is not null && string.IsNullOrWhiteSpace(request.Label))
        {
            return "When supplied, connector label must not be empty.";
        }

        if (request.Protocol is not null && string.IsNullOrWhiteSpace(request.Protocol))
        {
            return "When supplied, connector protocol must not be empty.";
        }

        // Nine optional fields; at least one must be supplied.
        if (request.SourceNodeId is null
            && request.TargetNodeId is null
            && request.Label is null
            && request.Protocol is null
            && request.Direction is null
            && request.IsBidirectional is null
            && request.IsDashed is null
            && request.MessageTypeId is null
            && request.RelOrder is null)
        {
            return "At least one connector field must be supplied.";
        }

        var diagram = await diagramService.GetByIdAsync(request.DiagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {request.DiagramId}.";
        }

        var connector = diagram.Connectors.FirstOrDefault(item => item.C4DiagramConnectorId == request.ConnectorId);

        if (connector is null)
        {
            return $"No C4 connector found with ID {request.ConnectorId} in diagram {request.DiagramId}.";
        }

        // Starts as the stored direction cast to the enum and is replaced only by a supplied,
        // valid direction code.
        var parsedDirection = (Gallerel.Libraries.Model.Config.Types.C4RelationshipDirection)connector.Direction;

        if (request.Direction is not null)
        {
            if (!TryMapToolConnectorDirection(request.Direction.Value, out parsedDirection))
            {
                return $"Direction '{request.Direction.Value}' is invalid. Supported values are 1=left-to-right and 2=right-to-left.";
            }
        }

        // Only endpoints that are being changed are checked against the diagram's nodes; an
        // omitted endpoint keeps its stored value.
        if (request.SourceNodeId is not null && !ContainsNode(diagram, request.SourceNodeId.Value))
        {
            return $"No source C4 node found with ID {request.SourceNodeId.Value} in diagram {request.DiagramId}.";
        }

        if (request.TargetNodeId is not null && !ContainsNode(diagram, request.TargetNodeId.Value))
        {
            return $"No target C4 node found with ID {request.TargetNodeId.Value} in diagram {request.DiagramId}.";
        }

        connector.SourceC4DiagramNodeId = request.SourceNodeId ?? connector.SourceC4DiagramNodeId;
        connector.TargetC4DiagramNodeId = request.TargetNodeId ?? connector.TargetC4DiagramNodeId;
        connector.Label = request.Label?.Trim() ?? connector.Label;
        connector.Protocol = request.Protocol?.Trim() ?? connector.Protocol;
        connector.Direction = request.Direction is not null ? (int)parsedDirection : connector.Direction;
        connector.IsBidirectional = request.IsBidirectional ?? connector.IsBidirectional;
        connector.IsDashed = request.IsDashed ?? connector.IsDashed;
        connector.MessageTypeId = request.MessageTypeId ?? connector.MessageTypeId;
        connector.RelOrder = request.RelOrder ?? connector.RelOrder;

        // The service result, not the edited instance, is mapped for the tool, so Direction comes
        // back as tool code 1 or 2.
        var updatedConnector = await diagramService.UpdateConnectorAsync(connector, correlationId);
        return MapConnectorForTool(updatedConnector);
    }

    /// <summary>
    /// Permanently deletes a connector from a diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="connectorId">The connector identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A user-facing confirmation or not-found message.</returns>
    public async Task<string> DeleteConnectorAsync(int diagramId, int connectorId, CancellationToken ct = default)
    {
        var correlationId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        var connector = diagram.Connectors.FirstOrDefault(item => item.C4DiagramConnectorId == connectorId);

        if (connector is null)
        {
            return $"No C4 connector found with ID {connectorId} in diagram {diagramId}.";
        }

        await diagramService.DeleteConnectorAsync(connectorId, correlationId);
        // The label falls back to Protocol and then to the endpoint ids; for example, a connector
        // from node 12 to node 15 with neither label nor protocol reads '12->15'.
        var connectorLabel = connector.Label ?? connector.Protocol ?? $"{connector.SourceC4DiagramNodeId}->{connector.TargetC4DiagramNodeId}";

        return $"C4 connector {connectorId} ('{connectorLabel}') was permanently deleted.";
    }

    /// <summary>
    /// Lists tags directly applied to a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The direct diagram tags, or a not-found message.</returns>
    public async Task<object> GetDiagramTagsAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Each tag method confirms that the diagram exists first, so a missing id yields a message
        // instead of a service call.
        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        return await diagramService.GetTagsByC4DiagramIdAsync(diagramId);
    }

    /// <summary>
    /// Adds an existing tag directly to a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="tagId">The tag identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated direct tag list, or a not-found message.</returns>
    public async Task<object> AddDiagramTagAsync(int diagramId, int tagId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // The tag id is not validated here. It goes to the service with a fresh correlation id,
        // and the direct tag list is then read again and returned.
        await diagramService.InsertTagInC4DiagramAsync(tagId, diagramId, Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
        return await diagramService.GetTagsByC4DiagramIdAsync(diagramId);
    }

    /// <summary>
    /// Removes a tag directly from a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="tagId">The tag identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated direct tag list, or a not-found message.</returns>
    public async Task<object> RemoveDiagramTagAsync(int diagramId, int tagId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // Removal is followed by a fresh read, so the result reflects the service's state after
        // the delete.
        await diagramService.DeleteTagInC4DiagramAsync(tagId, diagramId, Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
        return await diagramService.GetTagsByC4DiagramIdAsync(diagramId);
    }

    /// <summary>
    /// Replaces the full direct tag set for a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="tagIds">The tag identifiers that should remain after replacement.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated direct tag list, or a not-found message.</returns>
    public async Task<object> ReplaceDiagramTagsAsync(int diagramId, IReadOnlyCollection<int> tagIds, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // The whole collection goes to the service in one call, and the result is the tag list
        // read back afterwards.
        await diagramService.ReplaceTagsInC4DiagramAsync(diagramId, tagIds, Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
        return await diagramService.GetTagsByC4DiagramIdAsync(diagramId);
    }

    /// <summary>
    /// Lists custom metadata definitions that can be attached directly to C4 diagrams.
    /// </summary>
    /// <param name="filter">Optional metadata name or description filter.</param>
    /// <param name="take">Maximum number of definitions to return.</param>
    /// <param name="skip">Number of definitions to skip before returning results.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The available metadata definitions.</returns>
    public Task<IReadOnlyList<Gallerel.Libraries.Model.Config.CustomMetaData>> ListAvailableCustomMetadataDefinitionsAsync(
        string? filter,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        (take, skip) = PagingHelper.Normalize(take, skip);

        // The repository call is synchronous, so the result is built eagerly and wrapped with
        // Task.FromResult instead of awaited.
        var definitions = customMetadataRepository.GetDefinitions();

        // A null or whitespace-only filter is ignored. Otherwise a definition matches on its own
        // name or description, or on any of its custom values' value or description.
        if (!string.IsNullOrWhiteSpace(filter))
        {
            definitions = definitions
                .Where(item => MatchesCustomMetadataFilter(item, filter))
                .ToList();
        }

        // Paging applies after filtering, so skip and take count only the definitions that
        // matched.
        return Task.FromResult<IReadOnlyList<Gallerel.Libraries.Model.Config.CustomMetaData>>(
            definitions
                .Skip(skip)
                .Take(take)
                .ToList());
    }

    /// <summary>
    /// Lists custom metadata attached directly to a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The direct custom metadata links, or a not-found message.</returns>
    public async Task<object> GetDiagramCustomMetadataAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        // Returns the repository's direct links for the diagram, or a not-found string when the
        // diagram is missing.
        return diagram is null
            ? $"No C4 diagram found with ID {diagramId}."
            : customMetadataRepository.GetByDiagramId(diagramId);
    }

    /// <summary>
    /// Attaches an existing custom metadata definition directly to a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="customValueId">The custom value identifier to attach.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated direct custom metadata links, or a not-found message.</returns>
    public async Task<object> AttachCustomMetadataAsync(int diagramId, int customValueId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // This tool passes the literal true as the third argument. Attach runs synchronously, and
        // the link list is then read back for the result.
        customMetadataRepository.Attach(
            diagramId,
            customValueId,
            true,
            Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

        return customMetadataRepository.GetByDiagramId(diagramId);
    }

    /// <summary>
    /// Detaches a custom metadata definition directly from a C4 diagram.
    /// </summary>
    /// <param name="diagramId">The diagram identifier.</param>
    /// <param name="customValueId">The custom value identifier to detach.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The updated direct custom metadata links, or a not-found message.</returns>
    public async Task<object> DetachCustomMetadataAsync(int diagramId, int customValueId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await diagramService.GetByIdAsync(diagramId);

        if (diagram is null)
        {
            return $"No C4 diagram found with ID {diagramId}.";
        }

        // Any return from Detach is not used; the caller sees only the link list read afterwards.
        customMetadataRepository.Detach(
            diagramId,
            customValueId,
            Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

        return customMetadataRepository.GetByDiagramId(diagramId);
    }

    /// <summary>
    /// Returns a message when the diagram type breaks its scope rule, and null otherwise.
    /// SystemLandscape and Context must carry neither scope value. Container needs scopeEntityType
    /// 1 and an id, and Component needs 2 and an id. Dynamic, and any combination that fails its
    /// arm's guard, falls through to null. Example: Container with scopeEntityType 2 and id 9
    /// returns the Container message.
    /// </summary>
    private static string? ValidateCreateScopeInvariant(
        Gallerel.Libraries.Model.Config.Types.C4DiagramType diagramType,
        int? scopeEntityType,
        int? scopeEntityId)
    {
        return diagramType switch
        {
            Gallerel.Libraries.Model.Config.Types.C4DiagramType.SystemLandscape or Gallerel.Libraries.Model.Config.Types.C4DiagramType.Context when scopeEntityType is not null || scopeEntityId is not null =>
                $"{diagramType} diagrams must not specify scopeEntityType or scopeEntityId.",

            Gallerel.Libraries.Model.Config.Types.C4DiagramType.Container when scopeEntityType != SystemScopeEntityType || scopeEntityId is null =>
                $"Container diagrams must use scopeEntityType={SystemScopeEntityType} and provide a non-null scopeEntityId.",

            Gallerel.Libraries.Model.Config.Types.C4DiagramType.Component when scopeEntityType != ServiceScopeEntityType || scopeEntityId is null =>
                $"Component diagrams must use scopeEntityType={ServiceScopeEntityType} and provide a non-null scopeEntityId.",

            _ => null
        };
    }

    /// <summary>
    /// Accepts only values that are both defined members of C4DiagramType and within 0 to 4, so any
    /// defined member outside that range is refused as well. On failure, the out value is the
    /// default.
    /// </summary>
    private static bool TryParseDiagramType(
        int diagramType,
        out Gallerel.Libraries.Model.Config.Types.C4DiagramType parsedDiagramType)
    {
        if (Enum.IsDefined(typeof(Gallerel.Libraries.Model.Config.Types.C4DiagramType), diagramType) && diagramType is >= 0 and <= 4)
        {
            parsedDiagramType = (Gallerel.Libraries.Model.Config.Types.C4DiagramType)diagramType;
            return true;
        }

        parsedDiagramType = default;
        return false;
    }

    /// <summary>
    /// Accepts any defined member of C4DiagramState, with no extra range check; on failure, the out
    /// value is the default.
    /// </summary>
    private static bool TryParseDiagramState(
        int diagramState,
        out Gallerel.Libraries.Model.Config.Types.C4DiagramState parsedDiagramState)
    {
        if (Enum.IsDefined(typeof(Gallerel.Libraries.Model.Config.Types.C4DiagramState), diagramState))
        {
            parsedDiagramState = (Gallerel.Libraries.Model.Config.Types.C4DiagramState)diagramState;
            return true;
        }

        parsedDiagramState = default;
        return false;
    }

    /// <summary>
    /// The name is passed as the service's text filter to narrow the candidates. Each candidate is
    /// then matched exactly, ignoring case, and only within the given set, so a longer name that
    /// merely contains the text does not count as a conflict.
    /// </summary>
    private async Task<bool> DiagramNameExistsInSetAsync(int setId, string name, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var diagrams = await diagramService.GetAllAsync(
            null,
            null,
            -1,
            -1,
            name,
            "Name",
            null,
            null);

        return diagrams.Any(diagram =>
            diagram.C4DiagramSetId == setId
            && string.Equals(diagram.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Inserts the source boundaries parent-first and returns a map from source id to cloned id.
    /// Each pass walks the pending list backwards, so RemoveAt never shifts an entry not yet
    /// visited, and inserts every root or boundary whose parent is already mapped. Example: the
    /// list [A, B child of A, C child of B] takes three passes, inserting A, then B, then C.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, int>> CloneBoundariesAsync(
        Gallerel.Libraries.Model.Config.C4DiagramModel source,
        int clonedDiagramId,
        CancellationToken ct,
        Guid correlationId)
    {
        var boundaryIdMap = new Dictionary<int, int>();
        var pendingBoundaries = source.Boundaries.ToList();

        // Each pass inserts at least one boundary or throws, so the loop ends after at most as
        // many passes as there are boundaries.
        while (pendingBoundaries.Count > 0)
        {
            var clonedInThisPass = 0;

            for (var index = pendingBoundaries.Count - 1; index >= 0; index--)
            {
                ct.ThrowIfCancellationRequested();

                var boundary = pendingBoundaries[index];

                // A boundary whose parent is not yet cloned stays pending for the next pass.
                if (boundary.ParentC4DiagramBoundaryId is int parentId && !boundaryIdMap.ContainsKey(parentId))
                {
                    continue;
                }

                // The parent id is swapped for its cloned id; this lookup cannot miss, because the
                // check above already required the parent to be in the map.
                var clonedBoundary = new Gallerel.Libraries.Model.Config.C4DiagramBoundaryModel
                {
                    C4DiagramId = clonedDiagramId,
                    Alias = boundary.Alias,
                    DisplayName = boundary.DisplayName,
                    BoundaryType = boundary.BoundaryType,
                    ParentC4DiagramBoundaryId = boundary.ParentC4DiagramBoundaryId is int sourceParentId
                        ? boundaryIdMap[sourceParentId]
                        : null,
                    DomainId = boundary.DomainId,
                    Description = boundary.Description,
                    BoundaryOrder = boundary.BoundaryOrder,
                    Height = boundary.Height,
                    IsSubjectBoundary = boundary.IsSubjectBoundary,
                    C4ComponentTypeId = boundary.C4ComponentTypeId
                };

                boundaryIdMap[boundary.C4DiagramBoundaryId] = await boundaryRepository.InsertAsync(clonedBoundary, correlationId);
                pendingBoundaries.RemoveAt(index);
                clonedInThisPass++;
            }

            // A pass that inserts nothing means some parent can never be mapped, as with a cycle
            // or a parent id outside this diagram, and it fails the clone so the caller rolls
            // back.
            if (clonedInThisPass == 0)
            {
                throw new InvalidOperationException($"Could not resolve parent boundary mappings while cloning diagram {source.C4DiagramId}.");
            }
        }

        return boundaryIdMap;
    }

    /// <summary>
    /// Nodes are cloned in source order, including position, size and component type. Each node's
    /// boundary must already be in the boundary map.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, int>> CloneNodesAsync(
        Gallerel.Libraries.Model.Config.C4DiagramModel source,
        int clonedDiagramId,
        IReadOnlyDictionary<int, int> boundaryIdMap,
        CancellationToken ct,
        Guid correlationId)
    {
        var nodeIdMap = new Dictionary<int, int>();

        foreach (var node in source.Nodes)
        {
            ct.ThrowIfCancellationRequested();

            int? clonedBoundaryId = null;

            if (node.C4DiagramBoundaryId is int boundaryId)
            {
                // Throws instead of dropping the node's boundary, so one missing mapping fails the
                // whole clone.
                if (!boundaryIdMap.TryGetValue(boundaryId, out var mappedBoundaryId))
                {
                    throw new InvalidOperationException($"Could not remap boundary {boundaryId} for node {node.C4DiagramNodeId}.");
                }

                clonedBoundaryId = mappedBoundaryId;
            }

            var clonedNode = new Gallerel.Libraries.Model.Config.C4DiagramNodeModel
            {
                C4DiagramId = clonedDiagramId,
                C4DiagramBoundaryId = clonedBoundaryId,
                Alias = node.Alias,
                DisplayName = node.DisplayName,
                C4ElementKind = node.C4ElementKind,
                RepositoryEntityType = node.RepositoryEntityType,
                RepositoryEntityId = node.RepositoryEntityId,
                Technology = node.Technology,
                Description = node.Description,
                X = node.X,
                Y = node.Y,
                Width = node.Width,
                Height = node.Height,
                C4ComponentTypeId = node.C4ComponentTypeId,
                LifecycleState = node.LifecycleState,
                NodeOrder = node.NodeOrder
            };

            // Records source node id to cloned node id for the connector step.
            nodeIdMap[node.C4DiagramNodeId] = await nodeRepository.InsertAsync(clonedNode, correlationId);
        }

        return nodeIdMap;
    }

    /// <summary>
    /// Every connector needs both endpoints in the node map; the count returned equals the
    /// connectors inserted.
    /// </summary>
    private async Task<int> CloneConnectorsAsync(
        Gallerel.Libraries.Model.Config.C4DiagramModel source,
        int clonedDiagramId,
        IReadOnlyDictionary<int, int> nodeIdMap,
        CancellationToken ct,
        Guid correlationId)
    {
        var connectorCount = 0;

        foreach (var connector in source.Connectors)
        {
            ct.ThrowIfCancellationRequested();

            if (!nodeIdMap.TryGetValue(connector.SourceC4DiagramNodeId, out var mappedSourceNodeId))
            {
                throw new InvalidOperationException($"Could not remap source node {connector.SourceC4DiagramNodeId} for connector {connector.C4DiagramConnectorId}.");
            }

            if (!nodeIdMap.TryGetValue(connector.TargetC4DiagramNodeId, out var mappedTargetNodeId))
            {
                throw new InvalidOperationException($"Could not remap target node {connector.TargetC4DiagramNodeId} for connector {connector.C4DiagramConnectorId}.");
            }

            // Direction is copied as stored, without the tool-code mapping used on the add and
            // update paths, while the endpoints are the remapped ids.
            var clonedConnector = new Gallerel.Libraries.Model.Config.C4DiagramConnectorModel
            {
                C4DiagramId = clonedDiagramId,
                SourceC4DiagramNodeId = mappedSourceNodeId,
                TargetC4DiagramNodeId = mappedTargetNodeId,
                Label = connector.Label,
                Protocol = connector.Protocol,
                Direction = connector.Direction,
                X1 = connector.X1,
                Y1 = connector.Y1,
                X2 = connector.X2,
                Y2 = connector.Y2,
                IsBidirectional = connector.IsBidirectional,
                IsDashed = connector.IsDashed,
                MessageTypeId = connector.MessageTypeId,
                RelOrder = connector.RelOrder
            };

            await diagramService.InsertConnectorAsync(clonedConnector, correlationId);
            connectorCount++;
        }

        return connectorCount;
    }

    /// <summary>
    /// Maps tool boundary codes to C4BoundaryType, with container code 2 yielding Subject; any
    /// unknown code sets the default and returns false.
    /// </summary>
    private static bool TryMapToolBoundaryType(
        int boundaryType,
        out Gallerel.Libraries.Model.Config.Types.C4BoundaryType parsedBoundaryType)
    {
        switch (boundaryType)
        {
            case ToolBoundaryTypeSystem:
                parsedBoundaryType = Gallerel.Libraries.Model.Config.Types.C4BoundaryType.System;
                return true;
            case ToolBoundaryTypeContainer:
                parsedBoundaryType = Gallerel.Libraries.Model.Config.Types.C4BoundaryType.Subject;
                return true;
            case ToolBoundaryTypeEnterprise:
                parsedBoundaryType = Gallerel.Libraries.Model.Config.Types.C4BoundaryType.Enterprise;
                return true;
            case ToolBoundaryTypeGeneric:
                parsedBoundaryType = Gallerel.Libraries.Model.Config.Types.C4BoundaryType.Generic;
                return true;
            default:
                parsedBoundaryType = default;
                return false;
        }
    }

    /// <summary>
    /// Tool element kind codes 0 to 3 map to the members of the same name; any other code sets the
    /// default and returns false.
    /// </summary>
    private static bool TryMapToolNodeElementKind(
        int elementKind,
        out Gallerel.Libraries.Model.Config.Types.C4ElementKind parsedElementKind)
    {
        switch (elementKind)
        {
            case ToolNodeElementKindPerson:
                parsedElementKind = Gallerel.Libraries.Model.Config.Types.C4ElementKind.Person;
                return true;
            case ToolNodeElementKindSoftwareSystem:
                parsedElementKind = Gallerel.Libraries.Model.Config.Types.C4ElementKind.SoftwareSystem;
                return true;
            case ToolNodeElementKindContainer:
                parsedElementKind = Gallerel.Libraries.Model.Config.Types.C4ElementKind.Container;
                return true;
            case ToolNodeElementKindComponent:
                parsedElementKind = Gallerel.Libraries.Model.Config.Types.C4ElementKind.Component;
                return true;
            default:
                parsedElementKind = default;
                return false;
        }
    }

    /// <summary>
    /// Tool codes 0, 1 and 2 map to None, System and Service; any other code sets the default and
    /// returns false.
    /// </summary>
    private static bool TryMapToolNodeEntityType(
        int repositoryEntityType,
        out Gallerel.Libraries.Model.Config.Types.C4NodeEntityType parsedRepositoryEntityType)
    {
        switch (repositoryEntityType)
        {
            case ToolNodeEntityTypeNone:
                parsedRepositoryEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.None;
                return true;
            case ToolNodeEntityTypeSystem:
                parsedRepositoryEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.System;
                return true;
            case ToolNodeEntityTypeService:
                parsedRepositoryEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType.Service;
                return true;
            default:
                parsedRepositoryEntityType = default;
                return false;
        }
    }

    /// <summary>
    /// Only codes 1 and 2 map, to Active and Draft; any other code sets the default and returns
    /// false.
    /// </summary>
    private static bool TryMapToolNodeLifecycleState(
        int lifecycleState,
        out Gallerel.Libraries.Model.Config.Types.LifecycleState parsedLifecycleState)
    {
        switch (lifecycleState)
        {
            case ToolNodeLifecycleStateActive:
                parsedLifecycleState = Gallerel.Libraries.Model.Config.Types.LifecycleState.Active;
                return true;
            case ToolNodeLifecycleStateDraft:
                parsedLifecycleState = Gallerel.Libraries.Model.Config.Types.LifecycleState.Draft;
                return true;
            default:
                parsedLifecycleState = default;
                return false;
        }
    }

    /// <summary>
    /// Code 1 maps to DTR and code 2 maps to RTL; MapConnectorForTool performs the reverse mapping
    /// on results.
    /// </summary>
    private static bool TryMapToolConnectorDirection(
        int direction,
        out Gallerel.Libraries.Model.Config.Types.C4RelationshipDirection parsedDirection)
    {
        switch (direction)
        {
            case ToolConnectorDirectionLeftToRight:
                parsedDirection = Gallerel.Libraries.Model.Config.Types.C4RelationshipDirection.DTR;
                return true;
            case ToolConnectorDirectionRightToLeft:
                parsedDirection = Gallerel.Libraries.Model.Config.Types.C4RelationshipDirection.RTL;
                return true;
            default:
                parsedDirection = default;
                return false;
        }
    }

    /// <summary>
    /// Linear search of the loaded diagram's nodes, used to keep connector endpoints within one
    /// diagram.
    /// </summary>
    private static bool ContainsNode(Gallerel.Libraries.Model.Config.C4DiagramModel diagram, int nodeId)
    {
        return diagram.Nodes.Any(item => item.C4DiagramNodeId == nodeId);
    }

    /// <summary>
    /// Builds a new connector with the same fields as the service result except Direction, which is
    /// turned back into a tool code. A stored RTL becomes 2, and every other stored value becomes
    /// 1, so an unknown or default direction reads as left-to-right.
    /// </summary>
    private static Gallerel.Libraries.Model.Config.C4DiagramConnectorModel MapConnectorForTool(Gallerel.Libraries.Model.Config.C4DiagramConnectorModel connector)
    {
        return new Gallerel.Libraries.Model.Config.C4DiagramConnectorModel
        {
            C4DiagramConnectorId = connector.C4DiagramConnectorId,
            C4DiagramId = connector.C4DiagramId,
            SourceC4DiagramNodeId = connector.SourceC4DiagramNodeId,
            TargetC4DiagramNodeId = connector.TargetC4DiagramNodeId,
            Label = connector.Label,
            Protocol = connector.Protocol,
            Direction = connector.Direction == (int)Gallerel.Libraries.Model.Config.Types.C4RelationshipDirection.RTL
                ? ToolConnectorDirectionRightToLeft
                : ToolConnectorDirectionLeftToRight,
            RelOrder = connector.RelOrder,
            X1 = connector.X1,
            Y1 = connector.Y1,
            X2 = connector.X2,
            Y2 = connector.Y2,
            IsBidirectional = connector.IsBidirectional,
            IsDashed = connector.IsDashed,
            MessageTypeId = connector.MessageTypeId,
            MessageTypeName = connector.MessageTypeName,
            WaypointsJson = connector.WaypointsJson,
            GenerationSource = connector.GenerationSource
        };
    }

    /// <summary>
    /// True when the filter occurs, ignoring case, in the definition's name or description, or in
    /// any custom value's value or description. A null CustomValues list gives null from the
    /// conditional call, and the == true comparison turns that into no match.
    /// </summary>
    private static bool MatchesCustomMetadataFilter(
        Gallerel.Libraries.Model.Config.CustomMetaData customMetaData,
        string filter)
    {
        return ContainsIgnoreCase(customMetaData.Name, filter)
            || ContainsIgnoreCase(customMetaData.Description, filter)
            || customMetaData.CustomValues?.Any(customValue =>
                ContainsIgnoreCase(customValue.Value, filter)
                || ContainsIgnoreCase(customValue.Description, filter)) == true;
    }

    /// <summary>
    /// Null, empty or whitespace values never match, which also keeps Contains from being called on
    /// null.
    /// </summary>
    private static bool ContainsIgnoreCase(string? value, string filter)
    {
        return !string.IsNullOrWhiteSpace(value)
            && value.Contains(filter, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gives the alias prefix by element kind for the alias that AddNodeAsync generates; any kind
    /// not listed falls back to 'elm'.
    /// </summary>
    private static string GetNodeAliasPrefix(Gallerel.Libraries.Model.Config.Types.C4ElementKind elementKind) => elementKind switch
    {
        Gallerel.Libraries.Model.Config.Types.C4ElementKind.Person => "per",
        Gallerel.Libraries.Model.Config.Types.C4ElementKind.SoftwareSystem => "sys",
        Gallerel.Libraries.Model.Config.Types.C4ElementKind.Container => "ctr",
        Gallerel.Libraries.Model.Config.Types.C4ElementKind.Component => "cmp",
        _ => "elm"
    };
}
