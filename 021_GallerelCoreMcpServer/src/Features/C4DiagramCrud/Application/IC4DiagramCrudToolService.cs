/*
 * Declares the C4 diagram editing surface. It covers diagram headers, the boundaries, nodes and
 * connectors inside a diagram, and the tags and custom metadata attached to a diagram. Description
 * attributes annotate the interface, each method and each scalar parameter. Creates, updates and
 * the clone take a request object. Most methods return an untyped object, deletes return a string,
 * and only the diagram list and the metadata-definition list return typed models. Every method has
 * an optional CancellationToken.
 */
using System.ComponentModel;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// The interface is internal, so it is usable only inside its own assembly and any friend
/// assemblies.
/// </summary>
[Description("Application service for C4 diagram lifecycle tools (list, get, create, update, delete, promote, clone).")]
internal interface IC4DiagramCrudToolService
{
    /// <summary>
    /// Every filter is nullable, and null skips that filter. Take and skip are plain ints with no
    /// default value in the signature, so each caller passes them. The result is a typed list of
    /// C4DiagramModel, unlike the object results of the single-diagram methods.
    /// </summary>
    [Description("List C4 diagrams with optional filtering and paging.")]
    Task<IReadOnlyList<C4DiagramModel>> ListDiagramsAsync(
        [Description("Diagram set id filter; null = no filter.")] int? setId,
        [Description("Case-insensitive substring filter against name.")] string? filter,
        [Description("Diagram type filter; null = no filter.")] int? diagramType,
        [Description("Diagram state filter; null = no filter.")] int? diagramState,
        [Description("Take (default 50).")] int take,
        [Description("Skip (default 0).")] int skip,
        CancellationToken ct = default);

    /// <summary>
    /// Returns only the header as an untyped object; the boundaries, nodes and connectors are
    /// changed through their own methods below.
    /// </summary>
    [Description("Get one C4 diagram header by id.")]
    Task<object> GetDiagramHeaderAsync(
        [Description("Diagram id.")] int diagramId,
        CancellationToken ct = default);

    /// <summary>
    /// All input arrives in CreateC4DiagramRequest, so this signature stays the same when request
    /// fields are added.
    /// </summary>
    [Description("Create a C4 diagram.")]
    Task<object> CreateDiagramAsync(CreateC4DiagramRequest request, CancellationToken ct = default);

    /// <summary>
    /// UpdateC4DiagramRequest carries both the diagram identity and the new values.
    /// </summary>
    [Description("Update a C4 diagram.")]
    Task<object> UpdateDiagramAsync(UpdateC4DiagramRequest request, CancellationToken ct = default);

    /// <summary>
    /// Returns a string rather than the deleted model, so callers get no diagram data back.
    /// </summary>
    [Description("Delete a C4 diagram.")]
    Task<string> DeleteDiagramAsync(
        [Description("Diagram id.")] int diagramId,
        CancellationToken ct = default);

    /// <summary>
    /// Takes only the id; the target state is fixed, and callers cannot choose it.
    /// </summary>
    [Description("Promote a C4 diagram to Production (state=1).")]
    Task<object> PromoteDiagramAsync(
        [Description("Diagram id.")] int diagramId,
        CancellationToken ct = default);

    /// <summary>
    /// Which parts of the source are copied depends on the Include* flags inside
    /// CloneC4DiagramRequest, not on separate parameters.
    /// </summary>
    [Description("Clone a C4 diagram with Include* flags controlling what is copied.")]
    Task<object> CloneDiagramAsync(CloneC4DiagramRequest request, CancellationToken ct = default);

    /// <summary>
    /// Boundary, node and connector methods follow the same create, update and delete shape as the
    /// diagram methods.
    /// </summary>
    [Description("Create a C4 diagram boundary.")]
    Task<object> AddBoundaryAsync(CreateC4DiagramBoundaryRequest request, CancellationToken ct = default);

    [Description("Update a C4 diagram boundary.")]
    Task<object> UpdateBoundaryAsync(UpdateC4DiagramBoundaryRequest request, CancellationToken ct = default);

    /// <summary>
    /// The delete takes both the diagram id and the boundary id, so a boundary is named together
    /// with its owning diagram.
    /// </summary>
    [Description("Delete a C4 diagram boundary.")]
    Task<string> DeleteBoundaryAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Boundary id.")] int boundaryId,
        CancellationToken ct = default);

    /// <summary>
    /// Creates a node from a CreateC4DiagramNodeRequest.
    /// </summary>
    [Description("Create a C4 diagram node.")]
    Task<object> AddNodeAsync(CreateC4DiagramNodeRequest request, CancellationToken ct = default);

    [Description("Update a C4 diagram node.")]
    Task<object> UpdateNodeAsync(UpdateC4DiagramNodeRequest request, CancellationToken ct = default);

    /// <summary>
    /// Like the boundary delete, it pairs the diagram id with the node id.
    /// </summary>
    [Description("Delete a C4 diagram node.")]
    Task<string> DeleteNodeAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Node id.")] int nodeId,
        CancellationToken ct = default);

    /// <summary>
    /// Creates a connector from a CreateC4DiagramConnectorRequest.
    /// </summary>
    [Description("Create a C4 diagram connector.")]
    Task<object> AddConnectorAsync(CreateC4DiagramConnectorRequest request, CancellationToken ct = default);

    [Description("Update a C4 diagram connector.")]
    Task<object> UpdateConnectorAsync(UpdateC4DiagramConnectorRequest request, CancellationToken ct = default);

    /// <summary>
    /// Like the other child deletes, it takes the owning diagram id alongside the connector id and
    /// returns a string.
    /// </summary>
    [Description("Delete a C4 diagram connector.")]
    Task<string> DeleteConnectorAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Connector id.")] int connectorId,
        CancellationToken ct = default);

    /// <summary>Read the set of tag IDs attached to a diagram. Empty if none.</summary>
    [Description("List tag IDs attached to a C4 diagram. Empty if none.")]
    Task<object> GetDiagramTagsAsync(
        [Description("Diagram id.")] int diagramId,
        CancellationToken ct = default);

    /// <summary>Idempotently attach a tag to a diagram (no-op if already attached).</summary>
    [Description("Idempotently attach a tag to a C4 diagram.")]
    Task<object> AddDiagramTagAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Tag id (must reference an existing TagItem; 400 if not found).")] int tagId,
        CancellationToken ct = default);

    /// <summary>Soft-delete the (diagram, tag) mapping row. No-op if not linked.</summary>
    [Description("Soft-delete the (diagram, tag) mapping row. No-op if not linked.")]
    Task<object> RemoveDiagramTagAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Tag id.")] int tagId,
        CancellationToken ct = default);

    /// <summary>Atomically replace the diagram's tag set. Idempotent for the same set.</summary>
    [Description("Atomically replace the C4 diagram's tag set. Idempotent for the same set.")]
    Task<object> ReplaceDiagramTagsAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("Desired tag id set (empty allowed — soft-deletes all current mappings).")] IReadOnlyCollection<int> tagIds,
        CancellationToken ct = default);

    /// <summary>List CustomMetaData definitions filtered by CustomFunction=gallerel.requirement.</summary>
    [Description("List CustomMetaData definitions filtered by CustomFunction=gallerel.requirement. Optionally filter by Filter or Name.")]
    Task<IReadOnlyList<CustomMetaData>> ListAvailableCustomMetadataDefinitionsAsync(
        [Description("Case-insensitive substring filter against Filter or Name; null = no filter.")] string? filter,
        [Description("Take (default 50).")] int take,
        [Description("Skip (default 0).")] int skip,
        CancellationToken ct = default);

    /// <summary>List custom-metadata values currently attached to a diagram.</summary>
    [Description("List custom-metadata values currently attached to a C4 diagram. Empty if none.")]
    Task<object> GetDiagramCustomMetadataAsync(
        [Description("Diagram id.")] int diagramId,
        CancellationToken ct = default);

    /// <summary>Attach a custom-metadata value to a diagram. Idempotent.</summary>
    [Description("Attach a custom-metadata value to a C4 diagram. Idempotent. Requires a write-scoped CustomValue (Filter=System or UserGuid=11111111-*).")]
    Task<object> AttachCustomMetadataAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("CustomValue id (must belong to a CustomMetaData where CustomFunction=gallerel.requirement; 400 if not found).")] int customValueId,
        CancellationToken ct = default);

    /// <summary>Detach a custom-metadata value from a diagram (soft-delete).</summary>
    [Description("Detach a custom-metadata value from a C4 diagram (soft-delete).")]
    Task<object> DetachCustomMetadataAsync(
        [Description("Diagram id.")] int diagramId,
        [Description("CustomValue id to detach.")] int customValueId,
        CancellationToken ct = default);
}
