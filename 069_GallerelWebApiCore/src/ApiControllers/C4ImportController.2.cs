/*
 * Turns C4 diagram markup into validation previews and, on apply, into stored diagrams, driven by
 * two POST endpoints. Validate parses the markup, matches it against all services, systems,
 * domains, integrations and (when enabled) active contracts, and tags staged icons with existing
 * assets or component types, all without persisting anything. Apply checks the target set, parses
 * again to reject bad markup, and merges entity-type overrides into the conflict resolutions. It
 * then resolves or creates icon component types, hands everything to the apply service and finally
 * synchronizes links. Icon matching is a cascade in which the component-type steps after the
 * custom-upload step only touch entries that still have no component type.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Authorization policies on the class and on an action are combined, so Apply must satisfy both
/// this policy and its own.
/// </summary>
[ApiController]
[Route("api/C4Diagrams/import")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public class C4ImportController(
    ILogger<C4ImportController> logger,
    ILoggerFactory loggerFactory,
    ServiceManager serviceManager,
    SystemManager systemManager,
    DomainManager domainManager,
    IntegrationManager integrationManager,
    ContractManager contractManager,
    C4DiagramRepository repository,
    C4DiagramBoundaryRepository boundaryRepository,
    C4DiagramNodeRepository nodeRepository,
    C4ComponentTypeRepository componentTypeService,
    IconAssetRepository iconAssetRepository,
    IC4LayoutService layoutService,
    Libraries.Core.SystemParameterManager systemParameterManager,
    IC4DiagramSetSecurityService? c4DiagramSetSecurityService = null) : ControllerBase
{
    private readonly ILogger<C4ImportController> _logger = logger;
    private readonly ILoggerFactory _loggerFactory = loggerFactory;
    private readonly ServiceManager _serviceManager = serviceManager;
    private readonly SystemManager _systemManager = systemManager;
    private readonly DomainManager _domainManager = domainManager;
    private readonly IntegrationManager _integrationManager = integrationManager;
    private readonly ContractManager _contractManager = contractManager;
    private readonly C4DiagramRepository _repository = repository;
    private readonly C4DiagramBoundaryRepository _boundaryRepository = boundaryRepository;
    private readonly C4DiagramNodeRepository _nodeRepository = nodeRepository;
    private readonly C4ComponentTypeRepository _componentTypeService = componentTypeService;
    private readonly IconAssetRepository _iconAssetRepository = iconAssetRepository;
    private readonly IC4LayoutService _layoutService = layoutService;
    /// <summary>
    /// Optional; when it is null, Apply skips the per-user set access check and only confirms
    /// through the repository that the set exists.
    /// </summary>
    private readonly IC4DiagramSetSecurityService? _c4DiagramSetSecurityService = c4DiagramSetSecurityService;
    /// <summary>
    /// Resolved once when the controller is constructed, then read by every call to
    /// GetImportContracts.
    /// </summary>
    private readonly bool _useContracts = ResolveUseContracts(systemParameterManager);

    /// <summary>
    /// Reads the UseContracts system parameter and parses its Value with bool.Parse. Any exception
    /// yields false, whether from a missing key, a failed cast or text such as "1" or "yes". Only
    /// "true" or "false" in any letter case, with surrounding whitespace, produce a value.
    /// </summary>
    private static bool ResolveUseContracts(Libraries.Core.SystemParameterManager systemParameterManager)
    {
        try
        {
            return bool.Parse(((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.UseContracts)).Value);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns an empty list rather than null when contracts are disabled, so the matching and
    /// apply services always receive a list.
    /// </summary>
    private List<Contract> GetImportContracts()
    {
        return _useContracts ? _contractManager.GetAllActive() : new List<Contract>();
    }

    /// <summary>
    /// Validates parsed C4 Mermaid markup against existing Gallerel entities (Integrations, Domains, Services). Does not persist any data.
    /// </summary>
    /// <remarks>
    /// Intended for import preview — returns status per item and match candidates for ambiguous aliases.
    /// </remarks>
    /// <response code="200">Import validation result.</response>
    /// <response code="400">Request payload did not match the contract or the markup could not be parsed.</response>
    /// <response code="401">Unauthorized.</response>
    /// <response code="500">A server error occurred.</response>
    [ProducesResponseType(typeof(C4ImportValidationResult), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPost]
    [Route("validate")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
    public async Task<ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> Validate([FromBody] C4ImportValidationRequest request)
    {
        // Parsing sits in its own try block so markup problems become 400 responses, while
        // failures during matching fall into the later block and become 500.
        C4ImportModel parsedDiagram;
        try
        {
            // The factory chooses the parser by source format; anything it throws lands in the
            // general catch below and is returned as rejected input.
            var parser = C4FormatParserFactory.GetParser(request.SourceFormat);
            parsedDiagram = ParseImportMarkup(
                parser,
                request.MermaidMarkup,
                request.SourceFormat,
                request.DiagramTypeOverride,
                request.DrawioSplitFlowOnNewLine,
                request.DrawioSplitFlowOnComma,
                request.DrawioSplitFlowOnSemicolon);
        }
        catch (C4MermaidParseException ex)
        {
            _logger.LogWarning(ex, "C4 import validate parse error. Uri: '{C4Import_Validate_RequestUri}', SourceFormat: {C4Import_Validate_SourceFormat}",
                HttpContext.GetRequestUriString(), request.SourceFormat);
            // The parse error body carries the position and offending token so the caller can
            // point at the bad spot in the markup. Apply returns only the message.
            return BadRequest(new
            {
                message = ex.Message,
                lineNumber = ex.LineNumber,
                columnNumber = ex.ColumnNumber,
                offendingToken = ex.OffendingToken
            });
        }
        catch (Exception ex) when (ex is not C4MermaidParseException)
        {
            _logger.LogWarning(ex, "C4 import validate rejected input. Uri: '{C4Import_Validate_RequestUri}', SourceFormat: {C4Import_Validate_SourceFormat}",
                HttpContext.GetRequestUriString(), request.SourceFormat);
            return BadRequest(new { message = ex.Message });
        }

        try
        {
            // Each manager returns its full entity list, and the matching service works against
            // these in-memory snapshots.
            var services = _serviceManager.GetAll();
            var systems = _systemManager.GetAll();
            var domains = _domainManager.GetAll();
            var integrations = _integrationManager.GetAll();
            var contracts = GetImportContracts();
            C4ImportMatchingService matchingService = new C4ImportMatchingService(
                services,
                systems,
                domains,
                integrations,
                contracts,
                _loggerFactory.CreateLogger<C4ImportMatchingService>());

            C4ImportValidationResult validationResult = matchingService.Validate(parsedDiagram);

            // Icon matching writes its results onto the staging entries of the parsed model. It is
            // skipped when there are none, which avoids loading icon assets and component types.
            if (parsedDiagram.IconStagingEntries.Count > 0)
            {
                await MatchStagedIconsAsync(parsedDiagram);
            }

            Libraries.Models.Generic.Api.Collection_Json.ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, validationResult);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Failures in matching or icon lookup are logged with the request URI and answered
            // with status 500.
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not validate C4 import", ex);
            _logger.LogError(ex, "Uri: '{C4Import_Validate_RequestUri}', {C4Import_Validate_ErrorMessage}", 
                HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Applies a validated import model to the specified C4 Diagram Set, creating or updating diagram nodes, boundaries, and links.
    /// </summary>
    /// <remarks>
    /// The target C4DiagramSetId is required.
    /// </remarks>
    /// <response code="201">Import applied successfully.</response>
    /// <response code="400">Request payload did not match the contract, or the import model failed validation.</response>
    /// <response code="401">Unauthorized.</response>
    /// <response code="500">A server error occurred.</response>
    [ProducesResponseType(typeof(C4ImportApplyResult), 201)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPost]
    [Route("apply")]
    [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
    public async Task<ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection>> Apply([FromBody] C4ImportApplyRequest request)
    {
        // A missing or non-positive set id is rejected before any access check or parsing takes
        // place.
        if (request.C4DiagramSetId <= 0)
        {
            var missingSetCollection = ApiCollectionHelper.GetApiCollection(
                StatusCodes.Status400BadRequest,
                "C4DiagramSetId is required. A diagram cannot be imported without a set.");
            return BadRequest(missingSetCollection);
        }

        // With the security service present, access is checked without admin permissions. The
        // set's DiagramMode then overwrites whatever mode the client sent.
        if (_c4DiagramSetSecurityService != null)
        {
            var (existingSetStatusCode, existingSetMessage, existingSet) =
                await _c4DiagramSetSecurityService.GetC4DiagramSetIfUserHaveAccessAsync(request.C4DiagramSetId, adminPermissions: false);

            // A null set means access was refused or the set was not found; the service's own
            // status code and message are passed straight through.
            if (existingSet == null)
            {
                var accessCollection = ApiCollectionHelper.GetApiCollection(existingSetStatusCode, existingSetMessage);
                return StatusCode(existingSetStatusCode, accessCollection);
            }

            // The apply model takes the diagram mode of the target set.
            request.DiagramMode = (int)existingSet.DiagramMode;
        }

        // The parsed model is discarded here. This pass only rejects markup that would not parse,
        // before any icon asset, component type or diagram is written.
        try
        {
            var parser = C4FormatParserFactory.GetParser(request.SourceFormat);
            ParseImportMarkup(
                parser,
                request.MermaidMarkup,
                request.SourceFormat,
                request.DiagramTypeOverride,
                request.DrawioSplitFlowOnNewLine,
                request.DrawioSplitFlowOnComma,
                request.DrawioSplitFlowOnSemicolon);
        }
        catch (C4MermaidParseException ex)
        {
            _logger.LogWarning(ex, "C4 import apply parse error. Uri: '{C4Import_Apply_RequestUri}', SourceFormat: {C4Import_Apply_SourceFormat}",
                HttpContext.GetRequestUriString(), request.SourceFormat);
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message);
            return BadRequest(errorCollection);
        }
        catch (Exception ex) when (ex is not C4MermaidParseException)
        {
            _logger.LogWarning(ex, "C4 import apply rejected input. Uri: '{C4Import_Apply_RequestUri}', SourceFormat: {C4Import_Apply_SourceFormat}",
                HttpContext.GetRequestUriString(), request.SourceFormat);
            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message);
            return BadRequest(errorCollection);
        }

        try
        {
            // Fallback path: only existence is checked, with no per-user access check, and a
            // missing set is reported as 400.
            if (_c4DiagramSetSecurityService == null)
            {
                var fallbackDiagramSet = await _repository.GetSetAsync(request.C4DiagramSetId);
                if (fallbackDiagramSet == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"The provided C4 diagram set id '{request.C4DiagramSetId}' does not match any existing set.");
                    return BadRequest(notFoundCollection);
                }

                // Without the security service, the set fetched here supplies the diagram mode.
                request.DiagramMode = (int)fallbackDiagramSet.DiagramMode;
            }

            // Must run before the apply service reads ConflictResolutions. If two aliases differ
            // only by letter case, ToDictionary throws inside the merge, and the outer catch turns
            // that into a 500.
            MergeEntityTypeOverrides(request);

            var services = _serviceManager.GetAll();
            var systems = _systemManager.GetAll();
            var domains = _domainManager.GetAll();
            var integrations = _integrationManager.GetAll();
            var contracts = GetImportContracts();

            // Fills ComponentTypeId on CreateNew resolutions that name an icon source and
            // reference, where an existing component type already matches.
            await ResolveIconComponentTypesAsync(request.ConflictResolutions);

            // One sequential GUID is shared by the icon inserts, the apply and the link
            // synchronization, so every write from a single import carries the same correlation
            // id.
            var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
            // Returns a case-insensitive map from alias to component type id, holding both newly
            // created and reused types.
            Dictionary<string, int>? createdIconComponentTypes = await ProcessIconSuggestionsAsync(request.IconSuggestions, correlationId);

            // Adds ids the client matched for suggestions not marked for creation, without
            // replacing ids that came from creation or reuse.
            MergeMatchedIconComponentTypes(request.IconSuggestions, createdIconComponentTypes);

            var applyService = new C4ImportApplyService(
                _repository,
                _boundaryRepository,
                _nodeRepository,
                _layoutService,
                _serviceManager,
                _systemManager,
                _domainManager,
                _integrationManager,
                services,
                systems,
                domains,
                integrations,
                contracts,
                _loggerFactory.CreateLogger<C4ImportApplyService>(),
                _loggerFactory.CreateLogger<C4ImportMatchingService>(),
                new C4DiagramResolver(_repository));

            // The map is passed only when it has entries; an empty map is passed as null.
            var applyResult = await applyService.ApplyAsync(request, correlationId,
                createdIconComponentTypes?.Count > 0 ? createdIconComponentTypes : null);

            // Copies every alias mapping into the result, including the matched ones merged in
            // above, so the caller sees all icon-to-type assignments.
            foreach (var kvp in createdIconComponentTypes)
            {
                applyResult.CreatedIconComponentTypes[kvp.Key] = kvp.Value;
            }

            // Link synchronization failures are logged inside the helper and never turn a
            // successful import into an error response.
            await TrySynchronizeImportedDiagramLinksAsync(applyResult.C4DiagramId, request.C4DiagramSetId, correlationId);

            Libraries.Models.Generic.Api.Collection_Json.ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, applyResult);

            // Returns 201 with an empty location and the apply result in the collection body.
            return Created(string.Empty, apiCollection);
        }
        catch (C4ImportApplyValidationException ex)
        {
            var validationCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, ex.Message);
            return BadRequest(validationCollection);
        }
        catch (Exception ex)
        {
            // The log entry includes the diagram name, source format and set id, so a failed
            // import can be traced without the request body.
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not apply C4 import", ex);
            _logger.LogError(ex, "C4 import apply failed. Uri: '{C4Import_Apply_RequestUri}', DiagramName: '{C4Import_Apply_DiagramName}', SourceFormat: {C4Import_Apply_SourceFormat}, SetId: {C4Import_Apply_SetId}, {C4Import_Apply_ErrorMessage}",
                HttpContext.GetRequestUriString(), request.DiagramName, request.SourceFormat, request.C4DiagramSetId, apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Builds a link sync service over the diagram and node repositories and runs it for the
    /// imported diagram. Any exception is only logged as a warning.
    /// </summary>
    private async Task TrySynchronizeImportedDiagramLinksAsync(int c4DiagramId, int c4DiagramSetId, Guid correlationId)
    {
        // Apply already rejects non-positive set ids, so this guard does not trigger on that path.
        if (c4DiagramSetId <= 0)
        {
            return;
        }

        try
        {
            var service = new C4DiagramLinkSyncService(_repository, _nodeRepository, new C4DiagramResolver(_repository));
            await service.SynchronizeLinksAsync(c4DiagramId, c4DiagramSetId, true, correlationId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Post-import link synchronization failed for C4 diagram {C4Import_Sync_DiagramId} in set {C4Import_Sync_SetId}. The diagram was imported successfully; links can be synchronized manually.",
                c4DiagramId, c4DiagramSetId);
        }
    }

    /// <summary>
    /// Chooses a parse overload by format. For draw.io with a DrawioC4Parser, the three split flags
    /// are passed and the diagram type falls back to C3 when no override is given. Every other
    /// case, including a draw.io format whose parser is not a DrawioC4Parser, ignores the split
    /// flags. The override is then used when present; otherwise the parser picks the diagram type
    /// itself.
    /// </summary>
    private static C4ImportModel ParseImportMarkup(
        IC4DiagramFormatParser parser,
        string? markup,
        C4SourceFormat sourceFormat,
        C4DiagramType? diagramTypeOverride,
        bool drawioSplitFlowOnNewLine,
        bool drawioSplitFlowOnComma,
        bool drawioSplitFlowOnSemicolon)
    {
        if (sourceFormat == C4SourceFormat.Drawio
            && parser is DrawioC4Parser drawioParser)
        {
            var diagramType = diagramTypeOverride ?? C4DiagramType.C3;
            return drawioParser.Parse(markup, diagramType,
                drawioSplitFlowOnNewLine, drawioSplitFlowOnComma, drawioSplitFlowOnSemicolon);
        }

        return diagramTypeOverride.HasValue
            ? parser.Parse(markup, diagramTypeOverride.Value)
            : parser.Parse(markup);
    }

    /// <summary>
    /// Folds EntityTypeOverrides into ConflictResolutions, matching aliases case-insensitively. For
    /// example, with an existing resolution "api" and overrides {"API": X, "db": Y}, the "api"
    /// resolution gets X, and a new CreateNew resolution is appended for "db" with Y.
    /// </summary>
    private static void MergeEntityTypeOverrides(C4ImportApplyRequest request)
    {
        if (request.EntityTypeOverrides == null || request.EntityTypeOverrides.Count == 0)
        {
            return;
        }

        // Entries appended in the loop below are not added to this dictionary, so lookups only see
        // resolutions that were present on entry.
        var existingByAlias = request.ConflictResolutions.ToDictionary(r => r.ImportAlias, StringComparer.OrdinalIgnoreCase);

        foreach (var (alias, entityType) in request.EntityTypeOverrides)
        {
            if (existingByAlias.TryGetValue(alias, out var resolution))
            {
                resolution.EntityTypeOverride = entityType;
            }
            else
            {
                var newResolution = new C4ImportConflictResolution
                {
                    ImportAlias = alias,
                    Resolution = C4ImportConflictResolutionType.CreateNew,
                    EntityTypeOverride = entityType
                };
                request.ConflictResolutions.Add(newResolution);
            }
        }
    }

    /// <summary>
    /// Runs the icon matchers in a fixed order. Custom component types are found through
    /// MatchedIconAssetId, so the asset hash pass must run first. The Azure, Lucide and known-glyph
    /// passes only fill entries still lacking a component type, so earlier passes win.
    /// </summary>
    private async Task MatchStagedIconsAsync(C4ImportModel parsedDiagram)
    {
        var iconAssets = await _iconAssetRepository.GetAllAsync();

        // Entries without SVG content never enter the map, so none of the matchers below can match
        // them.
        var entryHashMap = BuildEntryHashMap(parsedDiagram.IconStagingEntries);
        if (entryHashMap.Count == 0)
        {
            return;
        }

        MatchCustomUploadIconAssetsByHash(entryHashMap, iconAssets);

        var componentTypes = await _componentTypeService.GetAllAsync();
        // With no component types, entries keep at most their matched icon asset id.
        if (componentTypes.Count == 0)
        {
            return;
        }

        MatchCustomUploadComponentTypes(entryHashMap, componentTypes);
        await MatchAzureEmbeddedComponentTypesBySvgHashAsync(entryHashMap, componentTypes);
        MatchLucideFontAwesomeComponentTypes(entryHashMap, componentTypes);
        MatchKnownImportedGlyphs(entryHashMap, componentTypes);
    }

    /// <summary>
    /// Lucide gallery icons don't match any existing component type by SVG hash. This step
    /// recognises well-known Lucide glyphs and maps them to the corresponding FontAwesome
    /// component type when one exists.
    /// </summary>
    private static void MatchLucideFontAwesomeComponentTypes(
        Dictionary<C4ImportIconEntry, string> entryHashMap,
        List<C4ComponentTypeModel> componentTypes)
    {
        // Only entries still lacking a component type and having SVG content are considered, since
        // the Lucide name is read from the SVG's class attribute.
        var unresolvedEntries = entryHashMap.Keys
            .Where(e => !e.MatchedComponentTypeId.HasValue && !string.IsNullOrEmpty(e.SvgContent))
            .ToList();

        if (unresolvedEntries.Count == 0)
        {
            return;
        }

        // Indexes FontAwesome component types by IconReference, ignoring case, and keeps the
        // lowest SortOrder per reference. For example, two "fa-user" types with SortOrder 5 and 2
        // resolve to the one with 2; on equal SortOrder the stable OrderBy keeps the earlier one
        // in list order.
        var ftComponentTypes = componentTypes
            .Where(ct => ct.IconSource == IconSourceType.Ftawesome && !string.IsNullOrWhiteSpace(ct.IconReference))
            .GroupBy(ct => ct.IconReference, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                g => g.Key,
                g => g.OrderBy(ct => ct.SortOrder).First(),
                StringComparer.OrdinalIgnoreCase);

        if (ftComponentTypes.Count == 0)
        {
            return;
        }

        foreach (var entry in unresolvedEntries)
        {
            // SvgContent is non-empty here because of the filter above.
            var lucideName = ExtractLucideIconName(entry.SvgContent!);
            if (lucideName == null)
            {
                continue;
            }

            // Two lookups are needed. For example, "user-round" maps to "fa-user", and a match
            // then also requires a FontAwesome component type with that reference.
            if (!LucideToFontAwesomeMap.TryGetValue(lucideName, out var ftReference))
            {
                continue;
            }

            if (ftComponentTypes.TryGetValue(ftReference, out var matched))
            {
                entry.MatchedComponentTypeId = matched.C4ComponentTypeId;
                entry.MatchedComponentTypeName = matched.Name;
            }
        }
    }

    /// <summary>
    /// Maps unresolved entries showing the known draw.io API operation glyph to the
    /// FontAwesome "fa-right-left" component type.
    /// </summary>
    private static void MatchKnownImportedGlyphs(
        Dictionary<C4ImportIconEntry, string> entryHashMap,
        List<C4ComponentTypeModel> componentTypes)
    {
        // Picks the lowest-SortOrder FontAwesome type whose reference is "fa-right-left"; with
        // none, this pass does nothing.
        var apiRoutingType = componentTypes
            .Where(ct => ct.IconSource == IconSourceType.Ftawesome
                         && string.Equals(ct.IconReference, "fa-right-left", StringComparison.OrdinalIgnoreCase))
            .OrderBy(ct => ct.SortOrder)
            .FirstOrDefault();

        if (apiRoutingType == null)
        {
            return;
        }

        foreach (var entry in entryHashMap.Keys
                     .Where(e => !e.MatchedComponentTypeId.HasValue && !string.IsNullOrWhiteSpace(e.SvgContent)))
        {
            // Runs after the Lucide pass, so it only sees entries that every earlier pass left
            // unmatched.
            if (IsApiOperationGlyph(entry.SvgContent!))
            {
                entry.MatchedComponentTypeId = apiRoutingType.C4ComponentTypeId;
                entry.MatchedComponentTypeName = apiRoutingType.Name;
            }
        }
    }

    /// <summary>
    /// Detects the draw.io API operation glyph by its view box, colours and path markers.
    /// </summary>
    public static bool IsApiOperationGlyph(string svgContent)
    {
        // Blank input returns false.
        if (string.IsNullOrWhiteSpace(svgContent))
        {
            return false;
        }

        // All five substrings must appear, compared case-insensitively; a partial match returns
        // false.
        return svgContent.Contains("viewBox=\"0 0 50 50\"", StringComparison.OrdinalIgnoreCase)
               && svgContent.Contains("#4bb9bf", StringComparison.OrdinalIgnoreCase)
               && svgContent.Contains("#0078d4", StringComparison.OrdinalIgnoreCase)
               && svgContent.Contains("M23.885", StringComparison.OrdinalIgnoreCase)
               && svgContent.Contains("M14.36", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Extracts the lucide icon name from a served-icon SVG. Lucide's own SVG root element carries
    /// classes like <c>lucide lucide-globe lucide-globe-icon</c>; we take the last
    /// <c>lucide-</c> class, drop a trailing <c>-icon</c> and strip the prefix.
    /// </summary>
    public static string? ExtractLucideIconName(string svgContent)
    {
        // Captures the first double-quoted class attribute anywhere in the text, whichever element
        // carries it. Single-quoted class attributes do not match.
        var classMatch = System.Text.RegularExpressions.Regex.Match(
            svgContent,
            @"class\s*=\s*""([^""]+)""",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        if (!classMatch.Success)
        {
            return null;
        }

        // Splits on spaces only, so tokens separated by tabs or newlines stay joined.
        var tokens = classMatch.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        string? canonical = null;
        foreach (var token in tokens)
        {
            if (!token.StartsWith("lucide-", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Keeps overwriting, so the last lucide- token wins, lowercased to match the map keys.
            canonical = token.ToLowerInvariant();
        }

        if (canonical == null)
        {
            return null;
        }

        // For example, "lucide-globe-icon" becomes "lucide-globe", and the prefix is then stripped
        // to give "globe".
        if (canonical.EndsWith("-icon", StringComparison.OrdinalIgnoreCase))
        {
            canonical = canonical[..^"-icon".Length];
        }

        // Rejects tokens with nothing after the prefix. For example, "lucide-icon" shrinks to
        // "lucide" (6 characters) and "lucide-" is exactly 7, so both return null.
        if (canonical.Length <= "lucide-".Length)
        {
            return null;
        }

        return canonical["lucide-".Length..];
    }

    /// <summary>
    /// Extracts the top-level SVG root id (e.g. <c>order_processing</c>) from an Azure-style SVG.
    /// Azure icons wrap every glyph as <c>&lt;svg id="..."&gt;&lt;g id="..."&gt;&lt;path .../&gt;&lt;/g&gt;&lt;/svg&gt;</c>.
    /// </summary>
    public static string? ExtractSvgRootId(string svgContent)
    {
        // Finds the first <svg opening tag that carries a double-quoted id, which can be a nested
        // svg when the root has none. Because \b also matches after a hyphen, an attribute such as
        // data-id would be captured too.
        var idMatch = System.Text.RegularExpressions.Regex.Match(
            svgContent,
            @"<svg\b[^>]*\bid=""([^""]+)""",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        if (!idMatch.Success)
        {
            return null;
        }

        return idMatch.Groups[1].Value;
    }

    /// <summary>
    /// Extracts the first direct child graphic id, e.g. Azure's <c>&lt;g id="..."&gt;</c> or
    /// diagrams.net's <c>&lt;mask id="..."&gt;</c>. Unlike <see cref="ExtractSvgRootId"/>, this targets
    /// the direct children of the root, skipping defs, title, desc and metadata elements.
    /// </summary>
    public static string? ExtractTopLevelGraphicId(string svgContent)
    {
        // Blank input returns null before any XML parsing.
        if (string.IsNullOrWhiteSpace(svgContent))
        {
            return null;
        }

        try
        {
            // Markup that is not well-formed XML makes Parse throw, and the catch below turns that
            // into null.
            var xdoc = System.Xml.Linq.XDocument.Parse(svgContent, System.Xml.Linq.LoadOptions.PreserveWhitespace);
            var root = xdoc.Root;
            // Only the local name is compared, so an SVG namespace on the root does not prevent a
            // match.
            if (root is null || !root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            foreach (var child in root.Elements())
            {
                if (child.Name.LocalName.Equals("defs", StringComparison.OrdinalIgnoreCase)
                    || child.Name.LocalName.Equals("title", StringComparison.OrdinalIgnoreCase)
                    || child.Name.LocalName.Equals("desc", StringComparison.OrdinalIgnoreCase)
                    || child.Name.LocalName.Equals("metadata", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Children without a non-blank id are passed over, so the id of a later sibling
                // can be returned; grandchildren are never examined.
                var id = child.Attribute("id")?.Value;
                if (!string.IsNullOrWhiteSpace(id))
                {
                    return id;
                }
            }
        }
        catch
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// Computes the normalized SVG hash of every entry that has SVG content.
    /// </summary>
    private static Dictionary<C4ImportIconEntry, string> BuildEntryHashMap(
        IEnumerable<C4ImportIconEntry> entries)
    {
        // Entries with empty SVG are left out, so every value in the map is a normalized hash of
        // real content.
        var hashMap = new Dictionary<C4ImportIconEntry, string>();
        foreach (var entry in entries)
        {
            if (!string.IsNullOrEmpty(entry.SvgContent))
            {
                hashMap[entry] = SvgContentNormalizer.ComputeNormalizedHash(entry.SvgContent);
            }
        }

        return hashMap;
    }

    private static void MatchCustomUploadIconAssetsByHash(
        Dictionary<C4ImportIconEntry, string> entryHashMap,
        List<IconAssetModel> iconAssets)
    {
        // No assets means no icon asset ids are set, and the custom component-type pass then finds
        // nothing.
        if (iconAssets.Count == 0)
        {
            return;
        }

        var assetByHash = new Dictionary<string, IconAssetModel>();
        foreach (var asset in iconAssets)
        {
            if (string.IsNullOrEmpty(asset.SvgContent))
            {
                continue;
            }

            var hash = SvgContentNormalizer.ComputeNormalizedHash(asset.SvgContent);
            // TryAdd keeps the first asset per hash, so when several assets share normalized
            // content, the earliest in the list is the one matched.
            assetByHash.TryAdd(hash, asset);
        }

        if (assetByHash.Count == 0)
        {
            return;
        }

        foreach (var (entry, hash) in entryHashMap)
        {
            // Sets MatchedIconAssetId on every entry whose hash matches, regardless of any match
            // it already has.
            if (assetByHash.TryGetValue(hash, out var asset))
            {
                entry.MatchedIconAssetId = asset.IconAssetId;
            }
        }
    }

    private static void MatchCustomUploadComponentTypes(
        Dictionary<C4ImportIconEntry, string> entryHashMap,
        List<C4ComponentTypeModel> componentTypes)
    {
        // Links entries to Custom component types through the matched asset. For example, asset id
        // 42 is compared as the string "42" against IconReference, which is how
        // ProcessIconSuggestionsAsync stores it.
        foreach (var (entry, _) in entryHashMap)
        {
            if (!entry.MatchedIconAssetId.HasValue)
            {
                continue;
            }

            var iconAssetIdStr = entry.MatchedIconAssetId.Value.ToString();
            var matchedCt = componentTypes.Find(ct =>
                ct.IconSource == IconSourceType.Custom &&
                string.Equals(ct.IconReference, iconAssetIdStr, StringComparison.OrdinalIgnoreCase));

            if (matchedCt != null)
            {
                entry.MatchedComponentTypeId = matchedCt.C4ComponentTypeId;
                entry.MatchedComponentTypeName = matchedCt.Name;
            }
        }
    }

    /// <summary>
    /// Matches unresolved entries against the embedded Azure icon files by normalized hash,
    /// SVG root id and top-level graphic id.
    /// </summary>
    private async Task MatchAzureEmbeddedComponentTypesBySvgHashAsync(
        Dictionary<C4ImportIconEntry, string> entryHashMap,
        List<C4ComponentTypeModel> componentTypes)
    {
        // The unresolved set is captured once, and the root-id and graphic-id passes below
        // re-filter it, so entries matched by hash are skipped later.
        var unresolvedEntries = entryHashMap
            .Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue)
            .ToList();

        if (unresolvedEntries.Count == 0)
        {
            return;
        }

        var azureTypes = componentTypes
            .Where(ct => ct.IconSource == IconSourceType.Azure && !string.IsNullOrWhiteSpace(ct.IconReference))
            .ToList();

        if (azureTypes.Count == 0)
        {
            return;
        }

        // When no icons directory is found, Azure matching is skipped entirely.
        var azureIconsBasePath = ResolveAzureIconsBasePath();
        if (string.IsNullOrWhiteSpace(azureIconsBasePath))
        {
            return;
        }

        // Three case-specific lookup tables are built from the icon files on disk. Hashes use
        // ordinal comparison and ids ignore case; TryAdd keeps the first component type per key,
        // in list order.
        var azureHashToType = new Dictionary<string, C4ComponentTypeModel>();
        var azureRootIdToType = new Dictionary<string, C4ComponentTypeModel>(StringComparer.OrdinalIgnoreCase);
        var azureGraphicIdToType = new Dictionary<string, C4ComponentTypeModel>(StringComparer.OrdinalIgnoreCase);

        foreach (var azureType in azureTypes)
        {
            try
            {
                // For example, "icons/azure/net/x.svg" becomes "net/x.svg", with its slashes
                // replaced by the platform separator before being combined with the base path.
                var relativePath = NormalizeAzureIconReference(azureType.IconReference!);
                var fsPath = System.IO.Path.Combine(
                    azureIconsBasePath,
                    relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));

                // Types whose file is missing or empty are skipped silently.
                if (!System.IO.File.Exists(fsPath))
                {
                    continue;
                }

                var svgContent = await System.IO.File.ReadAllTextAsync(fsPath);
                if (string.IsNullOrWhiteSpace(svgContent))
                {
                    continue;
                }

                var hash = SvgContentNormalizer.ComputeNormalizedHash(svgContent);
                azureHashToType.TryAdd(hash, azureType);

                var rootId = ExtractSvgRootId(svgContent);
                if (rootId != null)
                {
                    azureRootIdToType.TryAdd(rootId, azureType);
                }

                var graphicId = ExtractTopLevelGraphicId(svgContent);
                if (graphicId != null)
                {
                    azureGraphicIdToType.TryAdd(graphicId, azureType);
                }
            }
            catch (Exception ex)
            {
                // A failure on one type is logged at debug level and the loop continues with the
                // next.
                _logger.LogDebug(ex, "Failed to hash Azure icon for ComponentTypeId {ComponentTypeId} (IconReference: {IconReference})",
                    azureType.C4ComponentTypeId, azureType.IconReference);
            }
        }

        if (azureHashToType.Count == 0 && azureRootIdToType.Count == 0 && azureGraphicIdToType.Count == 0)
        {
            return;
        }

        // Hash match has priority. Root ids and then top-level graphic ids are tried only for
        // entries still unresolved, so a weaker match never replaces a stronger one.
        foreach (var (entry, hash) in unresolvedEntries)
        {
            if (azureHashToType.TryGetValue(hash, out var matchedCt))
            {
                entry.MatchedComponentTypeId = matchedCt.C4ComponentTypeId;
                entry.MatchedComponentTypeName = matchedCt.Name;
            }
        }

        if (azureRootIdToType.Count > 0)
        {
            foreach (var (entry, _) in unresolvedEntries.Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue))
            {
                // SvgContent is non-empty because entryHashMap only holds entries that have
                // content.
                var rootId = ExtractSvgRootId(entry.SvgContent);
                if (rootId != null && azureRootIdToType.TryGetValue(rootId, out var matchedCt))
                {
                    entry.MatchedComponentTypeId = matchedCt.C4ComponentTypeId;
                    entry.MatchedComponentTypeName = matchedCt.Name;
                }
            }
        }

        if (azureGraphicIdToType.Count > 0)
        {
            foreach (var (entry, _) in unresolvedEntries.Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue))
            {
                var graphicId = ExtractTopLevelGraphicId(entry.SvgContent);
                if (graphicId != null && azureGraphicIdToType.TryGetValue(graphicId, out var matchedCt))
                {
                    entry.MatchedComponentTypeId = matchedCt.C4ComponentTypeId;
                    entry.MatchedComponentTypeName = matchedCt.Name;
                }
            }
        }
    }

    /// <summary>
    /// Strips the prefix case-insensitively; references without it are returned unchanged.
    /// </summary>
    private static string NormalizeAzureIconReference(string iconReference)
    {
        const string prefix = "icons/azure/";
        return iconReference.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            ? iconReference[prefix.Length..]
            : iconReference;
    }

    /// <summary>
    /// Tries the current directory, then the application base directory. For each, it checks
    /// wwwroot/icons/azure, then the same path under a sibling Gallerel.WebClientCore folder, and
    /// returns the first that exists or null.
    /// </summary>
    private static string? ResolveAzureIconsBasePath()
    {
        var roots = new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory };
        foreach (var r in roots.Where(r => !string.IsNullOrWhiteSpace(r)))
        {
            try
            {
                var primary = System.IO.Path.Combine(r, "wwwroot", "icons", "azure");
                if (System.IO.Directory.Exists(primary))
                {
                    return primary;
                }

                var alt = System.IO.Path.Combine(r, "..", "Gallerel.WebClientCore", "wwwroot", "icons", "azure");
                var fullAlt = System.IO.Path.GetFullPath(alt);
                if (System.IO.Directory.Exists(fullAlt))
                {
                    return fullAlt;
                }
            }
            catch
            {
                // Ignore; try next root
            }
        }

        return null;
    }

    /// <summary>
    /// Only CreateNew resolutions that carry an icon source and reference but no component type id
    /// are filled in.
    /// </summary>
    private async Task ResolveIconComponentTypesAsync(List<C4ImportConflictResolution> resolutions)
    {
        var needsResolution = resolutions
            .Where(r => !r.ComponentTypeId.HasValue
                        && r.IconSource.HasValue
                        && !string.IsNullOrEmpty(r.IconReference)
                        && r.Resolution == C4ImportConflictResolutionType.CreateNew)
            .ToList();

        if (needsResolution.Count == 0)
        {
            return;
        }

        var componentTypes = await _componentTypeService.GetAllAsync();

        foreach (var resolution in needsResolution)
        {
            // Compares the enum as int against the requested source and the reference
            // case-insensitively; the first match in list order wins, and no match leaves
            // ComponentTypeId null.
            var existing = componentTypes.Find(ct =>
                (int)ct.IconSource == resolution.IconSource &&
                string.Equals(ct.IconReference, resolution.IconReference, StringComparison.OrdinalIgnoreCase));

            if (existing != null)
            {
                resolution.ComponentTypeId = existing.C4ComponentTypeId;
            }
        }
    }

    /// <summary>
    /// Creates component types for the icon suggestions marked for creation, reusing an existing
    /// component type with the same name instead of creating a new one.
    /// </summary>
    private async Task<Dictionary<string, int>> ProcessIconSuggestionsAsync(
        List<C4ImportIconSuggestion>? suggestions,
        Guid correlationId)
    {
        // Keys are aliases compared without regard to case, so aliases that differ only in case
        // share one entry.
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (suggestions == null || suggestions.Count == 0)
        {
            return result;
        }

        var allExisting = await _componentTypeService.GetAllAsync();

        // Indexes existing types by trimmed name, ignoring case, keeping the lowest SortOrder and
        // then the lowest id. For example, "Queue" (SortOrder 3, id 9) and " queue " (SortOrder 3,
        // id 4) resolve to id 4.
        var existingComponentTypesByName = allExisting
            .Where(componentType => !string.IsNullOrWhiteSpace(componentType.Name))
            .GroupBy(componentType => componentType.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(componentType => componentType.SortOrder)
                    .ThenBy(componentType => componentType.C4ComponentTypeId)
                    .First(),
                StringComparer.OrdinalIgnoreCase);

        // Only suggestions marked CreateAsComponentType are processed; the others are handled by
        // MergeMatchedIconComponentTypes.
        foreach (var suggestion in suggestions.Where(s => s.CreateAsComponentType))
        {
            if (string.IsNullOrWhiteSpace(suggestion.SvgContent))
            {
                _logger.LogWarning("Skipping icon suggestion for alias '{HostAlias}' — SvgContent is empty", suggestion.HostAlias);
                continue;
            }

            // Falls back to HostAlias, untrimmed, when Name is blank.
            var componentTypeName = string.IsNullOrWhiteSpace(suggestion.Name)
                ? suggestion.HostAlias
                : suggestion.Name.Trim();

            if (string.IsNullOrWhiteSpace(componentTypeName))
            {
                _logger.LogWarning("Skipping icon suggestion for alias '{HostAlias}' — Component Type name is empty", suggestion.HostAlias);
                continue;
            }

            // Reuse an existing component type with the same name.
            if (existingComponentTypesByName.TryGetValue(componentTypeName, out var existingComponentType))
            {
                // Every alias of the suggestion is mapped, and a later suggestion sharing an alias
                // overwrites the earlier value.
                foreach (var alias in suggestion.GetAllAliases())
                {
                    result[alias] = existingComponentType.C4ComponentTypeId;
                }

                _logger.LogInformation(
                    "Reused existing ComponentType {ComponentTypeId} for draw.io icon alias '{HostAlias}' with name '{ComponentTypeName}'",
                    existingComponentType.C4ComponentTypeId,
                    suggestion.HostAlias,
                    componentTypeName);
                continue;
            }

            // Create a custom IconAsset and a ComponentType that references it.
            var iconAsset = new IconAssetModel
            {
                Name = componentTypeName,
                Category = "Draw.io Import",
                SvgContent = suggestion.SvgContent,
                FileName = $"{suggestion.HostAlias}.svg",
                ContentType = "image/svg+xml"
            };
            // The asset is inserted first because the component type stores the new asset id, as a
            // string, in IconReference.
            var iconAssetId = await _iconAssetRepository.InsertAsync(iconAsset, correlationId);

            var componentType = new C4ComponentTypeModel
            {
                Name = iconAsset.Name,
                Description = $"Imported from draw.io icon for {suggestion.HostAlias}",
                Category = "Draw.io Import",
                IconSource = IconSourceType.Custom,
                IconReference = iconAssetId.ToString()
            };
            var created = await _componentTypeService.InsertAsync(componentType, correlationId);
            // Registering the new type by name makes a later suggestion with the same name reuse
            // it rather than create a duplicate.
            existingComponentTypesByName[created.Name.Trim()] = created;

            foreach (var alias in suggestion.GetAllAliases())
            {
                result[alias] = created.C4ComponentTypeId;
            }

            _logger.LogInformation("Created IconAsset {IconAssetId} and ComponentType {ComponentTypeId} for draw.io icon alias '{HostAlias}'",
                iconAssetId, created.C4ComponentTypeId, suggestion.HostAlias);
        }

        return result;
    }

    /// <summary>
    /// Adds ids for suggestions not marked for creation that carry a client-side match. ContainsKey
    /// keeps existing aliases, so created or reused types take precedence.
    /// </summary>
    private static void MergeMatchedIconComponentTypes(
        List<C4ImportIconSuggestion>? suggestions,
        Dictionary<string, int> iconComponentTypeMap)
    {
        if (suggestions == null || suggestions.Count == 0)
        {
            return;
        }

        foreach (var suggestion in suggestions.Where(s => !s.CreateAsComponentType))
        {
            if (suggestion.MatchedComponentTypeId.HasValue)
            {
                foreach (var alias in suggestion.GetAllAliases())
                {
                    if (!iconComponentTypeMap.ContainsKey(alias))
                    {
                        iconComponentTypeMap[alias] = suggestion.MatchedComponentTypeId.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a canonical (kebab-case) Lucide glyph name to the matching FontAwesome icon reference.
    /// </summary>
    private static readonly Dictionary<string, string> LucideToFontAwesomeMap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["user"] = "fa-user",
            ["user-round"] = "fa-user",
            ["user-2"] = "fa-user",
            ["user-circle"] = "fa-user",
            ["user-circle-2"] = "fa-user",
            ["users"] = "fa-users",
            ["server"] = "fa-server",
            ["building"] = "fa-building",
            ["building-2"] = "fa-building",
            ["landmark"] = "fa-landmark",
            ["factory"] = "fa-industry",
            ["warehouse"] = "fa-warehouse",
            ["database"] = "fa-database",
            ["hard-drive"] = "fa-hard-drive",
            ["archive"] = "fa-box-archive",
            ["archive-restore"] = "fa-box-archive",
            ["list"] = "fa-inbox",
            ["list-ordered"] = "fa-list-ol",
            ["inbox"] = "fa-inbox",
            ["message-square"] = "fa-envelope",
            ["messages-square"] = "fa-envelopes-bulk",
            ["globe"] = "fa-globe",
            ["earth"] = "fa-earth-europe",
            ["globe-2"] = "fa-globe",
            ["smartphone"] = "fa-mobile-screen-button",
            ["tablet"] = "fa-tablet-screen-button",
            ["plug"] = "fa-plug",
            ["plug-2"] = "fa-plug",
            ["workflow"] = "fa-diagram-project",
            ["git-branch"] = "fa-code-branch",
            ["radio"] = "fa-broadcast-tower",
            ["wifi"] = "fa-broadcast-tower",
            ["antenna"] = "fa-broadcast-tower",
            ["cpu"] = "fa-microchip",
            ["circuit-board"] = "fa-microchip",
            ["activity"] = "fa-wave-square",
            ["waves"] = "fa-wave-square",
            ["folder"] = "fa-folder",
            ["folder-open"] = "fa-folder-open",
            ["cloud"] = "fa-cloud",
            ["cloud-upload"] = "fa-cloud-arrow-up",
            ["cloud-download"] = "fa-cloud-arrow-down",
            ["box"] = "fa-container-storage",
            ["package"] = "fa-container-storage",
            ["network"] = "fa-network-wired",
            ["share-2"] = "fa-network-wired",
            ["arrow-left-right"] = "fa-right-left",
            ["repeat"] = "fa-right-left",
            ["shield"] = "fa-shield-halved",
            ["shield-check"] = "fa-user-shield",
            ["lock"] = "fa-lock",
            ["key"] = "fa-key",
            ["gauge"] = "fa-gauge-high",
            ["gauge-circle"] = "fa-gauge-high",
            ["bar-chart"] = "fa-chart-line",
            ["activity-square"] = "fa-heart-pulse",
            ["mail"] = "fa-envelope",
            ["at-sign"] = "fa-envelope",
            ["search"] = "fa-magnifying-glass",
            ["search-check"] = "fa-magnifying-glass",
            ["hexagon"] = "fa-dharmachakra",
            ["layers"] = "fa-layer-group",
            ["component"] = "fa-puzzle-piece",
            ["blocks"] = "fa-cubes",
            ["map"] = "fa-map",
            ["route"] = "fa-route",
            ["play"] = "fa-play",
            ["clock"] = "fa-clock",
            ["settings"] = "fa-gears",
            ["tool"] = "fa-screwdriver-wrench",
            ["wrench"] = "fa-screwdriver-wrench",
            ["terminal"] = "fa-terminal",
            ["code"] = "fa-code",
            ["book"] = "fa-book",
            ["file-text"] = "fa-file-lines",
            ["link"] = "fa-link",
            ["tag"] = "fa-tag",
            ["tags"] = "fa-tags"
        };
}
