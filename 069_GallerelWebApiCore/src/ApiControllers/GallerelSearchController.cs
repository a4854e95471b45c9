/*
 * Exposes two authenticated endpoints: one lists the search kinds the caller may use, the other
 * runs a ranked content search and returns one page of it. Both endpoints get the caller's kinds
 * from the permissions of their roles, the administrator flag, the product key and two cached
 * system parameters. A search validates the request into a query, then looks for a cached ranking
 * under a key made from the query, the excluded kinds, the caller's role list and the caller. On a miss it
 * builds a scope, adds the C4 diagram sets and hidden articles to it, runs the search and caches
 * the ranking for ten seconds. Paging is applied to the cached ranking on every request, so later
 * pages of the same search reuse it.
 */
namespace Gallerel.WebApiCore.ApiControllers;

using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using LazyCache;


/// <summary>
/// Content search across the config items and documents the caller may read. GET /api/GallerelSearch/Kinds lists the kinds that can be searched; GET /api/GallerelSearch searches them for the entered text.
/// </summary>
[Authorize(Policy = "Authenticated")]
[ApiController]
[Route("api/GallerelSearch")]
public class GallerelSearchController : ControllerBase
{
    /// <summary>
    /// The constructor receives these services and holds them for the request; none of them is
    /// disposed or replaced here.
    /// </summary>
    private readonly GallerelSearchManager _manager;
    private readonly UserService _userService;
    private readonly PermissionManager _permissionManager;
    private readonly ProductKeyService _productKeyService;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly IAppCache _cache;
    private readonly ILogger<GallerelSearchController> _logger;

    /// <summary>
    /// How long a search's ranking stays cached, so that a following request for the same search (such as the next page) does not run it again.
    /// </summary>
    private static readonly TimeSpan RankingLifetime = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Creates the controller.
    /// </summary>
    /// <param name="manager">GallerelSearch Manager.</param>
    /// <param name="userService">User Service.</param>
    /// <param name="permissionManager">Permission Manager.</param>
    /// <param name="productKeyService">Product Key Service.</param>
    /// <param name="systemParameterManager">System Parameter Manager.</param>
    /// <param name="cache">In-memory cache for parameters and search rankings.</param>
    /// <param name="logger">Logger.</param>
    public GallerelSearchController(GallerelSearchManager manager, UserService userService, PermissionManager permissionManager, ProductKeyService productKeyService, SystemParameterManager systemParameterManager, IAppCache cache, ILogger<GallerelSearchController> logger)
    {
        // Each dependency is checked here, so a missing registration fails when the controller is
        // created rather than partway through a request.
        _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        _permissionManager = permissionManager ?? throw new ArgumentNullException(nameof(permissionManager));
        _productKeyService = productKeyService ?? throw new ArgumentNullException(nameof(productKeyService));
        _systemParameterManager = systemParameterManager ?? throw new ArgumentNullException(nameof(systemParameterManager));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }


    /// <summary>
    /// The kinds the current user may search.
    /// </summary>
    /// <returns>The list of search kinds.</returns>
    [HttpGet]
    [Route("Kinds")]
    [ProducesResponseType(typeof(IEnumerable<SearchKindDto>), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(500)]
    public ActionResult<IEnumerable<SearchKindDto>> Kinds()
    {
        try
        {
            // The same role ids that drive the search's permissions decide which kinds are listed,
            // so this list matches what a search with no excluded kinds would cover.
            return Ok(KindsOfCurrentUser(RoleIds(_userService.GetCurrentUser())).Select(SearchKindDto.From).ToList());
        }
        catch (Exception e)
        {
            // Any failure, including an unparsable system parameter in KindsOfCurrentUser, becomes
            // a logged 500.
            return this.ServerError(e, "Could not list the kinds to search");
        }
    }

    /// <summary>
    /// Searches the items the user may read, in the kinds not excluded by the request, for the entered text, and answers the requested page of the ranked hits with the time taken.
    /// </summary>
    /// <param name="request">The request containing search parameters.</param>
    /// <param name="linkAccess">Read access to linked items, used to hide articles the user cannot read.</param>
    /// <param name="articleManager">Article Manager.</param>
    /// <param name="c4DiagramSets">The C4 diagram set security service.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The ranked search hits, 200.</returns>
    [HttpGet]
    [Route("")]
    [ProducesResponseType(typeof(GallerelSearchResponseDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(408)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<GallerelSearchResponseDto>> Search([FromQuery] GallerelSearchRequestDto request, [FromServices] IArticleLinkReadAccess linkAccess, [FromServices] ArticleManager articleManager, [FromServices] IC4DiagramSetSecurityService c4DiagramSets, CancellationToken ct = default)
    {
        // This fallback keeps BuildQuery from throwing on a null request, so a missing request
        // gets the same 400 as empty text.
        request ??= new GallerelSearchRequestDto();
        (GallerelSearchQuery query, var problem) = BuildQuery(request);

        // BuildQuery returns a null query only together with a message, so the fallback text here
        // is used only if that ever changes.
        if (query == null)
        {
            // No search runs for a rejected query, and the stopwatch has not started yet.
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, problem ?? "Enter something to search for.", (List<Error>)null));
        }

        // The stopwatch starts after validation, so the reported time covers either the cache
        // lookup or the full scope build and search.
        var watch = Stopwatch.StartNew();

        try
        {
            var user = _userService.GetCurrentUser();
            var roleIds = RoleIds(user);
            var excludedKinds = SplitKeys(request.ExcludedKinds);
            // Each caller has its own cached ranking for the same query and excluded kinds,
            // because the scope also depends on the caller's administrator flag and access.
            var callerId = HttpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? HttpContext.User.Identity?.Name;
            var cacheKey = CacheKey(query, excludedKinds, $"{Other.GetRoleIdList(user)}_{_userService.CurrentUserIsAdministrator()}_{callerId}");

            // A null from the cache means a miss; any ranking found is used as it is, without
            // rebuilding the scope.
            if (_cache.Get<GallerelSearchRanking>(cacheKey) is not { } ranking)
            {
                // Excluded kinds are removed from the caller's permitted kinds, so excluding a
                // kind the caller cannot read changes nothing.
                var kinds = SearchKindCatalog.Without(KindsOfCurrentUser(roleIds), excludedKinds);
                var scope = BuildScope(kinds, roleIds, _userService.CurrentUserIsAdministrator());
                // This must follow BuildScope, because the C4 diagram set scope is decided from
                // the scope's item types.
                scope.C4DiagramSets = await C4DiagramSetScopeAsync(scope.ItemTypes, c4DiagramSets);

                // Articles hidden from the caller through their links.
                scope.HiddenArticles = Gallerel.WebAPICore.Helpers.HiddenArticles.ByLinks(articleManager, linkAccess);

                // The request's cancellation token is passed on, so an aborted request ends the
                // search through the 499 branch below.
                ranking = await _manager.SearchAsync(query, scope, ct);
                // The expiry is absolute, ten seconds after the search finished, however often the
                // ranking is read.
                _cache.Add(cacheKey, ranking, DateTimeOffset.UtcNow.Add(RankingLifetime));
            }

            watch.Stop();

            // The count logged is the whole ranking, not the page returned.
            _logger.LogDebug("The top search found {Total} item(s) in {DurationMs} ms (regular expression: {Regex}, truncated: {Truncated})", ranking.Hits.Count, watch.ElapsedMilliseconds, query.Regex, ranking.Truncated);

            // Page and page size are not part of the cache key, so moving between pages only
            // re-slices the same ranking.
            return Ok(GallerelSearchResponseDto.From(ranking.Page(request.Page, request.PageSize), watch.ElapsedMilliseconds));
        }
        catch (ContentSearchQueryException e)
        {
            // A query the search engine rejects is reported as the caller's error, with the
            // exception's message as the reason.
            return BadRequest(ApiCollectionHelper.GetApiCollection(400, e.Message, (List<Error>)null));
        }
        catch (ContentSearchTimeoutException e)
        {
            // The stopwatch is still running here, so the logged time is measured up to the moment
            // the timeout was caught.
            _logger.LogWarning("The top search's expression timed out after {DurationMs} ms", watch.ElapsedMilliseconds);
            // The timeout is answered with 408, not 500, so the caller can tell it apart from a
            // server fault.
            return StatusCode(408, ApiCollectionHelper.GetApiCollection(408, e.Message, (List<Error>)null));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only a cancellation of this request's own token becomes 499; any other cancellation
            // falls through to the 500 branch.
            return StatusCode(499);
        }
        catch (Exception e)
        {
            return this.ServerError(e, "Could not search");
        }
    }

    /// <summary>
    /// Turns the request into a query.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns>The query, or null and the reason when there is nothing to search for.</returns>
    public static (GallerelSearchQuery Query, string Message) BuildQuery(GallerelSearchRequestDto request)
    {
        // A null request is a programming error here; Search replaces null before calling this
        // method.
        ArgumentNullException.ThrowIfNull(request);

        // Text that is only whitespace counts as empty and is rejected before any switches are
        // read.
        if (string.IsNullOrWhiteSpace(request.Q))
        {
            return (null, "Enter something to search for.");
        }

        // The text is trimmed, so "  order " and "order" build the same query and the same cache
        // key.
        var query = new GallerelSearchQuery
        {
            Text = request.Q.Trim(),

            Regex = request.Regex,

            // A regular expression always matches case and is never limited to whole words.
            MatchCase = request.Regex || request.MatchCase,
            WholeWord = !request.Regex && request.WholeWord,

            SearchNames = request.SearchNames,
            SearchDescriptions = request.SearchDescriptions,
            SearchContent = request.SearchContent,
            IncludeIcons = request.IncludeIcons,

            IncludeImages = request.IncludeImages,

            IncludeFiles = request.IncludeFiles,

            // The Custom Metadata.
            SearchMetadata = request.SearchMetadata,

            // The Tags.
            SearchTags = request.SearchTags,

            IncludeDeleted = request.IncludeDeleted,

            ShowDescriptions = request.ShowDescriptions,
            ShowTags = request.ShowTags,
            ExcludeDefaults = request.ExcludeDefaults
        };

        // A query that passes the text check can still be rejected when SearchesAnything is false,
        // and the message names the places to choose from.
        return query.SearchesAnything
            ? (query, null)
            : (null, "Choose at least one place to search in: names, descriptions, Article content, Custom Metadata or Tags.");
    }

    /// <summary>
    /// The search scope for the caller: the config item types of the kinds without a document type, and the document types of the others.
    /// </summary>
    /// <param name="kinds">The kinds to search.</param>
    /// <param name="roleIds">The caller's role ids.</param>
    /// <param name="isAdministrator">Whether the caller sees every resource.</param>
    /// <returns>The scope.</returns>
    public static GallerelSearchScope BuildScope(IReadOnlyCollection<SearchKind> kinds, List<int> roleIds, bool isAdministrator)
    {
        // Roles may be null and are replaced with an empty list, but the kinds must be given.
        ArgumentNullException.ThrowIfNull(kinds);

        // Each kind goes to exactly one list: kinds with a document type give that type, and the
        // others give their item type. For example, two kinds sharing one item type and no
        // document type add that type only once.
        return new GallerelSearchScope
        {
            ItemTypes = kinds.Where(kind => !kind.DocumentType.HasValue).Select(kind => kind.Type).Distinct().ToList(),
            DocumentTypes = kinds.Where(kind => kind.DocumentType.HasValue).Select(kind => kind.DocumentType.Value).Distinct().ToList(),
            RoleIds = roleIds ?? [],
            AllResources = isAdministrator
        };
    }

    /// <summary>
    /// The C4 diagram sets the caller may read: none when no C4 diagram set kind is in the scope, every set for an administrator, otherwise the sets the caller has access to.
    /// </summary>
    /// <param name="permitted">The config item types in the scope.</param>
    /// <param name="c4DiagramSets">The C4 diagram set security service.</param>
    /// <returns>The C4 diagram set scope.</returns>
    public static async Task<C4DiagramSetScope> C4DiagramSetScopeAsync(IReadOnlyCollection<ConfigItemTypes> permitted, IC4DiagramSetSecurityService c4DiagramSets)
    {
        // Both arguments are required, even when the scope turns out to be None.
        ArgumentNullException.ThrowIfNull(permitted);
        ArgumentNullException.ThrowIfNull(c4DiagramSets);

        // The security service is only called when a C4 diagram set type is in scope, and the list
        // of accessible set ids is only fetched for someone who is not an administrator.
        return !permitted.Contains(ConfigItemTypes.C4DiagramSets) && !permitted.Contains(ConfigItemTypes.C4DiagramSet)
            ? C4DiagramSetScope.None
            : c4DiagramSets.CurrentUserIsAdministrator()
                ? C4DiagramSetScope.Every
                : C4DiagramSetScope.Only(await c4DiagramSets.GetAccessibleC4DiagramSetIdsAsync());
    }

    /// <summary>
    /// The key of a search's ranking in the cache: the query's switches, the caller's roles, the kinds left out and the text itself.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="excludedKinds">The kinds left out.</param>
    /// <param name="roleIdList">The caller's role ids.</param>
    /// <returns>The key.</returns>
    public static string CacheKey(GallerelSearchQuery query, IEnumerable<string> excludedKinds, string roleIdList)
    {
        // Only the query is required; null excluded kinds are treated as empty.
        ArgumentNullException.ThrowIfNull(query);

        // The fifteen switches become one digit each, in a fixed order. A regular expression
        // search of names only gives "110100000000000", because BuildQuery forces MatchCase on for
        // a regular expression.
        var switches = string.Concat(new[] { query.Regex, query.MatchCase, query.WholeWord, query.SearchNames, query.SearchDescriptions, query.SearchContent, query.IncludeIcons, query.IncludeImages, query.IncludeFiles, query.SearchMetadata, query.SearchTags, query.IncludeDeleted, query.ShowDescriptions, query.ShowTags, query.ExcludeDefaults }.Select(on => on ? '1' : '0'));
        // Keys are upper-cased, deduplicated and sorted ordinally, so "b,a,A" and "A,B" give the
        // same part, "A,B".
        var kinds = string.Join(",", (excludedKinds ?? []).Select(key => key.ToUpperInvariant()).Distinct().Order(StringComparer.Ordinal));

        // The text comes last and its length is placed before it, so the text is written exactly
        // as given.
        return string.Create(CultureInfo.InvariantCulture, $"GallerelSearch_{switches}_{roleIdList}_{kinds}_{query.Text.Length}:{query.Text}");
    }

    /// <summary>
    /// The comma separated list of search kind keys, turned into their keys.
    /// </summary>
    /// <param name="keys">The keys, separated with commas.</param>
    /// <returns>The keys; empty for nothing.</returns>
    public static List<string> SplitKeys(string keys) => (keys ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>
    /// The user's roles as role ids.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>The role ids; empty for no user.</returns>
    private static List<int> RoleIds(User user) => user?.Roles.Where(role => role.RoleId is not null).Select(role => role.RoleId.Value).ToList() ?? [];

    /// <summary>
    /// The search kinds the caller may read, by its permissions, its product key and the system parameters.
    /// </summary>
    /// <param name="roleIds">The caller's role ids.</param>
    /// <returns>The kinds.</returns>
    private List<SearchKind> KindsOfCurrentUser(List<int> roleIds)
    {
        // Permissions come from the role ids alone; the administrator flag is applied separately
        // in the catalog call.
        var permissions = _permissionManager.GetByRoles(roleIds);

        // Both parameters are cached under fixed keys shared by every user. bool.Parse throws on
        // any value other than "true" or "false" in any letter case, and that failure surfaces as
        // a 500 in the calling endpoint.
        var useContracts = _cache.GetOrAdd("BaseApiController_UseContracts", () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
        var useActiveDirectoryGroups = _cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups", () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups).Value));

        // The kinds depend on the product key's keys, so a kind the product key does not cover is
        // not offered even to an administrator.
        return SearchKindCatalog.For(permissions, _userService.CurrentUserIsAdministrator(), _productKeyService.GetProductKey().Data.Keys, useContracts, useActiveDirectoryGroups);
    }

    /// <summary>
    /// The 500 with the ApiCollection and a log line.
    /// </summary>
    /// <param name="ex">The exception.</param>
    /// <param name="message">What could not be done.</param>
    /// <returns>The error.</returns>
    private ObjectResult ServerError(Exception ex, string message)
    {
        // The 500 body carries the exception through the ApiCollection, built before logging so
        // the log can reuse its error message.
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, message, ex);

        // The null-conditional access lets this run without a request context; the path is then
        // logged as null.
        _logger.LogError(ex, "Uri: '{GallerelSearch_RequestUri}', {GallerelSearch_ErrorMessage}", HttpContext?.Request?.Path.Value, apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
    }
}
