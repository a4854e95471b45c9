/*
 * Serves two POST endpoints that turn Mermaid text or Draw.io XML into a parsed import model:
 * validate parses and matches without writing anything, while apply parses, resolves icons and
 * component types, then hands the request to an apply service that writes the diagram into a set.
 * Both load every service, system and domain per request, plus active contracts when the contracts
 * parameter is on. Both also pass message-type and endpoint lookups that exist only when the
 * caller meets the matching read policy. Validate tags staged icon entries through a chain of
 * in-memory matching passes, and from the Azure pass on each pass only touches entries the earlier
 * passes left without a component type. Apply merges entity type overrides and fills missing
 * component type ids before it creates icon records, and the alias-to-component-type map it builds
 * goes into the apply service and is copied into the result.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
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
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// API controller for importing Mermaid.js diagrams into the C4 architecture tool.
/// Orchestrates the full import pipeline: parse, match, validate, resolve, and create.
/// </summary>
[ApiController]
[Route("api/C4Diagrams/import")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
[ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
[C4RepositoryAccess(C4RepositoryUse.ApplyImport)]
[ServiceFilter(typeof(C4DiagramSetCacheFilter))]
[Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
public class C4ImportController : ControllerBase
{
  /// <summary>
  /// One sort order shared by all three component-type loads, so every "first match" lookup below
  /// sees candidates ordered by category, then sort order, then name.
  /// </summary>
  private const string ComponentTypeSortOrder = "Category ASC, SortOrder ASC, Name ASC";

  private readonly ILogger<C4ImportController> _logger;
  /// <summary>
  /// Used to create typed loggers for the matching and apply services, which are built fresh for
  /// each request rather than injected.
  /// </summary>
  private readonly ILoggerFactory _loggerFactory;
  private readonly ServiceManager _serviceManager;
  private readonly SystemManager _systemManager;
  private readonly DomainManager _domainManager;
  private readonly ContractManager _contractManager;
  private readonly C4DiagramRepository _repository;
  private readonly C4DiagramBoundaryRepository _boundaryRepository;
  private readonly C4DiagramNodeRepository _nodeRepository;
  private readonly C4ComponentTypeRepository _componentTypeService;
  private readonly IconAssetRepository _iconAssetRepository;
  private readonly IC4LayoutService _layoutService;
  /// <summary>
  /// Optional; when null, Apply checks that the set exists through the diagram repository instead
  /// and takes the diagram mode from that set.
  /// </summary>
  private readonly IC4DiagramSetSecurityService? _c4DiagramSetSecurityService;
  /// <summary>
  /// Together with the authorization service this gates the message-type lookup; if either is
  /// absent the lookup passed to the services is null.
  /// </summary>
  private readonly MessageTypeManager? _messageTypeManager;
  private readonly IAuthorizationService? _authorizationService;
  /// <summary>
  /// Gated the same way as the message-type manager, with the authorization service and the
  /// endpoint read policy.
  /// </summary>
  private readonly EndPointManager? _endPointManager;
  /// <summary>
  /// Read once when the controller is built and consulted by every contracts load in this request.
  /// </summary>
  private readonly bool _useContracts;

  /// <summary>
  /// Constructs C4ImportController.
  /// </summary>
  /// <param name="logger">Logger type for 'C4ImportController' to the LogService.</param>
  /// <param name="loggerFactory">Factory used to create typed loggers for the services orchestrated by the import pipeline.</param>
  /// <param name="serviceManager">Implement ServiceManager instance.</param>
  /// <param name="systemManager">Implements SystemManager instance.</param>
  /// <param name="domainManager">Implements DomainManager instance.</param>
  /// <param name="contractManager">Implements ContractManager instance.</param>
  /// <param name="repository">Implements C4DiagramRepository instance.</param>
  /// <param name="boundaryRepository">Implements C4DiagramBoundaryRepository instance.</param>
  /// <param name="nodeRepository">Implements C4DiagramNodeRepository instance.</param>
  /// <param name="componentTypeService">Implements C4ComponentTypeRepository instance.</param>
  /// <param name="iconAssetRepository">Implements IconAssetRepository instance.</param>
  /// <param name="layoutService">Implements IC4LayoutService instance.</param>
  /// <param name="systemParameterManager">The system parameter manager for looking up the UseContracts flag.</param>
  public C4ImportController(
      ILogger<C4ImportController> logger,
      ILoggerFactory loggerFactory,
      ServiceManager serviceManager,
      SystemManager systemManager,
      DomainManager domainManager,
      ContractManager contractManager,
      C4DiagramRepository repository,
      C4DiagramBoundaryRepository boundaryRepository,
      C4DiagramNodeRepository nodeRepository,
      C4ComponentTypeRepository componentTypeService,
      IconAssetRepository iconAssetRepository,
      IC4LayoutService layoutService,
      SystemParameterManager systemParameterManager,
      IC4DiagramSetSecurityService? c4DiagramSetSecurityService = null,
      MessageTypeManager? messageTypeManager = null,
      IAuthorizationService? authorizationService = null,
      EndPointManager? endPointManager = null)
  {
    _logger = logger;
    _loggerFactory = loggerFactory;
    _serviceManager = serviceManager;
    _systemManager = systemManager;
    _domainManager = domainManager;
    _contractManager = contractManager;
    _repository = repository;
    _boundaryRepository = boundaryRepository;
    _nodeRepository = nodeRepository;
    _componentTypeService = componentTypeService;
    _iconAssetRepository = iconAssetRepository;
    _layoutService = layoutService;
    _c4DiagramSetSecurityService = c4DiagramSetSecurityService;
    _messageTypeManager = messageTypeManager;
    _authorizationService = authorizationService;
    _endPointManager = endPointManager;

    try
    {
      // bool.Parse accepts only "true" or "false" in any letter case, so "True" gives true while
      // "1" or "yes" throws; a missing parameter makes the null-forgiving access throw too.
      _useContracts = bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts)!.Value);
    }
    catch
    {
      // Any failure to read or parse the parameter turns contracts off instead of failing
      // controller construction.
      _useContracts = false;
    }
  }

  /// <summary>
  /// Returns an empty list rather than null when contracts are off, so the matching and apply
  /// services always receive a usable collection.
  /// </summary>
  private List<Contract> GetImportContracts()
  {
    return _useContracts ? _contractManager.GetAllActive() : [];
  }

  /// <summary>
  /// Cross-references some access to Message Types with access to C4 diagram sets.
  /// </summary>
  public const string MessageTypesReadPolicy = "Administrator | Repository_A:Repository_MessageTypes";

  /// <summary>
  /// Cross-references some access to endpoints with access to C4 diagram sets.
  /// This allows endpoint resolution to be used in diagram UI supported by the import process.
  /// </summary>
  public const string EndPointsReadPolicy = "Administrator | Repository_A:Repository_EndPoints";

  /// <summary>
  /// Authorizes the current user against the message-type read policy on each call; Validate and
  /// Apply each call it once, so the check reflects the caller of that request.
  /// </summary>
  private async Task<Func<string, int?>?> GetMessageTypeLookupAsync()
  {
    if (_messageTypeManager is null || _authorizationService is null)
    {
      return null;
    }

    // The policy is evaluated against the HttpContext as the resource, so this must run inside a
    // request.
    var result = await _authorizationService.AuthorizeAsync(User, HttpContext, MessageTypesReadPolicy);
    // Copied into a local so the returned lambda captures the manager itself rather than the
    // controller.
    var mmManager = _messageTypeManager;

    return result.Succeeded
      ? name =>
      {
        // The ordinal comparison after the lookup means a request for "Order" resolves to null
        // when the stored name is "ORDER", whatever case rule the lookup itself applies.
        var messageType = mmManager.GetByName(name);
        return messageType is null || messageType.IsDeleted || !string.Equals(messageType.Name, name, StringComparison.Ordinal)
          ? null
          : messageType.MessageTypeId;
      }
      : null;
  }

  /// <summary>
  /// Builds a Message Type id lookup by exact name, or returns null when Message Types may not be read.
  /// Deleted Message Types and names that differ in case resolve to null.
  /// </summary>
  public static Func<string, int?>? MessageTypeLookup(bool mayReadMessageTypes, Func<string, MessageType?> getByName)
  {
    // The null check runs before the permission check, so a null getByName throws even when the
    // caller may not read message types.
    ArgumentNullException.ThrowIfNull(getByName);

    if (!mayReadMessageTypes)
    {
      return null;
    }

    // Same resolution rule as the per-request lookup: null for a missing or deleted message type,
    // or for a name that differs in case, otherwise its id.
    return name =>
    {
      MessageType? messageType = getByName(name);
      return messageType is null || messageType.IsDeleted || !string.Equals(messageType.Name, name, StringComparison.Ordinal)
        ? null
        : messageType.MessageTypeId;
    };
  }

  /// <summary>
  /// Provides an endpoint loader for C4 UI resolution and relationship matching when the user may read endpoints;
  /// otherwise returns null.
  /// </summary>
  private async Task<Func<IList<EndPoint>>?> GetEndPointLoaderAsync()
  {
    // Returns a loader rather than a list so endpoints are only fetched if the services actually
    // call it.
    if (_endPointManager is null || _authorizationService is null)
    {
      return null;
    }

    AuthorizationResult access = await _authorizationService.AuthorizeAsync(User, HttpContext, EndPointsReadPolicy);
    EndPointManager manager = _endPointManager;

    // Each call of the returned loader queries active endpoints again; nothing is cached here.
    return access.Succeeded
      ? () => manager.GetAllActive()
      : null;
  }

  /// <summary>
  /// Validates a Mermaid.js C4 diagram import without modifying any data.
  /// Returns the validation findings and cross-diagram matching information.
  /// </summary>
  /// <param name="request">The validation request containing Mermaid markup or Draw.io XML and the target diagram set ID.</param>
  /// <returns>HTTP 200 with the validation result, or HTTP 400 for parsing failures.</returns>
  [ProducesResponseType(200, Type = typeof(C4ImportValidationResult))]
  [ProducesResponseType(400, Type = typeof(Error))]
  [ProducesResponseType(401, Type = typeof(Error))]
  [ProducesResponseType(500, Type = typeof(Error))]
  [Route("validate")]
  [HttpPost]
  [Authorize(Policy = "Administrator | Repository_A:Repository_C4DiagramSets")]
  public async Task<ActionResult<ApiCollection>> Validate([FromBody] C4ImportValidationRequest request)
  {
    C4ImportModel parsedDiagram;

    // Parse failures are turned into 400 responses before any reference data is loaded, so bad
    // input costs no database reads.
    try
    {
      IC4DiagramFormatParser parser = C4FormatParserFactory.GetParser(request.SourceFormat);
      parsedDiagram = ParseImportMarkup(
        parser,
        request.MermaidMarkup,
        request.SourceFormat,
        request.DiagramTypeOverride,
        request.DrawioSplitFlowOnNewLine,
        request.DrawioSplitFlowOnComma,
        request.DrawioSplitFlowOnSemicolon);
    }
    catch (C4MermaidParseException parseException)
    {
      // Parse errors are logged as warnings, not errors, since they come from the submitted text.
      _logger.LogWarning(
          parseException,
          "C4 import validate parse error. Uri: '{C4Import_Validate_RequestUri}', SourceFormat: {C4Import_Validate_SourceFormat}",
          HttpContext.GetRequestUriString(),
          request.SourceFormat);

      // The body carries the parser's message, line, column and offending token so the client can
      // point at the error position; unlike Apply it is an anonymous object, not an ApiCollection.
      return BadRequest(new
      {
        parseException.Message,
        parseException.LineNumber,
        parseException.ColumnNumber,
        parseException.OffendingToken
      });
    }
    catch (Exception exception) when (exception is not C4MermaidParseException)
    {
      // The filter keeps parse exceptions out of this branch; any other parser or factory
      // exception, such as an unsupported format, also becomes a 400 with only its message.
      _logger.LogWarning(
          exception,
          "C4 import validate rejected input. Uri: '{C4Import_Validate_RequestUri}', SourceFormat: {C4Import_Validate_SourceFormat}",
          HttpContext.GetRequestUriString(),
          request.SourceFormat);

      return BadRequest(new { exception.Message });
    }

    try
    {
      // All services, systems and domains are loaded in full on every validation, so the cost
      // grows with the size of the catalogue.
      IList<Service> services = _serviceManager.GetAll();
      IList<Gallerel.Libraries.Model.Config.System> systems = _systemManager.GetAll();
      List<Domain> domains = _domainManager.GetAll();
      List<Contract> contracts = GetImportContracts();

      // Override the diagram type from the request so matching reflects the target context
      parsedDiagram.DiagramType = request.DiagramTypeOverride ?? parsedDiagram.DiagramType;

      // The lookups are awaited here, so the authorization checks run after parsing and only when
      // parsing succeeded.
      C4ImportMatchingService matchingService = new(
          services,
          systems,
          domains,
          contracts,
          _loggerFactory.CreateLogger<C4ImportMatchingService>(),
          await GetMessageTypeLookupAsync(),
          await GetEndPointLoaderAsync());

      // Validation only reads the parsed model and the loaded reference data; no records are
      // written on this path.
      C4ImportValidationResult validationResult = matchingService.Validate(parsedDiagram);

      // Pre-flight-match staged icons against existing Icon Assets and Component Types
      // by comparing normalized SVG hashes in-memory. No database records are created here.
      if (parsedDiagram.IconStagingEntries.Count > 0)
      {
        // Sets matched icon asset and component type ids on the staged entries in place; the
        // result object is serialized afterwards, so these ids reach the client only through
        // whatever the validation result shares with the parsed model.
        await MatchStagedIconsAsync(parsedDiagram);
      }

      ApiCollection collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, validationResult);
      return Ok(collection);
    }
    catch (Exception exception)
    {
      // Any failure after parsing, including in icon matching, is reported as a 500 with a fixed
      // message.
      ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(statusCode: 500, "Could not validate C4 import", exception);

      _logger.LogError(
          exception,
          "Uri: '{C4Import_Validate_RequestUri}', {C4Import_Validate_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          apiCollection.GetErrorMessageForLog());

      return this.StatusCode(500, apiCollection);
    }
  }

  /// <summary>
  /// Applies a validated C4 diagram import to a specific diagram set.
  /// Returns HTTP 400 for validation errors and HTTP 500 for database or infrastructure failures.
  /// On success returns the import result with CreatedIconComponentTypes populated.
  /// </summary>
  /// <param name="request">The import apply request containing Mermaid markup or Draw.io XML, target diagram set ID, and conflict resolutions.</param>
  /// <param name="productKeyService">
  /// Optional. When supplied, its domain limit is passed through to <see cref="C4ImportApplyService"/>.
  /// </param>
  /// <returns>HTTP 201 with the import result, or HTTP 400/500 for failures.</returns>
  [ProducesResponseType(201, Type = typeof(C4ImportApplyResult))]
  [ProducesResponseType(400, Type = typeof(Error))]
  [ProducesResponseType(401, Type = typeof(Error))]
  [ProducesResponseType(500, Type = typeof(Error))]
  [Route("apply")]
  [HttpPost]
  [Authorize(Policy = "Administrator | Repository_C:Repository_C4DiagramSets")]
  public async Task<ActionResult<ApiCollection>> Apply(
      [FromBody] C4ImportApplyRequest request,
      [FromServices] ProductKeyService? productKeyService = null)
  {
    // A set id of zero or below is refused before any access check or parsing.
    if (request.C4DiagramSetId <= 0)
    {
      ApiCollection missingSetCollection = ApiCollectionHelper.GetApiCollection(statusCode: 400,
        "C4DiagramSetId is required. A diagram cannot be imported without a set.");
      return BadRequest(missingSetCollection);
    }

    // The boolean passed with the set id is forwarded unchanged to the security service.
    if (_c4DiagramSetSecurityService is not null)
    {
      (int statusCode, string errorMessage, C4DiagramSetModel? writableSet) = await _c4DiagramSetSecurityService.GetC4DiagramSetIfUserHaveAccessAsync(request.C4DiagramSetId, false);

      // The security service supplies both the status code and message, so a denied or missing set
      // keeps whatever code it chose, not always 400.
      if (writableSet is null)
      {
        ApiCollection accessCollection = ApiCollectionHelper.GetApiCollection(statusCode, errorMessage);
        return StatusCode(statusCode, accessCollection);
      }

      // The diagram's operational mode is stamped from the target set.
      // Any request-supplied DiagramMode is overridden to preserve the
      // invariant that a diagram inherits its mode from its set.
      request.DiagramMode = (int)writableSet.DiagramMode;
    }

    // The parsed model is discarded; parsing here only rejects bad input with a 400 before any
    // records are created, and the apply service receives the raw request.
    try
    {
      IC4DiagramFormatParser parser = C4FormatParserFactory.GetParser(request.SourceFormat);
      _ = ParseImportMarkup(
        parser,
        request.MermaidMarkup,
        request.SourceFormat,
        request.DiagramTypeOverride,
        request.DrawioSplitFlowOnNewLine,
        request.DrawioSplitFlowOnComma,
        request.DrawioSplitFlowOnSemicolon);
    }
    catch (C4MermaidParseException parseException)
    {
      // Mirrors the Validate parse handling, but the response is an ApiCollection with only the
      // message, without position details.
      _logger.LogWarning(
          parseException,
          "C4 import apply parse error. Uri: '{C4Import_Apply_RequestUri}', SourceFormat: {C4Import_Apply_SourceFormat}",
          HttpContext.GetRequestUriString(),
          request.SourceFormat);

      ApiCollection parseFailureCollection = ApiCollectionHelper.GetApiCollection(statusCode: 400, parseException.Message);
      return BadRequest(parseFailureCollection);
    }
    catch (Exception exception) when (exception is not C4MermaidParseException)
    {
      // Non-parse exceptions from the factory or parser, such as an unknown source format, become
      // a 400 with their message.
      _logger.LogWarning(
          exception,
          "C4 import apply rejected input. Uri: '{C4Import_Apply_RequestUri}', SourceFormat: {C4Import_Apply_SourceFormat}",
          HttpContext.GetRequestUriString(),
          request.SourceFormat);

      ApiCollection inputFailureCollection = ApiCollectionHelper.GetApiCollection(statusCode: 400, exception.Message);
      return BadRequest(inputFailureCollection);
    }

    try
    {
      // Without a security service there is no access check here; the set only has to exist.
      if (_c4DiagramSetSecurityService is null)
      {
        // Looks the set up to reject unknown ids with a 400 and to copy its diagram mode onto the
        // request, keeping the same rule as the secured branch.
        C4DiagramSetModel? targetSet = await _repository.GetSetAsync(request.C4DiagramSetId);

        if (targetSet is null)
        {
          ApiCollection unknownSetCollection = ApiCollectionHelper.GetApiCollection(statusCode: 400,
            $"The provided C4 diagram set id '{request.C4DiagramSetId}' does not match any existing set.");
          return BadRequest(unknownSetCollection);
        }

        request.DiagramMode = (int)targetSet.DiagramMode;
      }

      // Runs before the icon resolution below; the resolutions it adds carry no icon source, so
      // that step skips them, while existing resolutions it edits keep their icon data.
      MergeEntityTypeOverrides(request);
      // Reference data is loaded after the request has been checked, so rejected requests never
      // pay for these reads.
      IList<Service> services = _serviceManager.GetAll();
      IList<Gallerel.Libraries.Model.Config.System> systems = _systemManager.GetAll();
      List<Domain> domains = _domainManager.GetAll();
      List<Contract> contracts = GetImportContracts();

      // Resolve ComponentTypeIds from IconReference for conflict resolutions where the client
      // didn't include ComponentTypeId
      await ResolveIconComponentTypesAsync(request.ConflictResolutions);

      // Generate a correlation ID for all audit records created in this import operation
      SequentialGuid correlationId = SequentialGuid.NewSequentialGuid();

      // Create IconAssets and ComponentTypes from Draw.io icon suggestions and build alias+originalLabel → ComponentTypeId map
      Dictionary<string, int> iconComponentTypeMap = await ProcessIconSuggestionsAsync(request.IconSuggestions, (Guid)correlationId);

      // Add matched (not created) icon suggestions to the alias → ComponentTypeId map.
      MergeMatchedIconComponentTypes(request.IconSuggestions, iconComponentTypeMap);

      // A new apply service per request, given the same preloaded reference data plus managers and
      // repositories for writing.
      C4ImportApplyService applyService = new(
          diagramService: _repository,
          boundaryRepository: _boundaryRepository,
          nodeRepository: _nodeRepository,
          layoutService: _layoutService,
          serviceManager: _serviceManager,
          systemManager: _systemManager,
          domainManager: _domainManager,
          services: services,
          systems: systems,
          domains: domains,
          contracts: contracts,
          logger: _loggerFactory.CreateLogger<C4ImportApplyService>(),
          _loggerFactory.CreateLogger<C4ImportMatchingService>(),
          findMessageTypeId: await GetMessageTypeLookupAsync(),
          loadEndPoints: await GetEndPointLoaderAsync(),
          domainLimit: productKeyService?.GetDomainLimit());

      // An empty icon map is passed as null, so the apply service sees no icon map at all when no
      // suggestions produced or matched a component type.
      C4ImportApplyResult result = await applyService.ApplyAsync(request, (Guid)correlationId, iconComponentTypeMap.Count > 0 ? iconComponentTypeMap : null);

      // Enrich result with created icon component type info for the client summary
      foreach ((string alias, int ctId) in iconComponentTypeMap)
      {
        // Copies every alias from the map, both created and matched ones, overwriting any entry
        // the apply service put there for the same alias.
        result.CreatedIconComponentTypes[alias] = ctId;
      }

      ApiCollection collection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
      // Returns 201 with an empty location, as the response body carries the import result.
      return Created(string.Empty, collection);
    }
    catch (C4ImportApplyValidationException validationException)
    {
      // Validation failures raised by the apply service are the caller's error and become 400;
      // this catch must stay before the general one.
      ApiCollection validationCollection = ApiCollectionHelper.GetApiCollection(statusCode: 400, validationException.Message);
      return BadRequest(validationCollection);
    }
    catch (Exception exception)
    {
      // Any other exception, including repository failures during icon creation, becomes a 500 and
      // is logged with the diagram name, format and set id.
      ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(statusCode: 500, "Could not apply C4 import", exception);

      _logger.LogError(
          exception,
          "C4 import apply failed. Uri: '{C4Import_Apply_RequestUri}', DiagramName: '{C4Import_Apply_DiagramName}', SourceFormat: {C4Import_Apply_SourceFormat}, SetId: {C4Import_Apply_SetId}, {C4Import_Apply_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          request.DiagramName,
          request.SourceFormat,
          request.C4DiagramSetId,
          apiCollection.GetErrorMessageForLog());

      return this.StatusCode(500, apiCollection);
    }
  }

  /// <summary>
  /// Draw.io parsing always gets an explicit diagram type and the three flow-splitting flags; other
  /// formats ignore those flags and parse with or without the override.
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
    // Only applies when the factory returned the Draw.io parser type; any other parser for the
    // Draw.io format falls through to the generic call.
    if (sourceFormat == C4SourceFormat.DrawioXml && parser is DrawioC4Parser drawioC4Parser)
    {
      // Draw.io XML carries no diagram type of its own here, so without an override the model is
      // parsed as Generic.
      C4DiagramType resolvedDrawioDiagramType = diagramTypeOverride ?? C4DiagramType.Generic;
      return drawioC4Parser.Parse(
          markup,
          resolvedDrawioDiagramType,
          drawioSplitFlowOnNewLine,
          drawioSplitFlowOnComma,
          drawioSplitFlowOnSemicolon);
    }

    return diagramTypeOverride is null
        ? parser.Parse(markup)
        : parser.Parse(markup, diagramTypeOverride.Value);
  }

  /// <summary>
  /// Folds the per-alias entity type overrides into the conflict resolutions list, which is then
  /// the only place the apply service needs to look.
  /// </summary>
  private static void MergeEntityTypeOverrides(C4ImportApplyRequest request)
  {
    if (request.EntityTypeOverrides is null || request.EntityTypeOverrides.Count == 0)
    {
      return;
    }

    // Aliases are keyed case-insensitively, so two resolutions whose aliases differ only in case
    // make ToDictionary throw, which Apply reports as a 500.
    Dictionary<string, C4ImportConflictResolution> resolutionsByAlias = request.ConflictResolutions
        .ToDictionary(r => r.ImportAlias, StringComparer.OrdinalIgnoreCase);

    foreach ((string alias, C4NodeEntityType entityType) in request.EntityTypeOverrides)
    {
      // The dictionary holds the same resolution objects as the list, so setting the override here
      // changes the request's resolution in place.
      if (resolutionsByAlias.TryGetValue(alias, out C4ImportConflictResolution? existing))
      {
        existing.EntityTypeOverride = entityType;
      }
      else
      {
        // For an alias with no resolution yet, a new Override resolution is appended; for example,
        // overrides {"db": Database} with no "db" resolution add one entry with alias "db".
        C4ImportConflictResolution resolution = new()
        {
          ImportAlias = alias,
          Resolution = C4ImportConflictResolutionType.Override,
          EntityTypeOverride = entityType
        };
        request.ConflictResolutions.Add(resolution);
      }
    }
  }

  /// <summary>
  /// Computes hashes for staged icon entries and matches them against existing Icon Assets
  /// and Component Types, setting <see cref="C4ImportIconEntry.MatchedIconAssetId"/> and
  /// <see cref="C4ImportIconEntry.MatchedComponentTypeId"/> for any match.
  /// This is a read-only operation that serves the pre-flight icon summary in the Import dialog.
  /// </summary>
  private async Task MatchStagedIconsAsync(C4ImportModel parsedDiagram)
  {
    // Icon assets are loaded before the hash map is built, so this read happens even when no
    // staged entry turns out to have SVG content.
    List<IconAssetModel> iconAssets = await _iconAssetRepository.GetAllAsync();

    // Entries with null or empty SVG content get no hash and so are invisible to every pass below.
    Dictionary<C4ImportIconEntry, string> entryHashMap = BuildEntryHashMap(parsedDiagram.IconStagingEntries);

    if (entryHashMap.Count == 0)
    {
      return;
    }

    /* Pass 1: Custom Upload Icon Asset match by normalized SVG hash */
    MatchCustomUploadIconAssetsByHash(entryHashMap, iconAssets);

    /* Pass 2: Component Type matching (batch-load once for all remaining entries) */
    List<C4ComponentTypeModel> componentTypes = await _componentTypeService.GetAllAsync(null, null, -1, -1, ComponentTypeSortOrder, false);
    // With no component types, only the icon asset ids from the first pass are set.
    if (componentTypes.Count == 0)
    {
      return;
    }

    // Depends on the first pass: only entries that received an icon asset id can match a
    // custom-upload component type here.
    MatchCustomUploadComponentTypes(entryHashMap, componentTypes);

    /* Pass 3: Azure component types — hash stock SVGs and match by hash, SVG root id or top-level graphic id. */
    await MatchAzureEmbeddedComponentTypesBySvgHashAsync(entryHashMap, componentTypes);

    /* Pass 4: Lucide Glyph component types — deterministic mapping from Draw.io note-icon class names
     * (e.g. lucide-folder-icon) to existing fa-* vocabulary. No new component types are created;
     * a match only counts when the target fa-* type already exists in the component-type catalogue. */
    MatchLucideFontAwesomeComponentTypes(entryHashMap, componentTypes);

    /* Pass 5: Known imported operation glyph component types, matched by SVG structure and accent colours. */
    MatchKnownImportedGlyphs(entryHashMap, componentTypes);
  }

  /// <summary>
  /// Keys are compared ignoring case, and several Lucide names share one Font Awesome name, such as
  /// "user", "user-2" and "user-circle" all mapping to "fa-user".
  /// </summary>
  private static readonly Dictionary<string, string> LucideToFontAwesomeMap = new(StringComparer.OrdinalIgnoreCase)
  {
    { "user", "fa-user" },
    { "user-round", "fa-user" },
    { "user-2", "fa-user" },
    { "user-circle", "fa-user" },
    { "user-circle-2", "fa-user" },
    { "users", "fa-users" },
    { "server", "fa-server" },
    { "building", "fa-building" },
    { "building-2", "fa-building" },
    { "landmark", "fa-landmark" },
    { "factory", "fa-industry" },
    { "warehouse", "fa-warehouse" },
    { "database", "fa-database" },
    { "hard-drive", "fa-hard-drive" },
    { "archive", "fa-box-archive" },
    { "archive-restore", "fa-box-archive" },
    { "list", "fa-inbox" },
    { "list-ordered", "fa-list-ol" },
    { "inbox", "fa-inbox" },
    { "message-square", "fa-envelope" },
    { "messages-square", "fa-envelopes-bulk" },
    { "globe", "fa-globe" },
    { "earth", "fa-earth-europe" },
    { "globe-2", "fa-globe" },
    { "smartphone", "fa-mobile-screen-button" },
    { "tablet", "fa-tablet-screen-button" },
    { "plug", "fa-plug" },
    { "plug-2", "fa-plug" },
    { "workflow", "fa-diagram-project" },
    { "git-branch", "fa-code-branch" },
    { "radio", "fa-broadcast-tower" },
    { "wifi", "fa-broadcast-tower" },
    { "antenna", "fa-broadcast-tower" },
    { "cpu", "fa-microchip" },
    { "circuit-board", "fa-microchip" },
    { "activity", "fa-wave-square" },
    { "waves", "fa-wave-square" },
    { "folder", "fa-folder" },
    { "folder-open", "fa-folder-open" },
    { "cloud", "fa-cloud" },
    { "cloud-upload", "fa-cloud-arrow-up" },
    { "cloud-download", "fa-cloud-arrow-down" },
    { "box", "fa-container-storage" },
    { "package", "fa-container-storage" },
    { "network", "fa-network-wired" },
    { "share-2", "fa-network-wired" },
    { "arrow-left-right", "fa-right-left" },
    { "repeat", "fa-right-left" },
    { "shield", "fa-shield-halved" },
    { "shield-check", "fa-user-shield" },
    { "lock", "fa-lock" },
    { "key", "fa-key" },
    { "gauge", "fa-gauge-high" },
    { "gauge-circle", "fa-gauge-high" },
    { "bar-chart", "fa-chart-line" },
    { "activity-square", "fa-heart-pulse" },
    { "mail", "fa-envelope" },
    { "at-sign", "fa-envelope" },
    { "search", "fa-magnifying-glass" },
    { "search-check", "fa-magnifying-glass" },
    { "hexagon", "fa-dharmachakra" },
    { "layers", "fa-layer-group" },
    { "component", "fa-puzzle-piece" },
    { "blocks", "fa-cubes" },
    { "map", "fa-map" },
    { "route", "fa-route" },
    { "play", "fa-play" },
    { "clock", "fa-clock" },
    { "settings", "fa-gears" },
    { "tool", "fa-screwdriver-wrench" },
    { "wrench", "fa-screwdriver-wrench" },
    { "terminal", "fa-terminal" },
    { "code", "fa-code" },
    { "book", "fa-book" },
    { "file-text", "fa-file-lines" },
    { "link", "fa-link" },
    { "tag", "fa-tag" },
    { "tags", "fa-tags" }
  };

  /// <summary>
  /// Matches entries whose SVG names a Lucide icon to an existing Font Awesome component type; an
  /// entry is tagged only when both the map entry and the component type exist.
  /// </summary>
  private static void MatchLucideFontAwesomeComponentTypes(
    Dictionary<C4ImportIconEntry, string> entryHashMap,
    List<C4ComponentTypeModel> componentTypes)
  {
    // Skips entries that earlier passes already matched, so hash and id matches take precedence
    // over this name-based mapping.
    List<C4ImportIconEntry> unresolvedWithSvg = entryHashMap.Keys
      .Where(e => !e.MatchedComponentTypeId.HasValue && !string.IsNullOrEmpty(e.SvgContent))
      .ToList();
    if (unresolvedWithSvg.Count == 0)
    {
      return;
    }

    // Several component types may share one icon reference; the one with the lowest SortOrder
    // wins, and ties keep catalogue order because OrderBy is stable.
    Dictionary<string, C4ComponentTypeModel> fontAwesomeByIconName = componentTypes
      .Where(ct => ct.IconSource == IconSourceType.FontAwesome && !string.IsNullOrWhiteSpace(ct.IconReference))
      .GroupBy(ct => ct.IconReference!, StringComparer.OrdinalIgnoreCase)
      .ToDictionary(g => g.Key, g => g.OrderBy(ct => ct.SortOrder).First(), StringComparer.OrdinalIgnoreCase);
    if (fontAwesomeByIconName.Count == 0)
    {
      return;
    }

    foreach (C4ImportIconEntry entry in unresolvedWithSvg)
    {
      // Trace: a class of "lucide lucide-folder-icon lucide-folder" gives "folder", which maps to
      // "fa-folder", which matches the component type whose IconReference is "fa-folder".
      string? lucideName = ExtractLucideIconName(entry.SvgContent!);
      if (lucideName is null)
      {
        continue;
      }

      if (!LucideToFontAwesomeMap.TryGetValue(lucideName, out string? faIconName))
      {
        continue;
      }

      if (fontAwesomeByIconName.TryGetValue(faIconName, out C4ComponentTypeModel? componentType))
      {
        entry.MatchedComponentTypeId = componentType.C4ComponentTypeId;
        entry.MatchedComponentTypeName = componentType.Name;
      }
    }
  }

  /// <summary>
  /// Last pass: tags unmatched entries whose SVG has the operation-glyph structure with the
  /// lowest-SortOrder Font Awesome "fa-right-left" component type.
  /// </summary>
  private static void MatchKnownImportedGlyphs(
    Dictionary<C4ImportIconEntry, string> entryHashMap,
    List<C4ComponentTypeModel> componentTypes)
  {
    C4ComponentTypeModel? bidirectionalArrowsType = componentTypes
      .Where(ct => ct.IconSource == IconSourceType.FontAwesome
        && string.Equals(ct.IconReference, "fa-right-left", StringComparison.OrdinalIgnoreCase))
      .OrderBy(ct => ct.SortOrder)
      .FirstOrDefault();

    // Without that component type no entry can match, so the structure test is not run at all.
    if (bidirectionalArrowsType is null)
    {
      return;
    }

    foreach (C4ImportIconEntry entry in entryHashMap.Keys
        .Where(e => !e.MatchedComponentTypeId.HasValue && !string.IsNullOrWhiteSpace(e.SvgContent)))
    {
      // Entries that do not pass the structure test stay unmatched and are left for the client to
      // resolve.
      if (IsApiOperationGlyph(entry.SvgContent!))
      {
        entry.MatchedComponentTypeId = bidirectionalArrowsType.C4ComponentTypeId;
        entry.MatchedComponentTypeName = bidirectionalArrowsType.Name;
      }
    }
  }

  /// <summary>
  /// Returns true for the imported HTTP GET/POST operation glyph found in Draw.io exports.
  /// This is deliberately based on the SVG structure and accent colours, not the host alias or request GUID.
  /// </summary>
  public static bool IsApiOperationGlyph(string svgContent)
  {
    // Null, empty or blank content is never treated as the glyph.
    if (string.IsNullOrWhiteSpace(svgContent))
    {
      return false;
    }

    // All five substrings must be present, compared ignoring case; missing any one of them returns
    // false.
    return svgContent.Contains("viewBox=\"0 0 50 50\"", StringComparison.OrdinalIgnoreCase)
      && svgContent.Contains("#4bb9bf", StringComparison.OrdinalIgnoreCase)
      && svgContent.Contains("#0078d4", StringComparison.OrdinalIgnoreCase)
      && svgContent.Contains("M23.885", StringComparison.OrdinalIgnoreCase)
      && svgContent.Contains("M14.36", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Extracts the Lucide icon name from a Draw.io rendered SVG.
  /// Draw.io icons rendered by Lucide carry a class attribute like
  /// <c>class="lucide lucide-folder-icon lucide-folder"</c>; the canonical Lucide icon
  /// name is the last <c>lucide-*</c> token with the <c>-icon</c> suffix and the
  /// <c>lucide-</c> prefix removed (e.g. <c>folder</c>). Returns null for non-Lucide SVGs.
  /// </summary>
  public static string? ExtractLucideIconName(string svgContent)
  {
    // Regex.Match returns only the first class attribute in the document, so a Lucide class on a
    // later element is never read.
    Match classMatch = Regex.Match(
      svgContent,
      @"class\s*=\s*""([^""]+)""",
      RegexOptions.IgnoreCase);

    if (!classMatch.Success)
    {
      return null;
    }

    // Splits on spaces only, so class tokens separated by tabs or newlines stay joined in a single
    // token.
    string[] classTokens = classMatch.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    string? lucideName = null;
    // Keeps the last token that starts with "lucide-"; the bare "lucide" token does not qualify
    // because it lacks the hyphen.
    foreach (string token in classTokens)
    {
      if (token.StartsWith("lucide-", StringComparison.OrdinalIgnoreCase))
      {
        lucideName = token.ToLowerInvariant();
      }
    }

    if (lucideName is null)
    {
      return null;
    }

    // Trace: "lucide-folder-icon" becomes "lucide-folder" here, and the prefix strip below leaves
    // "folder".
    if (lucideName.EndsWith("-icon", StringComparison.OrdinalIgnoreCase))
    {
      lucideName = lucideName[..^"-icon".Length];
    }

    // A token that is only the prefix after suffix removal, such as "lucide-icon" becoming
    // "lucide", yields null rather than an empty name.
    return lucideName.Length > "lucide-".Length
      ? lucideName["lucide-".Length..]
      : null;
  }

  /// <summary>
  /// Extracts the SVG root <c>id</c> attribute from Draw.io embedded SVG content (e.g. GUID for Azure icons).
  /// Returns null when the document does not declare a root id.
  /// </summary>
  public static string? ExtractSvgRootId(string svgContent)
  {
    // Reads the id only from the first svg start tag and only when its value is double-quoted;
    // single-quoted ids are not found.
    Match match = Regex.Match(
        svgContent,
        @"<svg\b[^>]*\bid=""([^""]+)""",
        RegexOptions.IgnoreCase);

    if (!match.Success)
    {
      return null;
    }

    return match.Groups[1].Value;
  }

  /// <summary>
  /// Extracts the first non-metadata top-level <c>svg &gt; element</c> id from SVG document content.
  /// Draw.io embedded SVG frames usually carry a unique id here alongside the root svg id.
  /// </summary>
  public static string? ExtractTopLevelGraphicId(string svgContent)
  {
    // Returns null rather than throwing on blank input, so callers can pass any entry's content.
    if (string.IsNullOrWhiteSpace(svgContent))
    {
      return null;
    }

    try
    {
      // Malformed XML makes Parse throw, and the catch below turns that into null, so bad SVG
      // simply produces no id.
      XDocument document = XDocument.Parse(svgContent, LoadOptions.PreserveWhitespace);
      XElement? root = document.Root;

      // Compares local names only, so an svg root matches with or without the SVG namespace.
      if (root is null || !root.Name.LocalName.Equals("svg", StringComparison.OrdinalIgnoreCase))
      {
        return null;
      }

      // Looks only at direct children of the root; the first remaining child with a non-blank id
      // wins, and children without one are passed over.
      foreach (XElement child in root.Elements())
      {
        if (child.Name.LocalName.Equals("defs", StringComparison.OrdinalIgnoreCase)
            || child.Name.LocalName.Equals("title", StringComparison.OrdinalIgnoreCase)
            || child.Name.LocalName.Equals("desc", StringComparison.OrdinalIgnoreCase)
            || child.Name.LocalName.Equals("metadata", StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }

        string? id = child.Attribute("id")?.Value;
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
  /// Builds the entry-to-hash map every pass reads; an entry is in it only when it has SVG content,
  /// and the hashes use the same normalization as the stored icons.
  /// </summary>
  private static Dictionary<C4ImportIconEntry, string> BuildEntryHashMap(IEnumerable<C4ImportIconEntry> entries)
  {
    Dictionary<C4ImportIconEntry, string> entryHashMap = [];
    foreach (C4ImportIconEntry entry in entries)
    {
      if (!string.IsNullOrEmpty(entry.SvgContent))
      {
        entryHashMap[entry] = SvgContentNormalizer.ComputeNormalizedHash(entry.SvgContent);
      }
    }

    return entryHashMap;
  }

  /// <summary>
  /// First pass: sets the icon asset id on every entry whose normalized hash equals a stored icon's
  /// hash; component type ids are left to later passes.
  /// </summary>
  private static void MatchCustomUploadIconAssetsByHash(Dictionary<C4ImportIconEntry, string> entryHashMap, List<IconAssetModel> iconAssets)
  {
    if (iconAssets.Count == 0)
    {
      return;
    }

    Dictionary<string, IconAssetModel> hashToIconAsset = [];
    foreach (IconAssetModel? asset in iconAssets)
    {
      if (!string.IsNullOrEmpty(asset.SvgContent))
      {
        string hash = SvgContentNormalizer.ComputeNormalizedHash(asset.SvgContent);
        // When two stored icons normalize to the same hash, TryAdd keeps the first one returned by
        // the repository.
        hashToIconAsset.TryAdd(hash, asset);
      }
    }

    if (hashToIconAsset.Count == 0)
    {
      return;
    }

    foreach ((C4ImportIconEntry entry, string hash) in entryHashMap)
    {
      if (hashToIconAsset.TryGetValue(hash, out IconAssetModel? matchedAsset))
      {
        entry.MatchedIconAssetId = matchedAsset.IconAssetId;
      }
    }
  }

  /// <summary>
  /// Second pass: custom-upload component types refer to their icon asset by its id as text, so an
  /// entry matched to asset 42 looks for IconReference "42".
  /// </summary>
  private static void MatchCustomUploadComponentTypes(
    Dictionary<C4ImportIconEntry, string> entryHashMap,
    List<C4ComponentTypeModel> componentTypes)
  {
    foreach ((C4ImportIconEntry entry, _) in entryHashMap)
    {
      if (!entry.MatchedIconAssetId.HasValue)
      {
        continue;
      }

      string iconAssetIdStr = entry.MatchedIconAssetId.Value.ToString();
      // Find returns the first such component type in catalogue sort order when several point at
      // the same asset.
      C4ComponentTypeModel? componentType = componentTypes.Find(ct =>
          ct.IconSource == IconSourceType.CustomUpload &&
          string.Equals(ct.IconReference, iconAssetIdStr, StringComparison.OrdinalIgnoreCase));

      if (componentType is not null)
      {
        entry.MatchedComponentTypeId = componentType.C4ComponentTypeId;
        entry.MatchedComponentTypeName = componentType.Name;
      }
    }
  }

  /// <summary>
  /// Hashes stock Azure icon SVG files from <c>wwwroot/icons/azure</c> and matches unresolved staging entries
  /// by SVG content hash, then by SVG root id, then by top-level embedded SVG element id
  /// (see <see cref="ExtractTopLevelGraphicId"/>).
  /// </summary>
  private async Task MatchAzureEmbeddedComponentTypesBySvgHashAsync(
    Dictionary<C4ImportIconEntry, string> entryHashMap,
    List<C4ComponentTypeModel> componentTypes)
  {
    // Snapshot of the entries unmatched on entry; the id-based loops below filter it again so
    // entries matched by hash are not reconsidered.
    List<KeyValuePair<C4ImportIconEntry, string>> unresolvedEntries = entryHashMap
        .Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue)
        .ToList();

    if (unresolvedEntries.Count == 0)
    {
      return;
    }

    // Fixed-stock component types with a reference are the candidates here; their references are
    // looked up in the icon pack to find SVG files.
    List<C4ComponentTypeModel> azureTypes = componentTypes
        .Where(ct => ct.IconSource == IconSourceType.FixedStock && !string.IsNullOrWhiteSpace(ct.IconReference))
        .ToList();

    if (azureTypes.Count == 0)
    {
      return;
    }

    // If the icon folder cannot be located or loaded, this pass is skipped and the later passes
    // still run.
    AzureIconPack? azureIconPack = AzureIconPack.Load(ResolveAzureIconsBasePath());
    if (azureIconPack is null)
    {
      return;
    }

    Dictionary<string, C4ComponentTypeModel> azureHashToType = [];
    Dictionary<string, C4ComponentTypeModel> azureRootIdToType = new(StringComparer.OrdinalIgnoreCase);
    Dictionary<string, C4ComponentTypeModel> azureGraphicIdToType = new(StringComparer.OrdinalIgnoreCase);

    // Every candidate file is read and hashed on each validation; nothing is cached between
    // requests.
    foreach (C4ComponentTypeModel azureType in azureTypes)
    {
      try
      {
        // References with no file in the pack are skipped rather than treated as errors.
        string? absolutePath = azureIconPack.FindFilePath(azureType.IconReference!);

        if (absolutePath is null)
        {
          continue;
        }

        string content = await System.IO.File.ReadAllTextAsync(absolutePath);

        if (string.IsNullOrWhiteSpace(content))
        {
          continue;
        }

        string hash = SvgContentNormalizer.ComputeNormalizedHash(content);
        // As with the other maps, the first component type seen for a given hash, root id or
        // graphic id keeps it.
        azureHashToType.TryAdd(hash, azureType);

        string? rootId = ExtractSvgRootId(content);
        if (rootId is not null)
        {
          azureRootIdToType.TryAdd(rootId, azureType);
        }

        string? graphicId = ExtractTopLevelGraphicId(content);
        if (graphicId is not null)
        {
          azureGraphicIdToType.TryAdd(graphicId, azureType);
        }
      }
      catch (Exception exception)
      {
        /* Swallow per-type errors so a single unreadable Azure SVG file does not abort the
         * entire pre-flight icon matching loop (which would leave every SVG unmatched).
         * The exception is logged for diagnostic purposes. */
        _logger.LogDebug(
            exception,
            "Failed to hash Azure icon for ComponentTypeId {ComponentTypeId} (IconReference: {IconReference})",
            azureType.C4ComponentTypeId,
            azureType.IconReference);
      }
    }

    // Nothing could be indexed, so no comparisons are attempted.
    if (azureHashToType.Count == 0 && azureRootIdToType.Count == 0 && azureGraphicIdToType.Count == 0)
    {
      return;
    }

    // Content hash is tried first for every unresolved entry; the root id and graphic id passes
    // only see entries still unmatched after it.
    foreach ((C4ImportIconEntry entry, string hash) in unresolvedEntries)
    {
      if (azureHashToType.TryGetValue(hash, out C4ComponentTypeModel? matchedType))
      {
        entry.MatchedComponentTypeId = matchedType.C4ComponentTypeId;
        entry.MatchedComponentTypeName = matchedType.Name;
      }
    }

    if (azureRootIdToType.Count > 0)
    {
      // The root id pass re-extracts each entry's id on demand; entries without a root id are left
      // for the graphic id pass.
      foreach ((C4ImportIconEntry entry, _) in unresolvedEntries.Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue))
      {
        string? rootId = ExtractSvgRootId(entry.SvgContent!);
        if (rootId is not null && azureRootIdToType.TryGetValue(rootId, out C4ComponentTypeModel? matchedType))
        {
          entry.MatchedComponentTypeId = matchedType.C4ComponentTypeId;
          entry.MatchedComponentTypeName = matchedType.Name;
        }
      }
    }

    if (azureGraphicIdToType.Count > 0)
    {
      // Last fallback of this pass; it parses each remaining entry's SVG as XML, so entries that
      // are not well-formed XML cannot match here.
      foreach ((C4ImportIconEntry entry, _) in unresolvedEntries.Where(kvp => !kvp.Key.MatchedComponentTypeId.HasValue))
      {
        string? graphicId = ExtractTopLevelGraphicId(entry.SvgContent!);
        if (graphicId is not null && azureGraphicIdToType.TryGetValue(graphicId, out C4ComponentTypeModel? matchedType))
        {
          entry.MatchedComponentTypeId = matchedType.C4ComponentTypeId;
          entry.MatchedComponentTypeName = matchedType.Name;
        }
      }
    }
  }

  /// <summary>
  /// Locates <c>wwwroot/icons/azure</c> for hashing stock Azure SVGs without changing deployment layout.
  /// Tries the published web API host root first, then repository-relative developer paths.
  /// </summary>
  private static string? ResolveAzureIconsBasePath()
  {
    // The current directory is tried before the application base directory, and each root is
    // checked for its own wwwroot first, then for a sibling web client project's wwwroot one level
    // up.
    string[] roots =
    [
      Directory.GetCurrentDirectory(),
      AppContext.BaseDirectory
    ];

    foreach (string root in roots.Where(r => !string.IsNullOrWhiteSpace(r)))
    {
      try
      {
        string directDirectory = Path.Combine(root, "wwwroot", "icons", "azure");
        if (Directory.Exists(directDirectory))
        {
          return directDirectory;
        }

        string repoSiblingPath = Path.Combine(
          root,
          "..",
          "Gallerel.WebClientCore",
          "wwwroot",
          "icons",
          "azure");

        // GetFullPath collapses the ".." so the returned folder is an absolute path.
        string repoSibling = Path.GetFullPath(repoSiblingPath);

        if (Directory.Exists(repoSibling))
        {
          return repoSibling;
        }
      }
      catch
      {
      }
    }

    return null;
  }

  /// <summary>
  /// For each conflict resolution of type Override with an icon source and reference
  /// but no ComponentTypeId, looks up the matching component type
  /// to resolve the ComponentTypeId.
  /// </summary>
  private async Task ResolveIconComponentTypesAsync(List<C4ImportConflictResolution> resolutions)
  {
    // Only Override resolutions that name an icon source and reference but lack a component type
    // id are looked up; all others are left as sent.
    List<C4ImportConflictResolution> needsResolution = resolutions
        .Where(r => r.ComponentTypeId is null &&
                     r.IconSource is not null &&
                     !string.IsNullOrEmpty(r.IconReference) &&
                     r.Resolution == C4ImportConflictResolutionType.Override)
        .ToList();

    if (needsResolution.Count == 0)
    {
      return;
    }

    // Component types are loaded only when at least one resolution needs a lookup.
    List<C4ComponentTypeModel> allComponentTypes = await _componentTypeService.GetAllAsync(null, null, -1, -1, ComponentTypeSortOrder, false);

    foreach (C4ImportConflictResolution resolution in needsResolution)
    {
      // The request's icon source is an integer compared against the enum's numeric value, and the
      // reference is compared ignoring case; the first match in catalogue order is used.
      C4ComponentTypeModel? existing = allComponentTypes.Find(ct =>
          (int)ct.IconSource == resolution.IconSource &&
          string.Equals(ct.IconReference, resolution.IconReference, StringComparison.OrdinalIgnoreCase));

      // Resolutions with no matching component type keep a null id, and the apply service receives
      // them that way.
      if (existing is not null)
      {
        resolution.ComponentTypeId = existing.C4ComponentTypeId;
      }
    }
  }

  /// <summary>
  /// Processes draw.io icon suggestions by creating IconAssets and ComponentTypes for each suggestion,
  /// or reusing an existing ComponentType with the same name.
  /// Returns a dictionary mapping import alias to the created or reused ComponentTypeId.
  /// </summary>
  private async Task<Dictionary<string, int>> ProcessIconSuggestionsAsync(List<C4ImportIconSuggestion>? suggestions, Guid correlationId)
  {
    // Keys ignore case, so aliases "Db" and "db" share one entry and the later write wins.
    Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    if (suggestions is null || suggestions.Count == 0)
    {
      return result;
    }

    // This load passes true as its last argument, unlike the two false loads above, so its set of
    // component types can differ from theirs.
    List<C4ComponentTypeModel> existingComponentTypes = await _componentTypeService.GetAllAsync(null, null, -1, -1, ComponentTypeSortOrder, true);
    // Names are trimmed and compared ignoring case; among component types sharing a name, the
    // lowest SortOrder, then the lowest id, is kept for reuse.
    Dictionary<string, C4ComponentTypeModel> existingComponentTypesByName = existingComponentTypes
        .Where(componentType => !string.IsNullOrWhiteSpace(componentType.Name))
        .GroupBy(componentType => componentType.Name.Trim(), StringComparer.OrdinalIgnoreCase)
        .ToDictionary(
            group => group.Key,
            group => group.OrderBy(componentType => componentType.SortOrder).ThenBy(componentType => componentType.C4ComponentTypeId).First(),
            StringComparer.OrdinalIgnoreCase);

    // Suggestions not flagged for creation are skipped here and handled afterwards by the
    // matched-suggestion merge.
    foreach (C4ImportIconSuggestion suggestion in suggestions.Where(s => s.CreateAsComponentType))
    {
      if (string.IsNullOrWhiteSpace(suggestion.SvgContent))
      {
        _logger.LogWarning("Skipping icon suggestion for alias '{HostAlias}' — SvgContent is empty", suggestion.HostAlias);
        continue;
      }

      // Falls back to the host alias when the suggestion has no name; unlike a supplied name, the
      // alias is used untrimmed.
      string componentTypeName = string.IsNullOrWhiteSpace(suggestion.Name)
          ? suggestion.HostAlias
          : suggestion.Name.Trim();

      if (string.IsNullOrWhiteSpace(componentTypeName))
      {
        _logger.LogWarning("Skipping icon suggestion for alias '{HostAlias}' — Component Type name is empty", suggestion.HostAlias);
        continue;
      }

      // A name that already exists reuses that component type without creating an icon asset, so
      // repeated imports do not duplicate component types of the same name.
      if (existingComponentTypesByName.TryGetValue(componentTypeName, out C4ComponentTypeModel? existingComponentType))
      {
        foreach (string alias in suggestion.GetAllAliases())
        {
          result[alias] = existingComponentType.C4ComponentTypeId;
        }

        _logger.LogInformation(
          "Reused existing ComponentType {ComponentTypeId} for draw.io icon alias '{HostAlias}' with name '{ComponentTypeName}'",
          existingComponentType.C4ComponentTypeId, suggestion.HostAlias, componentTypeName);

        continue;
      }

      /* Create an IconAsset from the draw.io SVG */
      IconAssetModel iconAsset = new()
      {
        Name = componentTypeName,
        Category = "Draw.io Import",
        SvgContent = suggestion.SvgContent,
        FileName = suggestion.HostAlias + ".svg",
        ContentType = "image/svg+xml"
      };

      // The icon asset is inserted first because its new id becomes the component type's icon
      // reference.
      int iconAssetId = await _iconAssetRepository.InsertAsync(iconAsset, correlationId);

      /* Create a ComponentType referencing that IconAsset */
      C4ComponentTypeModel componentType = new()
      {
        Name = iconAsset.Name,
        Description = "Imported from draw.io icon for " + suggestion.HostAlias,
        Category = "Draw.io Import",
        IconSource = IconSourceType.CustomUpload,
        IconReference = iconAssetId.ToString()
      };

      // Both inserts share the operation's correlation id, so their audit records group with those
      // written later by the apply service.
      C4ComponentTypeModel createdComponentType = await _componentTypeService.InsertAsync(componentType, correlationId);

      // Registering the new type by name means a later suggestion in the same request with the
      // same name reuses it; for example, two suggestions named "Queue" create one component type,
      // not two.
      existingComponentTypesByName[createdComponentType.Name.Trim()] = createdComponentType;

      /* Register the same ComponentTypeId for the host alias and every original label.
               * This prevents Apply-time resolution from falling back when suggestions carry more aliases than map keys. */
      foreach (string alias in suggestion.GetAllAliases())
      {
        // Suggestions sharing an alias overwrite each other here, so the last processed suggestion
        // decides that alias.
        result[alias] = createdComponentType.C4ComponentTypeId;
      }

      _logger.LogInformation(
          "Created IconAsset {IconAssetId} and ComponentType {ComponentTypeId} for draw.io icon alias '{HostAlias}'",
          iconAssetId, createdComponentType.C4ComponentTypeId, suggestion.HostAlias);
    }

    return result;
  }

  /// <summary>
  /// Merges matched icon suggestions (not user-created) into the icon component type map.
  /// This ensures that all aliases referring to an already-matched icon are mapped correctly.
  /// </summary>
  private static void MergeMatchedIconComponentTypes(List<C4ImportIconSuggestion>? suggestions, Dictionary<string, int> iconComponentTypeMap)
  {
    // Adds aliases of suggestions that were matched rather than created, so the apply service sees
    // one map covering both kinds.
    if (suggestions is null || suggestions.Count == 0)
    {
      return;
    }

    foreach (C4ImportIconSuggestion suggestion in suggestions.Where(s => !s.CreateAsComponentType && s.MatchedComponentTypeId.HasValue))
    {
      /* Only add if not already present (created suggestions win over matched ones for the same alias) */
      foreach (string alias in suggestion.GetAllAliases())
      {
        // For example, if "db" was already mapped to a created type 12, a matched suggestion
        // pointing "db" at type 5 leaves it at 12.
        if (!iconComponentTypeMap.ContainsKey(alias))
        {
          iconComponentTypeMap[alias] = suggestion.MatchedComponentTypeId!.Value;
        }
      }
    }
  }
}
