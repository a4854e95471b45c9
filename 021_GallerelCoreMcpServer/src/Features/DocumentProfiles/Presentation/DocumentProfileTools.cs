/*
 * Exposes Document Profile and profile-based Article operations as MCP tools in the
 * "documentation" group. Each tool is a thin pass-through that forwards its arguments to the
 * injected IDocumentProfileToolService and wraps the call in Guard, so error shaping happens in
 * one place. Reading tools rely only on the class-level read policy, while each tool that changes
 * data also carries the write policy. The Description texts are what MCP clients see as the tool
 * contract, so service behavior changes should be mirrored there.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Features.DocumentProfiles.Application;
using Gallerel.Core.McpServer.Tools;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Presentation;

[Authorize(Policy = "Policy.Repository.Read")]
[McpToolGroup("documentation")]
internal sealed class DocumentProfileTools
{
    private readonly IDocumentProfileToolService _service;
    /// <summary>
    /// Used only by Guard, to record unexpected failures before they are replaced by a generic
    /// message.
    /// </summary>
    private readonly ILogger<DocumentProfileTools> _logger;

    public DocumentProfileTools(
        IDocumentProfileToolService service,
        ILogger<DocumentProfileTools> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>
    /// A null or omitted search is passed through unchanged; how it filters is decided by the
    /// service.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Lists live Document Profiles (id, title, slug), optionally filtered by a search text on title or slug.")]
    public Task<IReadOnlyList<DocumentProfileSummaryDto>> ListDocumentProfiles(
        [Description("Optional search text")] string? search = null,
        CancellationToken ct = default)
        => Guard(() => _service.ListAsync(search, ct), "list document profiles");

    /// <summary>
    /// Returns object rather than a typed DTO, so the response shape is defined entirely by
    /// GetAsync.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Gets a Document Profile by slug with its ordered parts: kind ('content' or 'snippet'), name, isMainBody, and the snippet's slug for snippet parts.")]
    public Task<object> GetDocumentProfile(
        [Description("The profile's slug")] string slug,
        CancellationToken ct = default)
        => Guard(() => _service.GetAsync(slug, ct), "get document profile");

    /// <summary>
    /// The null check on request runs inside the Guard lambda, so a missing payload surfaces as an
    /// InvalidOperationException that Guard rethrows with its message intact instead of the generic
    /// failure text; the other payload tools below use the same pattern.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Creates a Document Profile. Parts, when given, are set in the same call: an ordered list of { kind: 'content'|'snippet', name, snippet (slug, snippet parts only), isMainBody?, isRequired? }. Rules: two content parts are never adjacent; without an isMainBody flag the first content part is the Main Body; a required content part left empty is a documentation health finding, never a refused save.")]
    public Task<object> CreateDocumentProfile(
        [Description("Create payload. Required: title. Optional: slug, tagIds, parts.")] CreateDocumentProfileRequestDto request,
        CancellationToken ct = default)
        => Guard(() => _service.CreateAsync(request ?? throw new InvalidOperationException("Request payload is required."), ct), "create document profile");

    /// <summary>
    /// Per its description this tool touches only title, slug and tags; part structure goes through
    /// SetDocumentProfileParts, so keep the two payloads separate.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Renames or retags a Document Profile by slug (newSlug renames it). Structure is changed with set_document_profile_parts.")]
    public Task<object> UpdateDocumentProfile(
        [Description("Update payload. Required: slug. Optional: title, newSlug, tagIds.")] UpdateDocumentProfileRequestDto request,
        CancellationToken ct = default)
        => Guard(() => _service.UpdateAsync(request ?? throw new InvalidOperationException("Request payload is required."), ct), "update document profile");

    /// <summary>
    /// Slug and parts arrive as separate arguments and go to SetPartsAsync untouched; since array
    /// position becomes the sort order and omitted parts are removed, clients must send the
    /// complete list every time.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Replaces the whole ordered part list of a Document Profile. Parts left out are removed; an entry with partId updates that part in place, one without creates a new part. Array order is the sort order. Returns the profile plus warnings naming Articles that now hold dangling content parts.")]
    public Task<object> SetDocumentProfileParts(
        [Description("The profile's slug")] string slug,
        [Description("The complete ordered part list: { partId?, kind: 'content'|'snippet', name, snippet? (slug), isMainBody?, isRequired? }")] IReadOnlyList<DocumentProfilePartInput> parts,
        CancellationToken ct = default)
        => Guard(() => _service.SetPartsAsync(slug, parts, ct), "set document profile parts");

    /// <summary>
    /// Read-only, so only the class-level read policy applies even though it inspects Articles
    /// rather than profiles.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Gets the structure of a profile-based Article: its profile, main body, each section (name, kind, isRequired, content or snippet slug), any dangling content parts that must be resolved before it can be saved, and emptyRequiredParts (required sections still without content).")]
    public Task<object> GetArticleComposition(
        [Description("The article's slug")] string slug,
        CancellationToken ct = default)
        => Guard(() => _service.GetCompositionAsync(slug, ct), "get article composition");

    /// <summary>
    /// Template filling and placeholder substitution happen in CreateArticleFromProfileAsync;
    /// unfilled placeholders come back as warnings in the result instead of failing the call.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Creates an Article composed from a Document Profile. contentParts are addressed by part name. templateSlug starts the main body from a Template (its Source Template is recorded); a Template that uses the same Document Profile also fills every content part the request leaves out with its starter text. variables fill {{ name }} placeholders; unfilled ones are reported in warnings. resourceIds link the Article to Resources.")]
    public Task<object> CreateArticleFromProfile(
        [Description("Create payload. Required: title, profileSlug. Optional: slug, mainBody, contentParts [{ part, content }], tagIds, resourceIds, templateSlug, variables { name: value }.")] CreateArticleFromProfileRequestDto request,
        CancellationToken ct = default)
        => Guard(() => _service.CreateArticleFromProfileAsync(request ?? throw new InvalidOperationException("Request payload is required."), ct), "create article from profile");

    /// <summary>
    /// The refusal naming unresolved dangling parts reaches the client only if the service reports
    /// it as InvalidOperationException, because Guard replaces any other exception with generic
    /// text.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Writes the main body and/or content parts (by part name) of a profile-based Article and resolves its dangling content parts ({ part, action: 'delete'|'move', targetPart?, placement? }). Refused, with the dangling parts named, while any remains unresolved.")]
    public Task<object> UpdateArticleContentParts(
        [Description("Update payload. Required: slug. Optional: mainBody, contentParts, resolutions.")] UpdateArticleContentPartsRequestDto request,
        CancellationToken ct = default)
        => Guard(() => _service.UpdateContentPartsAsync(request ?? throw new InvalidOperationException("Request payload is required."), ct), "update article content parts");

    /// <summary>
    /// A null profileSlug means removal; the all-or-nothing save with retry through resolutions
    /// described here is carried out by SetArticleProfileAsync.
    /// </summary>
    [McpServerTool(ReadOnly = false, Destructive = false, OpenWorld = false)]
    [Authorize(Policy = "Policy.Repository.Write")]
    [Description("Assigns, changes or removes (profileSlug null) an Article's Document Profile. Sections that no longer fit become dangling and must be resolved in the same call; when they are not, nothing is saved and the message names them so you can retry with resolutions.")]
    public Task<object> SetArticleDocumentProfile(
        [Description("Payload. Required: slug. profileSlug: the new profile, or null to remove the profile. Optional: resolutions.")] SetArticleDocumentProfileRequestDto request,
        CancellationToken ct = default)
        => Guard(() => _service.SetArticleProfileAsync(request ?? throw new InvalidOperationException("Request payload is required."), ct), "set article document profile");

    /// <summary>
    /// Shapes failures for the MCP client: InvalidOperationException is treated as a user-facing
    /// error and rethrown as is, cancellation passes through because the filter excludes
    /// OperationCanceledException, and anything else is logged with the operation name and
    /// replaced. For example, a TimeoutException during "get document profile" reaches the client
    /// as "Failed to get document profile. Please try again."
    /// </summary>
    private async Task<T> Guard<T>(Func<Task<T>> action, string operation)
    {
        try
        {
            // The action is invoked inside the try, so exceptions thrown synchronously while
            // building the task, such as the request null checks, are caught as well as faulted
            // tasks.
            return await action();
        }
        catch (InvalidOperationException)
        {
            // A bare throw keeps the original stack trace; without this clause the general clause
            // below would log these messages and hide them behind the generic text.
            throw;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Logged before replacement because the new exception carries no inner exception, so
            // the log is the only place the original error and stack remain.
            _logger.LogError(ex, "Failed to {Operation}", operation);
            throw new InvalidOperationException($"Failed to {operation}. Please try again.");
        }
    }
}
