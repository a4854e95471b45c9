/*
 * Handles a GET content search by turning the query-string DTO into a ContentSearchQuery, running
 * it on the injected ContentSearchManager and wrapping the result with its elapsed time.
 * BuildQuery checks the request and normalises it; any check that fails is returned as a 400
 * before the manager is ever called. HiddenByLinks adds an optional filter callback, built only
 * when both optional services are injected. Errors and timeouts from the search are each mapped to
 * their own status code and error collection.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Exposes content search to API clients (Web App): full-text search over articles, snippets, templates, documents and their metadata
/// in normal (word by word), phrase and regular expression mode.
/// Used from GUI through api/ContentSearch/.
/// </summary>
[ApiController]
[Route("api/ContentSearch")]
[Authorize(Policy = ReadPolicy)]
public class ContentSearchController(
	ContentSearchManager manager,
	ILogger<ContentSearchController> logger) : ControllerBase
{
	/// <summary>
	/// Policy name used by the class's Authorize attribute; it has to match a policy registered in
	/// ASP.NET Core authorization, or authorization fails at request time.
	/// </summary>
	public const string ReadPolicy = "Administrator | Repository_A:Repository_Articles";
	/// <summary>
	/// The primary constructor parameters are checked here, so a missing registration fails when
	/// the controller is built rather than on first search.
	/// </summary>
	private readonly ContentSearchManager _manager = manager ?? throw new ArgumentNullException(nameof(manager));
	private readonly ILogger<ContentSearchController> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

	/// <summary>
	/// Searches configured content. Pick the document types by their value: 0 Article, 1 Snippet, 2 Template, 3 Document Profile.
	/// </summary>
	/// <returns>OK with hits, total and page info; BadRequest if nothing was entered to search for.</returns>
    [HttpGet("")]
    [ProducesResponseType(200, Type = typeof(ContentSearchResponseDto))]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [ProducesResponseType(408)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<ContentSearchResponseDto>> Search(
		[FromQuery] ContentSearchRequestDto request,
		CancellationToken ct = default,
		[FromServices] ArticleManager? articleManager = null,
		[FromServices] IArticleLinkReadAccess? linkAccess = null)
	{
		(var query, var validationError) = BuildQuery(request ?? new ContentSearchRequestDto());
		// A null query always comes with a reason from BuildQuery; the fallback text only covers a
		// null reason.
		if (query is null) {
			return BadRequest(ApiCollectionHelper.GetApiCollection(400, validationError ?? "Enter something to search for."));
		}

		// Started before the try so the timeout handler can log how long the search ran.
		var watch = Stopwatch.StartNew();

		try {
			// The callback is null when either optional service is missing; it is passed through
			// as is.
			var result = await _manager.SearchAsync(query, HiddenByLinks(articleManager, linkAccess), ct);

			// Stopped before logging so the logged duration and the one in the response are the
			// same value.
			watch.Stop();
			_logger.LogDebug("Content search returned {Total} document(s) from {Scanned} candidate(s) in {Mode} mode over {Kinds} kind(s) in {DurationMs} ms (truncated: {Truncated})",
				result.Total,
				result.ScannedDocuments,
				query.Mode,
				query.DocumentTypes.Count == 0 ? 4 : query.DocumentTypes.Count,
				watch.ElapsedMilliseconds,
				result.Truncated);

			return Ok(ContentSearchResponseDto.From(query, result, watch.ElapsedMilliseconds));
		}
		catch (ContentSearchQueryException exception) {
			// Query errors raised by the manager, such as a pattern it rejects, are reported like
			// local validation errors.
			return BadRequest(ApiCollectionHelper.GetApiCollection(400, exception.Message));
		}
		catch (ContentSearchTimeoutException exception) {
			// The query is non-null here because the search only runs after the BadRequest return
			// above.
			_logger.LogWarning("Content search expression timed out after {DurationMs} ms in {Mode} mode", watch.ElapsedMilliseconds, query.Mode);
			return StatusCode(408, ApiCollectionHelper.GetApiCollection(408, exception.Message));
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested) {
			// Client navigated away mid request, nothing to send.
			return StatusCode(499);
		}
		catch (Exception ex) {
			// Cancellations not requested by this request's token are not caught by the filter
			// above, so they land here as 500.
			var error = ApiCollectionHelper.GetApiCollection(500, "Could not search content", ex);
			// The request path is logged with the error so the failing search can be traced;
			// HttpContext is null-checked for calls made without one.
			_logger.LogError(ex, "Uri: '{ContentSearch_RequestUri}', {ContentSearch_ErrorMessage}", HttpContext?.Request?.Path.Value, error.GetErrorMessageForLog());
			return StatusCode(500, error);
		}
	}

	/// <summary>
	/// Builds the callback the search uses to drop hits hidden by article links.
	/// Null when no manager or link reader is injected.
	/// </summary>
	public static Func<IEnumerable<int>, ISet<int>>? HiddenByLinks(ArticleManager? articleManager, IArticleLinkReadAccess? linkAccess)
		=> articleManager is null || linkAccess is null
			? null
			: ids => articleManager.GetHiddenByLinks(ids, linkAccess.Visibility());

	/// <summary>
	/// Maps the flat query string to a <see cref="ContentSearchQuery"/>.
	/// </summary>
	/// <returns>The query, or null and a reason when the request can not be searched, for example nothing to search for.</returns>
	public static (ContentSearchQuery? Query, string? Error) BuildQuery(ContentSearchRequestDto request)
	{
		// Search never passes null, because it substitutes a fresh DTO with its defaults.
		ArgumentNullException.ThrowIfNull(request);

		var text = request.Q;
		var mode = request.Mode;
		var documentTypes = request.DocumentTypes;

		// Whitespace-only text is rejected before trimming, so the stored Text is never empty.
		if (string.IsNullOrWhiteSpace(text)) {
			return (null, "Enter something to search for.");
		}

		// Checks run in a fixed order and only the first failure is reported, e.g. blank text with
		// a bad mode reports only the blank text.
		if (!TryParseMode(mode, out var parsedMode)) {
			return (null, $"Unknown search mode '{mode}'. Use Words, Phrase or Regex.");
		}

		if (!TryParseDocumentTypes(documentTypes, out var parsedKinds)) {
			return (null, $"Unknown document type in '{documentTypes}'. Use 0 (Article), 1 (Snippet), 2 (Template) or 3 (Document Profile), comma-separated.");
		}

		// With all three scopes off there is nothing to match in, even when the text is valid.
		if (!request.SearchTitles && !request.SearchContent && !request.SearchMetadata) {
			return (null, "Choose at least one of titles, content or metadata to search in.");
		}

		// Paging is clamped, not rejected: Page 0 or -5 becomes 1, PageSize 0 becomes 1 and 250
		// becomes 100.
		var query = new ContentSearchQuery {
			Text = text.Trim(),
			Mode = parsedMode,
			DocumentTypes = parsedKinds,
			MatchCase = request.MatchCase,
			WholeWord = request.WholeWord,
			SearchTitles = request.SearchTitles,
			SearchContent = request.SearchContent,
			SearchMetadata = request.SearchMetadata,
			IncludeDeleted = request.IncludeDeleted,
			IncludeIcons = request.IncludeIcons,
			IncludeImages = request.IncludeImages,
			IncludeFiles = request.IncludeFiles,
			Page = Math.Max(1, request.Page),
			PageSize = Math.Clamp(request.PageSize, 1, 100)
		};

		return (query, null);
	}

	private static bool TryParseMode(string? mode, out ContentSearchMode parsed)
	{
		// A missing or blank mode falls back to Normal.
		if (string.IsNullOrWhiteSpace(mode)) {
			parsed = ContentSearchMode.Normal;
			return true;
		}

		if (string.Equals(mode.Trim(), "Normal", StringComparison.OrdinalIgnoreCase)) {
			parsed = ContentSearchMode.Normal;
			return true;
		}

		// Enum.TryParse also accepts numeric strings such as "7" and yields values with no member,
		// so IsDefined rejects those.
		return Enum.TryParse(mode.Trim(), ignoreCase: true, out parsed) && Enum.IsDefined(parsed);
	}

	private static bool TryParseDocumentTypes(string? documentTypes, out List<Gallerel.Libraries.Model.Config.ArticleDocumentType> kinds)
	{
		// Assigned before any return so the out value is always set; after a failure it may hold a
		// partial list.
		kinds = [];

		if (string.IsNullOrWhiteSpace(documentTypes)) {
			return true;
		}

		// Empty items and spaces are dropped, so " 0, 2,,3 " reads as 0, 2, 3.
		foreach (var rawValue in documentTypes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
			// byte.TryParse rejects "-1", "256" and "a"; IsDefined rejects a byte with no enum
			// member.
			if (!byte.TryParse(rawValue, out var numeric) || !Enum.IsDefined((Gallerel.Libraries.Model.Config.ArticleDocumentType)numeric)) {
				return false;
			}

			var kind = (Gallerel.Libraries.Model.Config.ArticleDocumentType)numeric;
			// Repeats are kept once in first-seen order, so "1,0,1" gives 1, 0.
			if (!kinds.Contains(kind)) {
				kinds.Add(kind);
			}
		}

		return true;
	}
}
