/*
 * Finds a phrase or regular expression in Articles, Snippets and Templates and replaces it. The
 * work happens in two steps: Preview reports the matches, and Apply writes only the occurrences
 * the caller picked. Both actions first turn the request DTO into a validated ContentReplaceQuery
 * through BuildQuery. They then pass a hidden-article filter, built from optionally injected
 * services, to ContentReplaceManager. Query and search errors become 400 responses. A search
 * timeout becomes 408, a cancelled request 499, and anything else a logged 500.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Find &amp; replace phrase within Articles, Snippets and Templates.
    /// </summary>
    [ApiController]
    [Route("api/ContentSearch/Replace")]
    [Authorize(Policy = ReadPolicy)]
    public class ContentReplaceController : ControllerBase
    {
        /// <summary>
        /// The read policy guards the whole controller. Apply also carries the write policy, and
        /// ASP.NET Core requires every Authorize attribute to pass, so Apply needs both.
        /// </summary>
        public const string ReadPolicy = "Administrator | Repository_A:Repository_Articles";
        public const string WritePolicy = "Administrator | Repository_M:Repository_Articles";

        private readonly ContentReplaceManager _manager;
        private readonly ILogger<ContentReplaceController> _logger;

        public ContentReplaceController(ContentReplaceManager manager, ILogger<ContentReplaceController> logger)
        {
            // Missing dependencies fail when the controller is built, not in the middle of a
            // request.
            this._manager = manager ?? throw new System.ArgumentNullException(nameof(manager));
            this._logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        [HttpPost("Preview")]
        [ProducesResponseType(typeof(ContentReplacePreview), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(408)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<ContentReplacePreview>> Preview([FromBody] ContentReplaceRequestDto request, CancellationToken ct = default, [FromServices] ArticleManager articleManager = null, [FromServices] IArticleLinkReadAccess linkAccess = null)
        {
            var (query, error) = BuildQuery(request);

            // A null query always comes with a message from BuildQuery. The fallback text only
            // matters if that ever changes.
            if (query is null)
                return BadRequest(HttpContext.GetApiCollection(400, error ?? "Enter something to search for."));

            try
            {
                // The article manager and link access are injected per action and default to null.
                // They are passed as they are to build the set of hidden articles.
                var preview = await this._manager.PreviewAsync(query, HiddenArticles.ByLinks(articleManager, linkAccess), ct);

                this._logger.LogDebug("Content replace preview found {Occurrences} occurrence(s) in {Documents} document(s) in {Mode} mode (truncated: {Truncated})", preview.OccurrenceCount, preview.Documents.Count, query.Mode, preview.Truncated);

                return Ok(preview);
            }
            catch (ContentReplaceQueryException ex)
            {
                return BadRequest(HttpContext.GetApiCollection(400, ex.Message));
            }
            catch (ContentSearchQueryException ex)
            {
                return BadRequest(HttpContext.GetApiCollection(400, ex.Message));
            }
            catch (ContentSearchTimeoutException ex)
            {
                return StatusCode(408, HttpContext.GetApiCollection(408, ex.Message));
            }
            catch (System.OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return StatusCode(499);
            }
            catch (System.Exception ex)
            {
                return ServerError(ex, "Could not preview the replace");
            }
        }

        [HttpPost("")]
        [Authorize(Policy = WritePolicy)]
        [ProducesResponseType(typeof(ContentReplaceApplyResult), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(403)]
        [ProducesResponseType(500)]
        public ActionResult<ContentReplaceApplyResult> Apply([FromBody] ContentReplaceApplyRequestDto request, [FromServices] ArticleManager articleManager = null, [FromServices] IArticleLinkReadAccess linkAccess = null)
        {
            var (query, error) = BuildQuery(request);

            if (query is null)
                return BadRequest(HttpContext.GetApiCollection(400, error ?? "Enter something to search for."));

            // Null selections and selections with no occurrence ids are dropped. For example,
            // [null, {OccurrenceIds: []}, {OccurrenceIds: [a]}] leaves one selection.
            var selections = (request.Selections ?? new System.Collections.Generic.List<ContentReplaceSelection>()).Where(s => s is not null && (s.OccurrenceIds?.Count ?? 0) > 0).ToList();

            if (selections.Count == 0)
                return BadRequest(HttpContext.GetApiCollection(400, "Choose at least one occurrence to replace."));

            try
            {
                // Each Apply call gets a new sequential GUID as its correlation id, which is
                // logged below from the result.
                var result = this._manager.Apply(query, selections, Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid(), HiddenArticles.ByLinks(articleManager, linkAccess));

                // The count of written documents includes only those whose outcome is "Replaced",
                // measured against the number of selections requested.
                this._logger.LogInformation("Content replace wrote {Occurrences} occurrence(s) in {Documents} of {Requested} document(s), correlation {CorrelationId}", result.ReplacedCount, result.Documents.Count(d => d.Outcome == "Replaced"), selections.Count, result.CorrelationId);

                return Ok(result);
            }
            catch (ContentReplaceQueryException ex)
            {
                return BadRequest(HttpContext.GetApiCollection(400, ex.Message));
            }
            catch (ContentSearchQueryException ex)
            {
                return BadRequest(HttpContext.GetApiCollection(400, ex.Message));
            }
            catch (System.Exception ex)
            {
                return ServerError(ex, "Could not replace");
            }
        }

        #region Internals

        public static (ContentReplaceQuery, string) BuildQuery(ContentReplaceRequestDto request)
        {
            // A null request or a blank search text gives no query, so both actions answer 400.
            if (request is null || string.IsNullOrWhiteSpace(request.Q))
                return (null, "Enter something to search for.");

            // Phrase mode is the default when the request leaves Mode blank.
            var mode = Gallerel.Libraries.Core.ContentSearch.ContentSearchMode.Phrase;

            if (!string.IsNullOrWhiteSpace(request.Mode))
            {
                // The trimmed mode is parsed without regard to case, so " regex " is accepted.
                // IsDefined rejects numeric text such as "7", which TryParse accepts even though
                // no member has that value.
                if (!System.Enum.TryParse(request.Mode.Trim(), true, out mode) || !System.Enum.IsDefined(mode))
                    return (null, $"Unknown search mode '{request.Mode}'. Use Phrase or Regex.");
            }

            var types = new System.Collections.Generic.List<ArticleDocumentType>();

            foreach (var raw in request.DocumentTypes ?? new System.Collections.Generic.List<int>())
            {
                // In the default unchecked context the int is narrowed to a byte first. For
                // example, 257 becomes 1 before it is checked against the replaceable types.
                var type = (ArticleDocumentType)(byte)raw;

                // One type outside the replaceable set rejects the whole request. The offending
                // value is not skipped.
                if (!ContentReplaceManager.ReplaceableTypes.Contains(type))
                    return (null, "Only Articles, Snippets and Templates are replaced in.");

                // Repeated type values are kept once, in the order they first appear.
                if (!types.Contains(type))
                    types.Add(type);
            }

            // The search text is trimmed. Regex mode always matches case, whatever the request
            // asks for. A null replacement becomes an empty string.
            return (new ContentReplaceQuery
            {
                Text = request.Q.Trim(),
                Mode = mode,
                MatchCase = mode == ContentSearchMode.Regex || request.MatchCase,
                WholeWord = request.WholeWord,
                Replacement = request.Replacement ?? string.Empty,
                DocumentTypes = types
            }, null);
        }

        /// <summary>
        /// An <see cref="ObjectResult"/> keeps the declared statuses independent
        /// of the compiler's implicit result conversion.
        /// </summary>
        private ObjectResult ServerError(System.Exception ex, string message)
        {
            var error = HttpContext.GetApiCollection(500, message, ex);

            // Only the request path is logged, read through null-conditional access, next to the
            // error message built for the log.
            this._logger.LogError(ex, "Uri: '{ContentReplace_RequestUri}', {ContentReplace_ErrorMessage}", HttpContext?.Request?.Path.Value, error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }

        #endregion
    }
}
