/*
 * Serves per-diagram export and link endpoints for C4 diagrams. Every action first loads the
 * diagram by its route id through ResolveDiagramAsync and returns DiagramNotFound when that yields
 * null. Any exception is then passed to ChildEndpointError together with the action name. The text
 * formats (Mermaid markdown, Structurizr DSL, draw.io XML and PlantUML) are generated as strings,
 * encoded as UTF-8 and returned as file downloads, while SVG and PNG go through
 * ExportRenderedDiagramAsync, which renders Mermaid markup with _mermaidRenderer and caches the
 * bytes for 60 seconds. The link actions read and write through _c4repository, validate with
 * _linkCandidateService and synchronize with _linkSyncService, and the write-capable ones create a
 * sequential correlation id that they pass to those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Attributes;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Controller for C4 diagram child resources (markdown export, links).
	/// </summary>
	public partial class C4DiagramsController : ControllerBase
	{
		/// <summary>
		/// Generates the Mermaid markup, strips its icon tokens and returns the rest as a UTF-8
		/// text download named after the diagram, so a diagram named "Billing" downloads as
		/// "Billing.md"; a null Name leaves just ".md" as the file name.
		/// </summary>
		[ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.md")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportMermaid(int id)
		{
			try
			{
				var diagram = await ResolveDiagramAsync(id);
				// A null diagram returns here before any generation, so the generator is never
				// handed null.
				if (diagram == null) return DiagramNotFound(id);

				var markup = C4MermaidGenerator.Generate(diagram);
				// The same two steps, generate and then strip, are applied before image rendering,
				// so this markdown matches the text a renderer would receive.
				var markdownText = C4MermaidGenerator.StripIconTokensForExport(markup);
				var bytes = Encoding.UTF8.GetBytes(markdownText);
				return File(bytes, "text/plain", diagram.Name + ".md");
			}
			catch (Exception ex)
			{
				// Any exception from resolution, generation or encoding goes to ChildEndpointError
				// with the action name and the diagram id, and that method builds the response.
				return ChildEndpointError(ex, "Could not export Mermaid diagram", nameof(ExportMermaid), diagramId: id);
			}
		}

		/// <summary>
		/// Follows the same resolve, generate, encode and download steps as the Mermaid export,
		/// with no icon stripping and a ".dsl" file name.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.dsl")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportDsl(int id)
		{
			try
			{
				var diagram = await ResolveDiagramAsync(id);
				if (diagram == null) return DiagramNotFound(id);

				var dslText = StructurizrDslGenerator.Generate(diagram);
				var bytes = Encoding.UTF8.GetBytes(dslText);
				return File(bytes, "text/plain", diagram.Name + ".dsl");
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not export Structurizr DSL diagram", nameof(ExportDsl), diagramId: id);
			}
		}

		/// <summary>
		/// Builds the 503 reply for the case where only the placeholder renderer is registered: the
		/// body is an API collection with the explanatory message, and a warning is logged with the
		/// request URI, the format label and the diagram id, so skipped image exports show up in
		/// the logs.
		/// </summary>
		private ActionResult MermaidRendererUnavailable(string exportFormat, int id)
		{
			var collection = ApiCollectionHelper.GetApiCollection(
				StatusCodes.Status503ServiceUnavailable,
				"Server-side Mermaid rendering is unavailable in this Web API instance. C4 SVG/PNG export requires a registered IMermaidRenderingService implementation."
			);

			_logger.LogWarning(
				"Uri: '{C4Diagrams_MermaidUnavailable_RequestUri}', skipped {C4Diagrams_MermaidUnavailable_ExportFormat} export for C4 diagram {C4Diagrams_MermaidUnavailable_DiagramId} because no IMermaidRenderingService implementation is registered",
				HttpContext.GetRequestUriString(),
				exportFormat,
				id);

			return StatusCode(StatusCodes.Status503ServiceUnavailable, collection);
		}

		/// <summary>
		/// Hands all the work to ExportRenderedDiagramAsync; the lambda delays the renderer call,
		/// so it runs only when the cache has no entry for this diagram.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status503ServiceUnavailable)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.svg")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportSvg(int id)
		{
			try
			{
				// "svg" serves as both the cache key segment and the file extension, so the one
				// argument sets both.
				return await ExportRenderedDiagramAsync(id, "SVG", "svg", "image/svg+xml", markup => _mermaidRenderer.RenderToSvgAsync(markup));
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not export SVG diagram", nameof(ExportSvg), diagramId: id);
			}
		}

		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status503ServiceUnavailable)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status422UnprocessableEntity)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.png")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportPng(int id)
		{
			try
			{
				// Same flow as the SVG export, with "png" as both the cache segment and the
				// extension and the PNG rendering method as the delegate.
				return await ExportRenderedDiagramAsync(id, "PNG", "png", "image/png", markup => _mermaidRenderer.RenderToPngAsync(markup));
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not export PNG diagram", nameof(ExportPng), diagramId: id);
			}
		}

		/// <summary>
		/// The order of checks decides the status code. A missing diagram gives not-found even when
		/// no renderer is registered, and a missing renderer gives 503 before the diagram content
		/// is examined. An empty diagram gives 422 before anything is rendered or cached.
		/// </summary>
		private async Task<ActionResult> ExportRenderedDiagramAsync(int id, string formatLabel, string cacheFormatKey, string contentType, Func<string, Task<byte[]>> render)
		{
			var diagram = await ResolveDiagramAsync(id);
			if (diagram == null) return DiagramNotFound(id);

			// The type test picks out the placeholder service; any other registered renderer
			// passes straight through.
			if (_mermaidRenderer is UnavailableMermaidRenderingService)
			{
				return MermaidRendererUnavailable(formatLabel, id);
			}

			// A diagram without nodes or connectors is rejected here, so the renderer is never
			// called with empty markup and no empty image is cached.
			if (!C4MermaidGenerator.HasRenderableContent(diagram))
			{
				var collection = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status422UnprocessableEntity,
					"The C4 diagram '" + diagram.Name + "' has no nodes or connectors to render.");
				return UnprocessableEntity(collection);
			}

			// The key combines only the format segment and the diagram id, so each diagram has at
			// most one SVG entry and one PNG entry at a time.
			var cacheKey = C4ExportCache.Key(cacheFormatKey, id);
			var bytes = _cache.Get<byte[]>(cacheKey);
			// A miss leaves bytes null, which triggers rendering. The result is then stored with
			// an absolute expiry 60 seconds after it was added, so repeated requests inside that
			// window reuse the first rendering instead of calling the renderer again.
			if (bytes == null)
			{
				var markup = C4MermaidGenerator.StripIconTokensForExport(C4MermaidGenerator.Generate(diagram));
				bytes = await render(markup);
				_cache.Add(cacheKey, bytes, DateTimeOffset.Now.AddSeconds(60));
			}

			// For example, a diagram named "Api" exported with cacheFormatKey "png" downloads as
			// "Api.png" with content type image/png.
			return File(bytes, contentType, diagram.Name + "." + cacheFormatKey);
		}

		/// <summary>
		/// The draw.io generator returns XML text, so this export is sent as application/xml with a
		/// ".drawio" name, unlike the other text exports, which use text/plain.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.drawio")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportDrawio(int id)
		{
			try
			{
				var diagram = await ResolveDiagramAsync(id);
				if (diagram == null) return DiagramNotFound(id);

				var drawioXml = C4DrawioGenerator.Generate(diagram);
				var bytes = Encoding.UTF8.GetBytes(drawioXml);
				return File(bytes, "application/xml", diagram.Name + ".drawio");
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not export Draw.io diagram", nameof(ExportDrawio), diagramId: id);
			}
		}

		/// <summary>
		/// Uses the same resolve, generate and UTF-8 encode steps as the other text exports,
		/// downloaded as text/plain with a ".puml" file name.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/export.puml")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> ExportPlantUml(int id)
		{
			try
			{
				var diagram = await ResolveDiagramAsync(id);
				if (diagram == null) return DiagramNotFound(id);

				var plantUmlText = PlantUmlC4Generator.Generate(diagram);
				var bytes = Encoding.UTF8.GetBytes(plantUmlText);
				return File(bytes, "text/plain", diagram.Name + ".puml");
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not export PlantUML diagram", nameof(ExportPlantUml), diagramId: id);
			}
		}

		/// <summary>
		/// Checks that the diagram exists before reading its links, so an unknown id gives
		/// not-found rather than an empty list.
		/// </summary>
		[ProducesResponseType(typeof(List<C4DiagramLinkModel>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpGet("{id:int}/links")]
		[ActionName("GetLinks")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
		public async Task<ActionResult> GetLinks(int id)
		{
			try
			{
				var diagram = await ResolveDiagramAsync(id);
				if (diagram == null) return DiagramNotFound(id);

				var links = await _c4repository.GetLinksForDiagramAsync(id);

				foreach (var link in links)
				{
					// The source type is computed and assigned before the label because the label
					// is derived from that type; the links returned below carry both values.
					var type = ResolveLinkSourceType(link);
					link.LinkSourceType = type;
					link.LinkSourceLabel = GetLinkSourceLabel(type);
				}

				return Ok(links);
			}
			catch (Exception ex)
			{
				return ChildEndpointError(ex, "Could not load links for C4 diagram", nameof(GetLinks), diagramId: id);
			}
		}

		/// <summary>
		/// Creates a link whose source is the route diagram, after validating it against that
		/// diagram's current links and the target diagram.
		/// </summary>
		[ProducesResponseType(typeof(C4DiagramLinkModel), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpPost("{id:int}/links")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> AddLink(int id, C4DiagramLinkModel data)
        {
            // A new sequential correlation id is created for each request and passed to
            // CreateLinkAsync.
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null) return DiagramNotFound(id);

                // The route id overwrites any source id sent in the body, so a POST to diagram 5's
                // links always creates a link from diagram 5, whatever SourceC4DiagramId was sent.
                data.SourceC4DiagramId = id;

                var existingLinks = await _c4repository.GetLinksForDiagramAsync(id);
                // When the target equals the route id (a self-link), the diagram already loaded is
                // reused instead of being fetched again.
                var targetDiagram = data.TargetC4DiagramId != id
                    ? await _c4repository.GetByIdAsync(data.TargetC4DiagramId)
                    : diagram;

                // Validation receives the existing links so it can judge the new link against
                // them. On failure, all error messages are joined with spaces into one 400
                // response and nothing is written.
                var validation = _linkCandidateService.ValidateLink(data, existingLinks, diagram, targetDiagram);
                if (!validation.IsValid)
                {
                    return BadRequest(ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status400BadRequest,
                        string.Join(" ", validation.Errors)));
                }

                // The repository returns the new id, which is copied into the model so both of the
                // replies below include it.
                var createdId = await _c4repository.CreateLinkAsync(data, correlationId);
                data.C4DiagramLinkId = createdId;

                // Warnings do not block creation. The link is already stored, but the reply
                // becomes 200 with an object holding the link and the joined warnings, instead of
                // 201 with a location.
                if (validation.Warnings.Count > 0)
                {
                    return Ok(new { link = data, warnings = string.Join(" ", validation.Warnings) });
                }

                // The location points to the new link under its source diagram, for example
                // /api/C4Diagrams/5/links/42.
                return Created($"/api/C4Diagrams/{id}/links/{createdId}", data);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not create link for C4 diagram", nameof(AddLink), diagramId: id);
            }
        }

		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[HttpDelete("{id:int}/links/{linkId:int}")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> DeleteLink(int id, int linkId)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                // The diagram must exist and linkId must be one of that diagram's links before it
                // goes to the repository.
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null) return DiagramNotFound(id);

                var diagramLinks = await _c4repository.GetLinksForDiagramAsync(id);
                // A link id that belongs to another diagram cannot be removed through this route.
                // If link 7 sits on diagram 3, DELETE /api/C4Diagrams/5/links/7 returns 404 and
                // nothing is deleted.
                if (!diagramLinks.Any(l => l.C4DiagramLinkId == linkId))
                {
                    return NotFound(ApiCollectionHelper.GetApiCollection(
                        StatusCodes.Status404NotFound,
                        "The link " + linkId + " was not found on C4 diagram " + id + "."));
                }

                // The delete receives the correlation id created for this request, and a
                // successful delete returns 204 with no body.
                await _c4repository.DeleteLinkAsync(linkId, correlationId);

                return NoContent();
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not delete link from C4 diagram", nameof(DeleteLink), diagramId: id, linkId: linkId);
            }
        }

        /// <summary>
        /// Runs link synchronization for the diagram inside its diagram set, taking the set id from
        /// the loaded diagram rather than from the request.
        /// </summary>
        [ProducesResponseType(typeof(C4DiagramLinkSyncResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [HttpPost("{id:int}/links/synchronize")]
        [Authorize(Policy = "Administrator | Repository_M:Repository_C4DiagramSets")]
        public async Task<ActionResult> SynchronizeLinks(int id, [FromBody] C4DiagramLinkSyncRequest request)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null) return DiagramNotFound(id);

                // A missing body is accepted: with a null request, addOnly defaults to true and
                // dryRun to false, so an empty POST runs a real, add-only synchronization. The
                // service result is returned unchanged.
                var addOnly = request?.AddOnly ?? true;
                var result = await _linkSyncService.SynchronizeLinksAsync(id, diagram.C4DiagramSetId, addOnly, correlationId, request?.DryRun ?? false);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not synchronize links for C4 diagram", nameof(SynchronizeLinks), diagramId: id);
            }
        }

        /// <summary>
        /// Calls the same synchronization service with addOnly and dryRun both forced to true. It
        /// is exposed as a GET under the Repository_A policy, while SynchronizeLinks requires
        /// Repository_M.
        /// </summary>
        [ProducesResponseType(typeof(C4DiagramLinkSyncResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [HttpGet("{id:int}/sync-links/preview")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> PreviewSyncLinks(int id)
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null) return DiagramNotFound(id);

                var result = await _linkSyncService.SynchronizeLinksAsync(id, diagram.C4DiagramSetId, addOnly: true, correlationId, dryRun: true);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not preview sync links for C4 diagram", nameof(PreviewSyncLinks), diagramId: id);
            }
        }

        /// <summary>
        /// Both query filters are optional and are passed to the candidate service unchanged, as
        /// null when they are omitted.
        /// </summary>
        [ProducesResponseType(typeof(List<C4LinkCandidateModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [HttpGet("{id:int}/link-candidates")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> GetLinkCandidates(
            int id,
            [FromQuery] int? sourceNodeId = null,
            [FromQuery] int? sourceBoundaryId = null)
        {
            try
            {
                var diagram = await ResolveDiagramAsync(id);
                if (diagram == null) return DiagramNotFound(id);

                var candidates = await _linkCandidateService.GetCandidatesAsync(id, sourceNodeId, sourceBoundaryId);
                // The candidate list goes through DeduplicateCandidatesByTarget before it is
                // returned.
                return Ok(DeduplicateCandidatesByTarget(candidates));
            }
            catch (Exception ex)
            {
                return ChildEndpointError(ex, "Could not load link candidates for C4 diagram", nameof(GetLinkCandidates), diagramId: id);
            }
        }
    }
}
