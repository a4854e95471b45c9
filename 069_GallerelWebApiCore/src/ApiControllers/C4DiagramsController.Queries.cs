/*
 * Serves the read-only C4 diagram endpoints: a filtered, paged list, a single diagram, the
 * designer guide file, the caller's repository access summary and compare candidates for a
 * diagram. List and GetCompareCandidates both ask _c4DiagramSetSecurityService whether the caller
 * may see restricted sets. If so, they query _c4repository without set limits; if not, they pass
 * the readable set IDs to the InSets repository methods. Get and GetCompareCandidates both look up
 * the diagram through ResolveDiagramAsync and answer with DiagramNotFound when it yields null.
 * Every action except GetRepositoryAccess catches all exceptions and returns EndpointError.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Gets all available C4 diagrams with support for filtering and pagination.
    /// </summary>
    /// <param name="filter">Optional text filter matched against diagram metadata.</param>
    /// <param name="diagramState">Optional diagram state filter.</param>
    /// <param name="level">Optional diagram level filter.</param>
    /// <param name="isShared">Optional shared-state filter.</param>
    /// <param name="numberOfItems">Maximum number of items to return. Use -1 for all items.</param>
    /// <param name="page">Page number for pagination.</param>
    /// <param name="orderBy">Sort expression, for example <c>Name</c> or <c>Changed desc</c>.</param>
    /// <param name="tagIds">Optional comma-separated Article Tag IDs.</param>
    /// <param name="scopeEntityKeys">Optional comma-separated index scope entity keys in <c>type_id</c> format.</param>
    /// <param name="customMetaDataFiltersJson">Optional serialized custom metadata filters.</param>
    /// <param name="diagramSetName">Optional diagram set name filter.</param>
    /// <param name="c4DiagramSetId">Optional C4 diagram set ID filter.</param>
    /// <param name="includeRestricted">When true, bypasses RBAC filtering (requires admin write permissions). Defaults to false (RBAC active).</param>
    /// <param name="generationSource">Optional structured filter for how the diagram was generated. Accepted values are "BizTalk", "IntegrationLandscape" and "None".</param>
    /// <returns>A filtered, paginated list of C4 diagrams.</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    [ProducesResponseType(typeof(IEnumerable<C4DiagramModel>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult<ApiCollection>> List([FromQuery] string filter = "", [FromQuery] int? diagramState = null, [FromQuery] int? level = null, [FromQuery] bool? isShared = null, [FromQuery] int numberOfItems = 25, [FromQuery] int page = 1, [FromQuery] string orderBy = "Name", [FromQuery] string tagIds = null, [FromQuery] string scopeEntityKeys = null, [FromQuery] string customMetaDataFiltersJson = null, [FromQuery] string diagramSetName = null, [FromQuery] int? c4DiagramSetId = null, [FromQuery] bool includeRestricted = false, [FromQuery] string generationSource = null)
    {
        // Any exception thrown here, including one from parsing or the repository, becomes the
        // EndpointError response tagged "List".
        try
        {
            // Page size rules: 0 and anything below -1 fall back to 25, while -1 is kept to mean
            // all items. For example, -5 becomes 25, -1 stays -1 and 40 stays 40.
            if (numberOfItems == 0)
            {
                numberOfItems = 25;
            }
            else if (numberOfItems < -1)
            {
                numberOfItems = 25;
            }

            // A page of 0 or less is treated as the first page, so page=-3 behaves like page=1.
            if (page <= 0)
            {
                page = 1;
            }

            // Validate the generationSource filter before doing any DB work.
            if (!C4DiagramGenerationSource.IsKnownFilter(generationSource))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Invalid generationSource '{generationSource}'. Expected BizTalk, IntegrationLandscape or None."));
            }

            // Tag IDs have no BadRequest path in this action. Scope keys, by contrast, reject the
            // whole request when any token is bad.
            var articleTagIds = Other.GetIntListFromString(tagIds);
            // The BadRequest message lists every rejected token, not just the first one.
            if (!TryParseScopeEntityKeys(scopeEntityKeys, out var scopeEntities, out var invalidScopeEntityKeys))
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Invalid scopeEntityKeys value(s): {string.Join(", ", invalidScopeEntityKeys)}. Expected comma-separated type_id pairs such as 1_42 or 3_7."));
            }

            // A null, empty or whitespace-only value skips the metadata service and passes null to
            // the repository.
            var customMetaDataFilters = string.IsNullOrWhiteSpace(customMetaDataFiltersJson)
                ? null
                : _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            int totalCount;
            List<C4DiagramModel> serviceResult;

            // The caller's includeRestricted flag is passed through, and the security service
            // decides whether this caller gets the unrestricted queries.
            if (_c4DiagramSetSecurityService.CanIncludeRestrictedC4DiagramSets(includeRestricted))
            {
                // Full admin: use unfiltered query (existing behavior)
                totalCount = await _c4repository.CountAllAsync(filter, diagramState, level, isShared, tagIds: articleTagIds, scopeEntities: scopeEntities, customMetaDataFilters: customMetaDataFilters, diagramSetName: diagramSetName, c4DiagramSetId: c4DiagramSetId, generationSource: generationSource);

                // The count runs first so ValidationHelper can skip the page query when the
                // requested page cannot be served. The response still reports the real totalCount.
                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                {
                    serviceResult = await _c4repository.GetAllAsync(ownerId: null, isShared: isShared, numberOfItems, page, filter: filter, orderBy: orderBy, diagramState: diagramState, level: level, tagIds: articleTagIds, scopeEntities: scopeEntities, customMetaDataFilters: customMetaDataFilters, diagramSetName: diagramSetName, c4DiagramSetId: c4DiagramSetId, generationSource: generationSource);
                }
                else
                {
                    // A page that fails the pagination check still returns 200, with an empty item
                    // list and the true total.
                    serviceResult = [];
                }
            }
            else
            {
                // Restricted user: filter by allowed diagram sets
                var readableSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsAsync();
                // The count and the page query take the same readableSetIds, so the reported total
                // matches the rows the caller can actually page through.
                totalCount = await _c4repository.CountAllInSetsAsync(readableSetIds, filter, diagramState, level, isShared, tagIds: articleTagIds, scopeEntities: scopeEntities, customMetaDataFilters: customMetaDataFilters, diagramSetName: diagramSetName, c4DiagramSetId: c4DiagramSetId, generationSource: generationSource);

                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                {
                    serviceResult = await _c4repository.GetAllInSetsAsync(readableSetIds, isShared: isShared, numberOfItems, page, filter: filter, orderBy: orderBy, diagramState: diagramState, level: level, tagIds: articleTagIds, scopeEntities: scopeEntities, customMetaDataFilters: customMetaDataFilters, diagramSetName: diagramSetName, c4DiagramSetId: c4DiagramSetId, generationSource: generationSource);
                }
                else
                {
                    serviceResult = [];
                }
            }

            // Pagination is built from the normalized numberOfItems and page, not from the raw
            // query values.
            var collection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, serviceResult, new Pagination(totalItems: totalCount, page, numberOfItems));

            return Ok(collection);
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not get C4 diagrams", "List");
        }
    }

    /// <summary>
    /// TryParseScopeEntityKeys returns true with a null list when there is nothing to parse. It
    /// returns false with a null list and the bad tokens when any token is invalid. For example,
    /// "1_42, 3_7,1_42" yields (1,42) and (3,7), while "1_42,2_x" fails with invalidTokens ["2_x"].
    /// </summary>
    private static bool TryParseScopeEntityKeys(string scopeEntityKeys, out List<KeyValuePair<int, int>> scopeEntities, out List<string> invalidTokens)
    {
        scopeEntities = null;
        invalidTokens = null;

        if (string.IsNullOrWhiteSpace(scopeEntityKeys))
        {
            return true;
        }

        // Empty pieces and surrounding spaces are dropped, so ", ,1_42 " gives one token. Exact
        // duplicate strings are removed, but "01_42" and "1_42" both survive and parse to the same
        // pair.
        var tokens = scopeEntityKeys
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Input made only of commas and spaces ends up here and is treated as no scope filter.
        if (tokens.Count == 0)
        {
            return true;
        }

        scopeEntities = [];

        foreach (var token in tokens)
        {
            // Empty segments are dropped, so "1__42" is accepted as (1,42) and "1_42_5" is
            // rejected for having three parts. Both numbers must be positive, so "0_5" is
            // rejected.
            var segments = token.Split('_', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (segments.Length != 2 || !int.TryParse(segments[0], out var type) || !int.TryParse(segments[1], out var id) || type <= 0 || id <= 0)
            {
                // The invalid list is created only when needed, so it stays null when every token
                // parses.
                invalidTokens ??= [];
                invalidTokens.Add(token);
                // Parsing continues after a bad token so that all bad tokens can be reported
                // together.
                continue;
            }

            scopeEntities.Add(new KeyValuePair<int, int>(type, id));
        }

        // Any bad token discards the pairs that did parse, so the caller never applies a partial
        // scope filter.
        if (invalidTokens is { Count: > 0 })
        {
            scopeEntities = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets details for a specific C4 diagram by ID.
    /// </summary>
    /// <param name="id">C4 diagram ID.</param>
    /// <returns>C4 diagram details.</returns>
    [HttpGet("{id:int}")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ActionName("GetById")]
    [ProducesResponseType(typeof(C4DiagramModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult<ApiCollection>> Get(int id)
    {
        try
        {
            // A null from ResolveDiagramAsync becomes the DiagramNotFound response for this id.
            var serviceResult = await ResolveDiagramAsync(id);

            if (serviceResult is null)
            {
                return DiagramNotFound(id);
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, serviceResult);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            return EndpointError(ex, "Could not get C4 diagram by id", "GetById");
        }
    }

    /// <summary>
    /// Gets localized designer help content for the C4 diagram designer.
    /// </summary>
    /// <returns>UTF-8 Markdown content as part of the standard ApiCollection envelope.</returns>
    [HttpGet("designer-help")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetDesignerHelp()
    {
        try
        {
            // The path is resolved against AppContext.BaseDirectory, so the guide must be deployed
            // in a Content folder beside the application binaries.
            var helpFileName = Path.Combine(AppContext.BaseDirectory, "Content", "C4DesignerGuide.md");
            // A missing file gives a 404 with an ApiCollection body rather than an exception and a
            // 500.
            if (!System.IO.File.Exists(helpFileName))
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "The C4 designer guide content file was not found.");
                return NotFound(notFoundCollection);
            }

            // ReadAllText detects a byte order mark and otherwise reads the file as UTF-8.
            var content = System.IO.File.ReadAllText(helpFileName);
            // The payload is an anonymous object, so its property names are serialized as written
            // and renaming one changes the JSON clients receive.
            var result = new
            {
                Title = "C4 Designer Guide",
                Content = content,
                ContentType = 1,
                IsVirtual = true,
                IncludeMeta = false,
                IncludeOpenLink = false
            };

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            // No operation name is passed here, unlike the "List" and "GetById" calls above.
            return EndpointError(ex, "Could not load the C4 designer guide", "GetDesignerHelp");
        }
    }

    /// <summary>
    /// Gets the aggregated repository access summary for the current caller and raw permission flags.
    /// </summary>
    [HttpGet("repository-access")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [C4RepositoryAccessExempt]
    [ProducesResponseType(typeof(C4RepositoryAccessDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    public ActionResult<ApiCollection> GetRepositoryAccess([FromServices] IC4RepositoryAccess access)
    {
        // There is no try block here, so an exception from C4RepositoryAccessDto.From is not
        // turned into an EndpointError response.
        return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, C4RepositoryAccessDto.From(access)));
    }

    /// <summary>
    /// Returns the other diagrams visible to the caller that IsCompareCandidate accepts against the
    /// requested diagram. The results are ranked by state, then by most recent change, then by
    /// name.
    /// </summary>
    [HttpGet("{id:int}/compare-candidates")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    [ProducesResponseType(typeof(IEnumerable<C4DiagramCompareCandidateDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public async Task<ActionResult<ApiCollection>> GetCompareCandidates(int id)
    {
        try
        {
            var currentDiagram = await ResolveDiagramAsync(id);
            if (currentDiagram is null)
            {
                return DiagramNotFound(id);
            }

            List<C4DiagramModel> allDiagrams;
            // Passing true asks whether the caller could see restricted sets at all, the same as
            // List with includeRestricted=true. Callers who can get every diagram; others only get
            // diagrams in their readable sets.
            if (_c4DiagramSetSecurityService.CanIncludeRestrictedC4DiagramSets(true))
            {
                // A page size of -1 with page 1 loads every diagram into memory. The repository
                // ordering is then replaced by the sort below, apart from which duplicate is kept.
                allDiagrams = await _c4repository.GetAllAsync(ownerId: null, isShared: null, -1, 1, filter: "", orderBy: "Changed desc", diagramState: null, level: null, tagIds: null, scopeEntities: null, customMetaDataFilters: null, diagramSetName: null, c4DiagramSetId: null, generationSource: null);
            }
            else
            {
                var readableSetIds = await _c4DiagramSetSecurityService.GetAccessibleC4DiagramSetIdsAsync();
                allDiagrams = await _c4repository.GetAllInSetsAsync(readableSetIds, isShared: null, -1, 1, filter: "", orderBy: "Changed desc", diagramState: null, level: null, tagIds: null, scopeEntities: null, customMetaDataFilters: null, diagramSetName: null, c4DiagramSetId: null, generationSource: null);
            }
            // Repeated rows for one C4DiagramId collapse to the first one in repository order,
            // which is newest first by Changed. The requested diagram itself is excluded before
            // IsCompareCandidate runs.
            var compareCandidates = allDiagrams
                .GroupBy(candidate => candidate.C4DiagramId)
                .Select(group => group.First())
                .Where(candidate => candidate.C4DiagramId != currentDiagram.C4DiagramId)
                .Where(candidate => IsCompareCandidate(currentDiagram, candidate))
                .Select(candidate => new C4DiagramCompareCandidateDto
                {
                    C4DiagramId = candidate.C4DiagramId,
                    Name = candidate.Name,
                    DiagramState = candidate.DiagramState,
                    Changed = candidate.Changed,
                    ChangedBy = candidate.ChangedBy,
                })
                .OrderBy(candidate => GetCompareCandidateSortRank(candidate.DiagramState))
                .ThenByDescending(candidate => candidate.Changed)
                .ThenBy(candidate => candidate.Name)
                .ToList();

            // The list is returned whole, so the pagination reports page -1 and size -1 with the
            // total equal to the candidate count.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, compareCandidates, new Pagination(compareCandidates.Count, -1, -1));
            return Ok(collection);
        }
        catch (Exception ex)
        {
            // As with the designer guide, no operation name is passed to EndpointError.
            return EndpointError(ex, "Could not get compare candidates for the C4 diagram", "GetCompareCandidates");
        }
    }
}
