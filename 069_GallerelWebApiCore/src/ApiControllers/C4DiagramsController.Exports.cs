/*
 * Serves the export and link endpoints for C4 diagrams. Every action first resolves the diagram by
 * id and returns 404 when it is absent. Text formats go to a generator and are returned as a UTF-8
 * file named after the diagram. SVG and PNG share one helper that checks renderer availability and
 * renderable content, renders Mermaid markup without icon tokens and caches the bytes for 60
 * seconds per format and id. Link actions read the diagram's links before they enrich, validate,
 * create or delete, and each write carries a fresh correlation id. A separate region classifies
 * element kinds into family labels and seeds a draft node's C4 properties from the repository
 * entity it references.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Manages C4 diagrams and their links.
/// </summary>
public partial class C4DiagramsController : ControllerBase
{
    #region Node C4 property seeding

    /// <summary>
    /// Returns true for the container instance kinds:
    /// <see cref="C4ElementKind.ContainerInstance"/> and
    /// <see cref="C4ElementKind.ContainerInstanceExternal"/>.
    /// </summary>
    private static bool IsContainerInstance(C4ElementKind k)
        => k is C4ElementKind.ContainerInstance or C4ElementKind.ContainerInstanceExternal;

    /// <summary>
    /// Returns true for the Person kinds — Person and ExternalPerson.
    /// </summary>
    private static bool IsPerson(C4ElementKind k)
        => k is C4ElementKind.Person or C4ElementKind.ExternalPerson;

    /// <summary>
    /// Returns true for the six System kinds — System, InternalSystem,
    /// ExternalSystem, DataProcessingSystem, DataProcessingSystemExternal
    /// and Message.
    /// </summary>
    private static bool IsSystem(C4ElementKind k)
        => k is C4ElementKind.System
            or C4ElementKind.InternalSystem
            or C4ElementKind.ExternalSystem
            or C4ElementKind.DataProcessingSystem
            or C4ElementKind.DataProcessingSystemExternal
            or C4ElementKind.Message;

    /// <summary>
    /// Returns true for the six Container kinds — Service, ConnectionPoint,
    /// DataProcessingContainer, ProcessingContainer, Database and
    /// ExternalContainer.
    /// </summary>
    private static bool IsContainer(C4ElementKind k)
        => k is C4ElementKind.Service
            or C4ElementKind.ConnectionPoint
            or C4ElementKind.DataProcessingContainer
            or C4ElementKind.ProcessingContainer
            or C4ElementKind.Database
            or C4ElementKind.ExternalContainer;

    /// <summary>
    /// Returns true for the six Component kinds.
    /// </summary>
    private static bool IsComponent(C4ElementKind k)
        => k is C4ElementKind.Component
            or C4ElementKind.ExternalComponent
            or C4ElementKind.PluginComponent
            or C4ElementKind.OrchestratorComponent
            or C4ElementKind.PublishSubscribeComponent
            or C4ElementKind.ContractComponent;

    /// <summary>
    /// Maps a kind value to its family label.
    /// </summary>
    private static string KindGroupLabel(C4ElementKind k)
    {
        // The three kinds in the switch each get their own label before the family predicates run.
        // Node belongs to none of the predicates, so without its case here it would fall through
        // to "Unknown".
        switch (k)
        {
            case C4ElementKind.ContainerInstance:
                return "Container Instance";
            case C4ElementKind.ContainerInstanceExternal:
                return "Container Instance (External)";
            case C4ElementKind.Node:
                return "Infrastructure Node";
        }

        // The predicates are checked in order and the first match wins; the shown families do not
        // overlap. For example, ExternalPerson gives "Person" and PublishSubscribeComponent gives
        // "Component".
        if (IsPerson(k)) return "Person";
        if (IsSystem(k)) return "System";
        if (IsContainer(k)) return "Container";
        if (IsComponent(k)) return "Component";
        // This is the fallback for any kind that neither the switch nor the four predicates cover,
        // so the method never returns null.
        return "Unknown";
    }

    /// <summary>
    /// Populates the C4 properties of a draft node from its repository entity
    /// using the per-family <see cref="C4NodeSeedingHelper"/> seeders. No-op for
    /// nodes without an entity pick. If the referenced entity no longer exists,
    /// the seed is silently skipped; failures are logged as warnings.
    /// </summary>
    private void SeedNodeC4Properties(C4DiagramNodeModel data)
    {
        // Both conditions must hold before seeding: an id without an entity type, or a type of
        // None with an id, leaves the node untouched.
        if (!data.RepositoryEntityId.HasValue || data.RepositoryEntityType == C4NodeEntityType.None)
        {
            return;
        }

        // Everything inside this block, including the default case's exception, ends in the catch
        // below. Seeding problems are therefore never returned to the caller; the node just keeps
        // whatever properties it already had.
        try
        {
            // Each supported entity type is looked up through its own manager by the same id
            // value. A null lookup result means the entity no longer exists, and the node is left
            // unseeded without any log entry.
            switch (data.RepositoryEntityType)
            {
                case C4NodeEntityType.System:
                    var repositorySystem = _systemManager.GetById(data.RepositoryEntityId.Value);
                    if (repositorySystem != null)
                    {
                        C4NodeSeedingHelper.SeedFromSystem(data, repositorySystem);
                    }
                    break;
                case C4NodeEntityType.Service:
                    var repositoryService = _serviceManager.GetById(data.RepositoryEntityId.Value);
                    if (repositoryService != null)
                    {
                        C4NodeSeedingHelper.SeedFromService(data, repositoryService);
                    }
                    break;
                case C4NodeEntityType.Contract:
                    var repositoryContract = _contractManager.GetById(data.RepositoryEntityId.Value);
                    if (repositoryContract != null)
                    {
                        C4NodeSeedingHelper.SeedFromContract(data, repositoryContract);
                    }
                    break;
                case C4NodeEntityType.Integration:
                // These three entity types are recognised but have no seeder, so they are accepted
                // silently rather than falling into the default case.
                case C4NodeEntityType.Resource:
                case C4NodeEntityType.MessageType:
                    break;
                default:
                    // This fires for enum values not listed above, for example a numeric value
                    // cast into the enum. The catch immediately turns it into a logged warning.
                    throw new ArgumentOutOfRangeException(
                        nameof(C4DiagramNodeModel.RepositoryEntityType),
                        data.RepositoryEntityType,
                        $"Unrecognised {nameof(C4NodeEntityType)} value: {data.RepositoryEntityType}");
            }
        }
        catch (Exception exc)
        {
            // The entity type and id are logged as structured properties, so a failed seed can be
            // traced to the node's pick without the request failing.
            _logger.LogWarning(exc, "Failed to seed C4 properties for node (EntityType={EntityType}, EntityId={EntityId})", data.RepositoryEntityType, data.RepositoryEntityId);
        }
    }
    #endregion

    /// <summary>
    /// Exports a C4 diagram as Mermaid markup. Supports browser-side Mermaid rendering.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the Mermaid markup</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200, Type = typeof(string))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.md")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportMermaid(int id)
    {
        try
        {
            // ResolveDiagramAsync returns null for an unknown id, and every action maps that to
            // the same 404 via DiagramNotFound.
            var data = await ResolveDiagramAsync(id);

            if (data == null)
                return DiagramNotFound(id);

            // The full markup is generated first and the icon tokens are removed afterwards, using
            // the same two steps as the SVG/PNG path. This keeps the .md download and the rendered
            // images built from identical text.
            var markup = C4MermaidGenerator.Generate(data);
            // Icon tokens are stripped at the export boundary so the downloaded
            // file matches the editor preview.
            var clientMarkup = C4MermaidGenerator.StripIconTokensForExport(markup);
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file starts directly with
            // the markup.
            var bytes = System.Text.Encoding.UTF8.GetBytes(clientMarkup);

            // The download name is the diagram name plus ".md"; a diagram named "Billing"
            // downloads as "Billing.md".
            return File(bytes, "text/plain", data.Name + ".md");
        }
        catch (Exception ex)
        {
            // Any exception after the route binds, including failures from the resolver or
            // generator, becomes an error response here instead of escaping the action.
            return ChildEndpointError(ex, $"Could not export Mermaid diagram", nameof(ExportMermaid), id);
        }
    }

    /// <summary>
    /// Exports a C4 diagram as Structurizr DSL text.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the Structurizr DSL text</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.dsl")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportDsl(int id)
    {
        try
        {
            var data = await ResolveDiagramAsync(id);

            if (data == null)
                return DiagramNotFound(id);

            // Unlike the Mermaid export, the DSL text is returned exactly as the generator
            // produces it, with no token stripping.
            var dsl = StructurizrDslGenerator.Generate(data);
            var bytes = System.Text.Encoding.UTF8.GetBytes(dsl);
            return File(bytes, "text/plain", data.Name + ".dsl");
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not export Structurizr DSL diagram", nameof(ExportDsl), id);
        }
    }

    /// <summary>
    /// 503 when no <see cref="IMermaidRenderingService"/> is registered.
    /// </summary>
    private ActionResult MermaidRendererUnavailable(string exportFormat, int id)
    {
        // The message explains that SVG and PNG specifically need a registered renderer, so the
        // client can tell this 503 apart from a general outage.
        const string message = "Server-side Mermaid rendering is unavailable in this Web API instance. " +
                               "C4 SVG/PNG export requires a registered IMermaidRenderingService implementation.";
        var collection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status503ServiceUnavailable, message);

        // The request URI, format label and diagram id are logged so that skipped exports show up
        // in the logs without failing as 500s.
        _logger.LogWarning(
            "Uri: '{C4Diagrams_MermaidUnavailable_RequestUri}', skipped {C4Diagrams_MermaidUnavailable_ExportFormat} export for C4 diagram {C4Diagrams_MermaidUnavailable_DiagramId} because no IMermaidRenderingService implementation is registered",
            HttpContext.GetRequestUriString(), exportFormat, id);

        return StatusCode(StatusCodes.Status503ServiceUnavailable, collection);
    }

    /// <summary>
    /// Exports a C4 diagram as SVG.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the SVG markup</response>
    /// <response code="503">No IMermaidRenderingService is registered in this Web API instance</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="422">If the C4 diagram has no rendered content (empty diagram)</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(503, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(422, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.svg")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportSvg(int id)
    {
        try
        {
            // "svg" is both the cache-key segment and the file extension. The lambda defers the
            // renderer call, so the helper only invokes it on a cache miss.
            var result = await ExportRenderedDiagramAsync(id, "SVG", "svg", "image/svg+xml", markup => _mermaidRenderer.RenderToSvgAsync(markup));
            return result;
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not export SVG diagram", nameof(ExportSvg), id);
        }
    }

    /// <summary>
    /// Exports a C4 diagram as PNG.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the PNG image bytes</response>
    /// <response code="503">No IMermaidRenderingService is registered in this Web API instance</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="422">If the C4 diagram has no rendered content (empty diagram)</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(503, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(422, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.png")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportPng(int id)
    {
        try
        {
            // This is the same path as the SVG action; only the labels, the content type and the
            // renderer method differ, so PNG and SVG results are cached under separate keys.
            var result = await ExportRenderedDiagramAsync(id, "PNG", "png", "image/png", markup => _mermaidRenderer.RenderToPngAsync(markup));
            return result;
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not export PNG diagram", nameof(ExportPng), id);
        }
    }

    /// <summary>
    /// Resolves the diagram and renders its Mermaid markup through the injected
    /// <see cref="IMermaidRenderingService"/>. Returns 503 when no service is
    /// registered and 422 when the diagram has nothing to render. Rendered
    /// output is cached for 60 seconds per format and diagram.
    /// </summary>
    private async Task<ActionResult> ExportRenderedDiagramAsync(
        int id,
        string formatLabel,
        string cacheFormatKey,
        string contentType,
        Func<string, Task<byte[]>> render)
    {
        // The diagram is resolved before the renderer check, so a missing diagram gives 404 even
        // on an instance without a renderer.
        var data = await ResolveDiagramAsync(id);

        if (data == null)
            return DiagramNotFound(id);

        // The renderer is compared by its concrete type: an injected
        // UnavailableMermaidRenderingService means there is no real renderer, which gives 503
        // instead of an attempted render.
        if (_mermaidRenderer is UnavailableMermaidRenderingService)
            return MermaidRendererUnavailable(formatLabel, id);

        // An empty diagram is rejected with 422 before the cache is touched, so empty diagrams are
        // never rendered or cached.
        if (!C4MermaidGenerator.HasRenderableContent(data))
        {
            return UnprocessableEntity(ApiCollectionHelper.GetApiCollection(StatusCodes.Status422UnprocessableEntity,
                $"The C4 diagram '{data.Name}' has no nodes or connectors to render."));
        }

        // The key combines the format and the diagram id, so SVG and PNG for diagram 7 are cached
        // independently, and diagram 7 never shares an entry with diagram 8.
        var cacheKey = C4ExportCache.Key(cacheFormatKey, id);
        // A missing or expired entry comes back as null, which sends the request down the render
        // path.
        var bytes = _cache.Get<byte[]>(cacheKey);
        if (bytes == null)
        {
            // The markup is generated fresh on each miss and stripped of icon tokens, matching the
            // .md export.
            var exportMarkup = C4MermaidGenerator.StripIconTokensForExport(C4MermaidGenerator.Generate(data));
            // If rendering throws, nothing is added to the cache and the exception reaches the
            // calling action's catch, so the next request tries again.
            bytes = await render(exportMarkup);
            // The expiry is absolute, 60 seconds from now. Changes saved to the diagram within
            // that window are not reflected in this format until the entry expires.
            _cache.Add(cacheKey, bytes, DateTimeOffset.Now.AddSeconds(60));
        }

        // The extension comes from the cache format key, so the SVG path names the file
        // "<name>.svg" and the PNG path "<name>.png".
        return File(bytes, contentType, data.Name + "." + cacheFormatKey);
    }

    /// <summary>
    /// Exports a C4 diagram as a Draw.io / diagrams.net (.drawio) XML file.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the .drawio XML file</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.drawio")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportDrawio(int id)
    {
        try
        {
            var data = await ResolveDiagramAsync(id);

            if (data == null)
                return DiagramNotFound(id);

            // The generator's XML string is encoded as UTF-8 and served as application/xml under a
            // .drawio name.
            var xml = C4DrawioGenerator.Generate(data);
            var bytes = System.Text.Encoding.UTF8.GetBytes(xml);

            return File(bytes, "application/xml", data.Name + ".drawio");
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not export Draw.io diagram", nameof(ExportDrawio), id);
        }
    }

    /// <summary>
    /// Exports a C4 diagram as a PlantUML C4 file.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the .puml text file</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/export.puml")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> ExportPlantUml(int id)
    {
        try
        {
            var data = await ResolveDiagramAsync(id);

            if (data == null)
                return DiagramNotFound(id);

            // The PlantUML text is served as text/plain with a .puml extension, in the same way as
            // the DSL export.
            var puml = PlantUmlC4Generator.Generate(data);
            var bytes = System.Text.Encoding.UTF8.GetBytes(puml);

            return File(bytes, "text/plain", data.Name + ".puml");
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not export PlantUML diagram", nameof(ExportPlantUml), id);
        }
    }

    /// <summary>
    /// Retrieves all links for a C4 diagram.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <response code="200">Returns the list of links</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(200, Type = typeof(List<C4DiagramLinkModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links")]
    [ActionName("GetLinks")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult> GetLinks(int id)
    {
        try
        {
            var data = await ResolveDiagramAsync(id);

            if (data == null)
                return DiagramNotFound(id);

            // The links are only fetched after the diagram exists, so an unknown id returns 404
            // rather than an empty list.
            var links = await _c4repository.GetLinksForDiagramAsync(id);
            foreach (var link in links)
            {
                // The source type and its label are computed per link on every read and set on the
                // returned models. They are derived values, not values loaded from the repository.
                var linkSourceType = ResolveLinkSourceType(link);
                link.LinkSourceType = linkSourceType;
                link.LinkSourceLabel = GetLinkSourceLabel(linkSourceType);
            }
            return Ok(links);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not load links for C4 diagram", nameof(GetLinks), id);
        }
    }

    /// <summary>
    /// Creates a new link from a specific C4 shape inside this diagram.
    /// </summary>
    /// <param name="id">The C4 diagram Id.</param>
    /// <param name="data">The link to create.</param>
    /// <response code="201">Returns the created link</response>
    /// <response code="400">Invalid link payload or graph rule</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram does not exist</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(201, Type = typeof(C4DiagramLinkModel))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    [HttpPost]
    public async Task<ActionResult> AddLink(int id, [FromBody] C4DiagramLinkModel data)
    {
        // The correlation id is created before the try block, so one value covers the whole
        // request and is handed to the repository write.
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The route id overrides any source diagram id in the body. The link is also forced to
            // be manual: it is not auto-created and has no generation key, whatever the client
            // sent.
            data.SourceC4DiagramId = id;
            data.IsAutoCreated = false;
            data.GenerationKey = null;

            // The source shape must exist on the resolved diagram. A link that points at a shape
            // from another diagram gets LinkSourceShapeNotFound before any validation or
            // repository call.
            if (!C4ManualLinks.IsSourceShapeOnDiagram(data, diagram))
                return LinkSourceShapeNotFound(id);

            var existingLinks = await _c4repository.GetLinksForDiagramAsync(id);
            // The target is resolved relative to the source diagram, and the result, which may be
            // null, is passed straight to validation along with the existing links.
            var targetDiagram = await GetReadableLinkTargetAsync(data.TargetC4DiagramId, diagram);
            // The existing links let the validator judge the new link against what is already on
            // the diagram. Errors block the create, while warnings still allow it.
            var validation = _linkCandidateService.ValidateLink(data, existingLinks, diagram, targetDiagram);
            if (!validation.IsValid)
            {
                // All validation errors are joined with single spaces into one 400 message. For
                // example, two errors "A." and "B." become "A. B.".
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, string.Join(" ", validation.Errors)));
            }

            // The new id from the repository is written back onto the request model, so both
            // response shapes below return the stored link with its id.
            var linkId = await _c4repository.CreateLinkAsync(data, (Guid)correlationId);
            data.C4DiagramLinkId = linkId;

            // When there are warnings, the response is a 200 that wraps the entity with a joined
            // warning message, instead of a 201 with a location. A client must handle both shapes
            // for a successful create.
            if (validation.Warnings.Count > 0)
            {
                return Ok(new
                {
                    Entity = data,
                    WarningMessage = string.Join(" ", validation.Warnings)
                });
            }

            // The location follows the same /links/{linkId} pattern that DeleteLink accepts.
            return Created($"/api/C4Diagrams/{id}/links/{linkId}", data);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, $"Could not create link for C4 diagram", nameof(AddLink), id);
        }
    }

    /// <summary>
    /// Deletes a link from a C4 diagram. The link must belong to the route diagram.
    /// </summary>
    /// <param name="id">The parent C4 diagram Id.</param>
    /// <param name="linkId">The C4 diagram link Id.</param>
    /// <response code="204">Successfully removed link</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="404">If the C4 diagram or link does not exist (or the link does not belong to the diagram)</response>
    /// <response code="500">If there is a problem</response>
    [ProducesResponseType(204)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/links/{linkId:int}")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    [C4RepositoryAccess(C4RepositoryUse.Modify)]
    [HttpDelete]
    public async Task<ActionResult> DeleteLink(int id, int linkId)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();
        try
        {
            var diagram = await ResolveDiagramAsync(id);

            if (diagram == null)
                return DiagramNotFound(id);

            // The delete is scoped to the route diagram by listing that diagram's links, instead
            // of deleting by link id alone.
            var links = await _c4repository.GetLinksForDiagramAsync(id);

            // A link id that exists but belongs to a different diagram fails this check and gets
            // 404, so it cannot be deleted through another diagram's route.
            if (!links.Any(l => l.C4DiagramLinkId == linkId))
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Link {linkId} not found on diagram {id}"));
            }

            // The correlation id created at the start of the request is passed with the delete.
            // Only then does the action return 204 with no body.
            await _c4repository.DeleteLinkAsync(linkId, (Guid)correlationId);

            return NoContent();
        }
        catch (Exception ex)
        {
            // The link id is passed along with the diagram id, so errors from a delete can be told
            // apart from other failures on the same diagram.
            return ChildEndpointError(ex, $"Could not delete link from C4 diagram", nameof(DeleteLink), id, linkId);
        }
    }

    /// <summary>
    /// Links the diagram's nodes to the diagrams of its set that hold the same entity (copied from C4DiagramsController.8.2.cs, which stays out of the build).
    /// </summary>
    [ProducesResponseType(typeof(C4DiagramLinkSyncResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [HttpPost("{id:int}/links/synchronize")]
    [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
    public async Task<ActionResult> SynchronizeLinks(int id, [FromBody] C4DiagramLinkSyncRequest request, [FromServices] IC4DiagramLinkSyncService linkSyncService)
    {
        var correlationId = SequentialGuid.NewSequentialGuid();

        try
        {
            var diagram = await ResolveDiagramAsync(id);
            if (diagram == null) return DiagramNotFound(id);

            // A missing body or a missing AddOnly defaults to add-only, so existing links are
            // not removed unless the caller explicitly sends false. DryRun defaults to false,
            // so a call without a body does write.
            var addOnly = request?.AddOnly ?? true;
            var result = await linkSyncService.SynchronizeLinksAsync(id, diagram.C4DiagramSetId, addOnly, correlationId, request?.DryRun ?? false);

            return Ok(result);
        }
        catch (Exception ex)
        {
            return ChildEndpointError(ex, "Could not synchronize links for C4 diagram", nameof(SynchronizeLinks), diagramId: id);
        }
    }
}
