using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Swagger;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Stores client-owned JSON configuration documents keyed by a caller-supplied GUID.
    /// The server only checks size and structural bounds of the document.
    /// All endpoints require authentication.
    /// </summary>
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("api/AgentConfigurations")]
    [OutputCache(PolicyName = "NoCache")]
    [Authorize]
    public class AgentConfigurationController(
        ILogger<AgentConfigurationController> logger,
        Gallerel.Libraries.DAL.Config.IAgentConfigurationsRepository repository) : ControllerBase
    {
        private readonly ILogger<AgentConfigurationController> _logger = logger;
        private readonly Gallerel.Libraries.DAL.Config.IAgentConfigurationsRepository _repository = repository;

        /// <summary>
        /// Maximum accepted document size, measured in bytes of the request body.
        /// </summary>
        public const int MaxDocumentBytes = 1024 * 1024;

        /// <summary>
        /// Returns the JSON document stored for a configuration id.
        /// </summary>
        /// <param name="id">The caller-supplied configuration GUID.</param>
        /// <remarks>
        /// Response codes:
        ///
        /// 200: OK. Returns the document body verbatim. The current server-owned strong ETag is set on the response.
        /// 304: Not Modified. The supplied If-None-Match value matched the current ETag.
        /// 401: Unauthorized. The caller is not authenticated.
        /// 404: Not Found. No document exists with the supplied id.
        /// 500: Internal Server Error. The request could not be executed.
        /// </remarks>
        [Microsoft.AspNetCore.Mvc.HttpGet("{id:guid}")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status304NotModified)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> Get(Guid id)
        {
            try
            {
                var body = await _repository.SelectByConfigurationIdAsync(id);

                if (body == null)
                {
                    return ProblemWithCode(StatusCodes.Status404NotFound,
                        "not_found",
                        $"No configuration document exists with id '{id:D}'.");
                }

                var etag = Gallerel.Libraries.DAL.Config.AgentConfigurationETagHelper.ComputeETag(body);

                Response.Headers.ETag = etag;

                if (AnyTagMatches(Request.Headers.IfNoneMatch, etag))
                {
                    return StatusCode(StatusCodes.Status304NotModified);
                }

                Response.Headers.CacheControl = "no-store";

                return Content(body, "application/json; charset=utf-8");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, @"Uri: '{AgentConfiguration_Get_RequestUri}', {AgentConfiguration_Get_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);

                return ProblemWithCode(StatusCodes.Status500InternalServerError,
                    "internal_error",
                    "Could not get the agent configuration document.");
            }
        }

        /// <summary>
        /// Validates and stores the body for the configuration id. Creates the document when none exists. A leading UTF-8 BOM is stripped; a BOM-only
        /// body is rejected as invalid JSON.
        /// </summary>
        /// <param name="id">The caller-supplied configuration GUID. The ETag is computed from the stored body; the GUID is only the storage key.</param>
        /// <remarks>
        /// Response codes:
        ///
        /// 201: Created. The document did not exist and was created; the new ETag is set on the response.
        /// 204: No Content. The document was replaced; the new ETag is set on the response.
        /// 400: Bad Request. The body failed validation (invalid UTF-8, not a JSON object, too deeply nested, or an unsupported conditional header).
        /// 401: Unauthorized. The caller is not authenticated.
        /// 412: Precondition Failed. An If-Match value did not match the current stored tag, or the document does not exist.
        /// 413: Payload Too Large. The body exceeds the maximum document size.
        /// 415: Unsupported Media Type. The Content-Type is not a JSON media type.
        /// 500: Internal Server Error. The request could not be executed.
        /// </remarks>
        [Microsoft.AspNetCore.Mvc.HttpPut("{id:guid}")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status412PreconditionFailed)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status413PayloadTooLarge)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status415UnsupportedMediaType)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        [RawJsonRequestBody(Description = "The raw JSON configuration document, stored verbatim. The root must be a JSON object; nesting is capped at 32 levels and the size at 1 MiB.")]
        public async Task<IActionResult> Put(Guid id)
        {
            try
            {
                if (!IsJsonMediaType(Request.ContentType))
                {
                    return ProblemWithCode(StatusCodes.Status415UnsupportedMediaType,
                        "unsupported_media_type",
                        "Content-Type must be application/json or a media type ending in +json; got '" + Request.ContentType + "'.");
                }

                if (id == Guid.Empty)
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest,
                        "empty_id",
                        "The document id must not be the empty GUID.");
                }

                // A conditional GET header is not valid on a write.
                if (!StringValues.IsNullOrEmpty(Request.Headers.IfNoneMatch))
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest,
                        "if_none_match_unsupported",
                        "If-None-Match is not supported on PUT. Use If-Match for optimistic concurrency, or omit conditional headers for last-write-wins.");
                }

                if (Request.ContentLength is > MaxDocumentBytes)
                {
                    return ProblemWithCode(StatusCodes.Status413PayloadTooLarge,
                        "document_too_large",
                        $"The document exceeds the maximum size of {MaxDocumentBytes} bytes (1 MiB).");
                }

                // Reading stops as soon as the body passes the cap.
                var (bodyBytes, tooLarge) = await ReadBodyAsync(HttpContext.RequestAborted);

                if (tooLarge)
                {
                    return ProblemWithCode(StatusCodes.Status413PayloadTooLarge,
                        "document_too_large",
                        $"The document exceeds the maximum size of {MaxDocumentBytes} bytes (1 MiB).");
                }

                if (!TryDecodeUtf8(bodyBytes, out var body))
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest,
                        "invalid_utf8",
                        "The request body is not valid UTF-8.");
                }

                if (!AgentConfigurationDocumentValidator.TryValidate(body, out var validationCode, out var validationMessage))
                {
                    return ProblemWithCode(StatusCodes.Status400BadRequest, validationCode, validationMessage);
                }

                var userId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                var ifMatch = Request.Headers.IfMatch;

                // Empty If-Match is treated the same as no If-Match (last-write-wins).
                if (!StringValues.IsNullOrEmpty(ifMatch))
                {
                    var presentedTags = ParseETagList(ifMatch);

                    var ifMatchSucceeded = await _repository.UpsertIfMatchAsync(id, body, presentedTags, userId);

                    if (!ifMatchSucceeded)
                    {
                        return ProblemWithCode(StatusCodes.Status412PreconditionFailed,
                            "etag_mismatch",
                            $"If-Match does not match the current ETag of the stored document, or no document exists with id '{id:D}'.");
                    }

                    return WriteSuccess(id, body, created: false);
                }

                var created = await _repository.UpsertAsync(id, body, userId);

                return WriteSuccess(id, body, created);
            }
            catch (OperationCanceledException) when (HttpContext.RequestAborted.IsCancellationRequested)
            {
                // The caller went away mid-body; there is no response to send and a 500 would be misleading.
                return new EmptyResult();
            }
            catch (BadHttpRequestException bhre)
            {
                _logger.LogWarning(bhre, @"Uri: '{AgentConfiguration_Put_RequestUri}', {AgentConfiguration_Put_ErrorMessage}", HttpContext.GetRequestUriString(), bhre.Message);

                return bhre.StatusCode == StatusCodes.Status413PayloadTooLarge
                    ? ProblemWithCode(StatusCodes.Status413PayloadTooLarge,
                        "document_too_large",
                        $"The document exceeds the maximum size of {MaxDocumentBytes} bytes (1 MiB).")
                    : ProblemWithCode(bhre.StatusCode, "invalid_body", "The request body could not be read.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, @"Uri: '{AgentConfiguration_Put_RequestUri}', {AgentConfiguration_Put_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);

                return ProblemWithCode(StatusCodes.Status500InternalServerError,
                    "internal_error",
                    "Could not save the agent configuration document.");
            }
        }

        /// <summary>
        /// Deletes the stored document for a configuration id. Deletion is unconditional when no If-Match header is supplied.
        /// </summary>
        /// <param name="id">The caller-supplied configuration GUID.</param>
        /// <remarks>
        /// Response codes:
        ///
        /// 204: No Content. The document was deleted.
        /// 401: Unauthorized. The caller is not authenticated.
        /// 404: Not Found. No document exists with the supplied id.
        /// 412: Precondition Failed. An If-Match value did not match the current stored tag.
        /// 500: Internal Server Error. The request could not be executed.
        /// </remarks>
        [Microsoft.AspNetCore.Mvc.HttpDelete("{id:guid}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status412PreconditionFailed)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> Delete(Guid id)
        {
            try
            {
                var userId = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                var ifMatch = Request.Headers.IfMatch;

                if (!StringValues.IsNullOrEmpty(ifMatch))
                {
                    var presentedTags = ParseETagList(ifMatch);

                    var ifMatchSucceeded = await _repository.DeleteIfMatchAsync(id, presentedTags, userId);

                    if (!ifMatchSucceeded)
                    {
                        return ProblemWithCode(StatusCodes.Status412PreconditionFailed,
                            "etag_mismatch",
                            $"If-Match does not match the current ETag of the stored document, or no document exists with id '{id:D}'.");
                    }

                    return NoContent();
                }

                var deleted = await _repository.DeleteAsync(id, userId);

                if (!deleted)
                {
                    return ProblemWithCode(StatusCodes.Status404NotFound,
                        "not_found",
                        $"No configuration document exists with id '{id:D}'.");
                }

                return NoContent();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, @"Uri: '{AgentConfiguration_Delete_RequestUri}', {AgentConfiguration_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), ex.Message);

                return ProblemWithCode(StatusCodes.Status500InternalServerError,
                    "internal_error",
                    "Could not delete the agent configuration document.");
            }
        }

        private IActionResult WriteSuccess(Guid id, string body, bool created)
        {
            Response.Headers.ETag = Gallerel.Libraries.DAL.Config.AgentConfigurationETagHelper.ComputeETag(body);

            if (created)
            {
                Response.Headers.Location = $"{Request.PathBase}/api/AgentConfigurations/{id:D}";
                return StatusCode(StatusCodes.Status201Created);
            }

            return NoContent();
        }

        // Returns true when any of the presented tags matches the currently stored ETag, including the wildcard '*'.
        private static bool AnyTagMatches(StringValues headerValues, string currentETag)
        {
            if (StringValues.IsNullOrEmpty(headerValues) || !EntityTagHeaderValue.TryParseList(headerValues, out var parsed))
            {
                return false;
            }

            foreach (var etag in parsed)
            {
                if (etag.Tag == "*")
                {
                    return true;
                }

                // Weak tags are compared by their opaque tag alone, so a weak tag matches the same document as the strong one.
                if (StringSegment.Equals(etag.Tag, currentETag, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        // Returns the presented strong tags and the '*' wildcard as strings; weak tags are dropped because writes require a strong match.
        private static IReadOnlyCollection<string> ParseETagList(StringValues headerValues)
        {
            var result = new List<string>();

            if (StringValues.IsNullOrEmpty(headerValues) || !EntityTagHeaderValue.TryParseList(headerValues, out var parsed))
            {
                return result;
            }

            foreach (var etag in parsed)
            {
                if (etag.Tag == "*")
                {
                    result.Add("*");
                    continue;
                }

                if (etag.IsWeak)
                {
                    continue;
                }

                result.Add(etag.Tag.ToString());
            }

            return result;
        }

        private static bool IsJsonMediaType(string contentType)
        {
            if (string.IsNullOrEmpty(contentType) || !MediaTypeHeaderValue.TryParse(contentType, out var mediaType))
            {
                return false;
            }

            var value = mediaType.MediaType;

            return StringSegment.Equals(value, "application/json", StringComparison.OrdinalIgnoreCase)
                || value.EndsWith("+json", StringComparison.OrdinalIgnoreCase);
        }

        // Reads the raw body in chunks, stopping once the total passes the cap so an oversized body is detected without buffering its
        // entirety. Returns tooLarge when the body exceeds the cap; in that case the buffer is discarded.
        private async Task<(byte[] Bytes, bool Oversized)> ReadBodyAsync(CancellationToken cancellationToken)
        {
            using var buffer = new MemoryStream();

            var chunk = new byte[64 * 1024];

            var total = 0;

            while (true)
            {
                var read = await Request.Body.ReadAsync(chunk, cancellationToken);

                if (read <= 0)
                {
                    break;
                }

                total += read;

                if (total > MaxDocumentBytes)
                {
                    return (null, true);
                }

                buffer.Write(chunk, 0, read);
            }

            return (buffer.ToArray(), false);
        }

        // Strict UTF-8 decode: invalid byte sequences are rejected.
        // The leading BOM, if present, is stripped before decoding.
        private static bool TryDecodeUtf8(byte[] bodyBytes, out string body)
        {
            var start = bodyBytes.Length >= 3 && bodyBytes[0] == 0xEF && bodyBytes[1] == 0xBB && bodyBytes[2] == 0xBF ? 3 : 0;

            try
            {
                body = StrictUtf8.GetString(bodyBytes, start, bodyBytes.Length - start);
                return true;
            }
            catch (DecoderFallbackException)
            {
                body = null;
                return false;
            }
        }

        // The stable error code is carried in the problem details' extensions.
        private ObjectResult ProblemWithCode(int statusCode, string code, string detail)
        {
            var result = Problem(detail, statusCode: statusCode);
            ((ProblemDetails)result.Value).Extensions["code"] = code;
            return result;
        }

        // Strict decoder: invalid byte sequences throw instead of being replaced.
        private static readonly System.Text.UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
    }
}
