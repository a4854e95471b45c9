/*
 * Serves the agent's per-resource actions and view models for ActiveMQ, AnypointMQ, MSMQ and Azure
 * Service Bus queues, topics, subscriptions and resource groups. Most endpoints branch on the
 * request's category string through MessageQueueHelper.Compare and hand the work to a
 * broker-specific helper or admin service. The result is wrapped in an ApiCollectionDto whose
 * single item carries the data, and GetTemplates picks the UI template where one is set. Endpoints
 * that change settings read the request's AgentSettingsModel, change the matching broker, queue or
 * resource group entry in place, and persist the whole model through a save service. Failures come
 * back as a 500 from BuildErrorResponse, as a BadRequest, or as an ExecutedActionMessage with
 * StatusOk false inside a 200 response.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Azure;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Exceptions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Services.ActiveMq;
using Gallerel.Agent.MessageQueue.Services.ServiceBus;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Service.Models;
using Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;
using Newtonsoft.Json;
using Transfer = Gallerel.Libraries.Agent.Dtos.Diagnostics.Transfer;
using FileFormat = Gallerel.Libraries.Agent.Dtos.Diagnostics.FileFormat;
using ActionPostRequestDto = Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto;
using ResourceStatusCodeDto = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto;
using JsonException = System.Text.Json.JsonException;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Gallerel.Agent.MessageQueue.Controllers;

/// <summary>
/// Dependencies arrive through the primary constructor, and only the logger is forwarded to
/// ActionsControllerGenerated. The class declares no _logger, GetTemplates or virtual view model
/// getters, so these are inherited from that base class. The protected overrides below supply
/// category-specific view models to it, while the routed public methods are endpoints of their own.
/// Because of [ApiController], complex parameters bind from the body and invalid model state is
/// rejected before an action runs.
/// </summary>
[ApiController]
public class ActionsController(
    ILogger<ActionsController> logger,
    IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
    AIDiagnosticsResult aIDiagnosticsResult,
    IOptionsSnapshot<AgentSettingsModel> agentSettingsModelOption,
    ServiceBusHelper serviceBusHelpers,
    TimeProvider timeProvider,
    IActiveMqAdminService activeMqAdmin,
    IMsmqAdminService msmqAdmin,
    IMsmqDataService msmqDataService,
    IIgnoreDateTimeService ignoreDateTimeService,
    MessageQueueHelper messageQueueHelper,
    ActiveMQMessagesHelper activeMqMessageHelper,
    ActiveMqViewModelHelper activeMqHelper,
    AnypointMqViewModelHelper anypointMqHelper,
    AiDiagnosticsHelper aiDiagnosticsHelper,
    IMsmqViewModelService msmqHelper
    ) : ActionsControllerGenerated(logger)
{
    private readonly AIDiagnosticsResult _aIDiagnosticsResult = aIDiagnosticsResult;
    /// <summary>
    /// Value is read once, when the controller is built for the request. ClearAiDiagnostics changes
    /// this same instance and saves it, and GetAIDiagnosticsDetailsViewModelAsync reads it, so both
    /// see the settings as they stood when the request started.
    /// </summary>
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
    private readonly IActiveMqAdminService _activeMqAdmin = activeMqAdmin;
    private readonly IMsmqAdminService _msmqAdmin = msmqAdmin;
    private readonly IMsmqDataService _msmqDataService = msmqDataService;
    /// <summary>
    /// The snapshot wrapper is kept instead of its value. Within one request scope
    /// IOptionsSnapshot.Value returns the same cached instance, so changes made through one read
    /// are visible to later reads and to SaveAsync in the same request.
    /// </summary>
    private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettingsModel = agentSettingsModelOption;

    private readonly ActiveMQMessagesHelper _activeMqMessageHelper = activeMqMessageHelper;

    private readonly ServiceBusHelper _serviceBusHelper = serviceBusHelpers;

    private readonly TimeProvider _timeProvider = timeProvider;

    private readonly ActiveMqViewModelHelper _activeMqHelper = activeMqHelper;

    private readonly AnypointMqViewModelHelper _anypointMqHelper = anypointMqHelper;

    private readonly AiDiagnosticsHelper _aiDiagnosticsHelper = aiDiagnosticsHelper;

    private readonly IMsmqViewModelService _msmqHelper = msmqHelper;

    private readonly IIgnoreDateTimeService _ignoreDateTimeService = ignoreDateTimeService;

    /// <summary>
    /// Shared by every System.Text.Json call in this controller. Payload property names bind
    /// regardless of case, so "identifiers" and "Identifiers" fill the same member. Dictionary keys
    /// are not affected by this setting.
    /// </summary>
    private readonly JsonSerializerOptions _caseInsensitiveJsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// This is the same list object as the snapshot's Monitoring.ServiceBuses at construction time.
    /// Read paths such as the view models, Repair, Resubmit and Purge use it. The save paths read
    /// _agentSettingsModel.Value instead and persist that model.
    /// </summary>
    private List<ServiceBusOption> _serviceBusMonitoringConfig = agentSettingsModelOption.Value.Monitoring.ServiceBuses;
    private readonly MessageQueueHelper _messageQueueHelper = messageQueueHelper;


    /// <summary>
    /// Starts from the base action list and lets the Service Bus and MSMQ category helpers append
    /// their actions for the given categoryName. ToList is needed because both helpers receive a
    /// List they add to.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        var actions = base.GetActions(categoryName).ToList();

        // Service Bus
        ServiceBusCategoriesActionHelper.AddActions(actions, categoryName, _messageQueueHelper);

        // Msmq
        MsmqCategoriesActionHelper.AddActions(actions, categoryName, _messageQueueHelper);


        // Return
        return actions;
    }

    /// <summary>
    /// Every download file name built from a queue name or message id goes through this one
    /// delegate to DownloadFileNameHelper.
    /// </summary>
    private static string SanitizeForFileName(string name)
    {
        return DownloadFileNameHelper.SanitizeForFileName(name);
    }

    #region Broker selection helpers
    // These helpers resolve the broker or computer config from the current
    // _agentSettingsModel.Value at request time.

    private bool TryGetActiveMqBrokerFromSetting(string applicationName,
                                                 [NotNullWhen(true)] out ActiveMqBroker? broker,
                                                 [NotNullWhen(false)] out string? error,
                                                 AgentSettingsModel? settingsModel = null)
    {
        // Save paths pass in the exact settings instance they persist afterwards, so the broker
        // found here belongs to the object that gets saved. Read paths omit the argument and fall
        // back to the request snapshot.
        settingsModel ??= _agentSettingsModel.Value;

        error = null;
        // Matching uses string == (ordinal and case-sensitive), not MessageQueueHelper.Compare. If
        // two brokers share a name, the first configured one wins.
        broker = settingsModel.Monitoring.ActiveMqs.FirstOrDefault(brokers => brokers.Name == applicationName);
        // A missing broker is logged and reported through error, never thrown. Callers turn that
        // text into a BadRequest body or into the Error property of a view model object.
        if (broker is null)
        {
            _logger.LogWarning("No ActiveMQ broker is configured - possibly the administrator is currently changing the settings.");
            error = "No ActiveMQ broker is configured - possibly the administrator is currently changing the settings.";
            return false;
        }

        return true;
    }

    private bool TryGetAnypointMqBrokerFromSetting(string applicationName,
                                                   [NotNullWhen(true)] out AnypointMqBroker? broker,
                                                   [NotNullWhen(false)] out string? error,
                                                   AgentSettingsModel? settingsModel = null)
    {
        settingsModel ??= _agentSettingsModel.Value;

        error = null;
        // Same lookup as the ActiveMQ helper above, over the AnypointMqs list, with exact string
        // equality and the first match winning.
        broker = settingsModel.Monitoring.AnypointMqs.FirstOrDefault(brokers => brokers.Name == applicationName);
        if (broker is null)
        {
            _logger.LogWarning("No AnypointMQ broker is configured - possibly the administrator is currently changing the settings.");
            error = "No AnypointMQ broker is configured - possibly the administrator is currently changing the settings.";
            return false;
        }

        return true;
    }

    private bool TryGetMsmqComputerFromSetting(string applicationName,
                                                [NotNullWhen(true)] out MsmqComputer? computer,
                                                [NotNullWhen(false)] out string? error,
                                                AgentSettingsModel? settingsModel = null)
    {
        settingsModel ??= _agentSettingsModel.Value;

        error = null;
        // Same lookup pattern over the configured MSMQ computers. applicationName carries the
        // computer entry's Name.
        computer = settingsModel.Monitoring.Msmqs.FirstOrDefault(c => c.Name == applicationName);
        if (computer is null)
        {
            _logger.LogWarning("No MSMQ server is configured - possibly the administrator is currently changing the settings.");
            error = "No MSMQ server is configured - possibly the administrator is currently changing the settings.";
            return false;
        }

        return true;
    }
    #endregion Broker selection helpers

    #region AI Diagnostics actions

    /// <summary>
    /// Clears the AI diagnostics error state. This action is triggered manually by the user
    /// to acknowledge that they have seen the alert and want to reset the status.
    /// </summary>
    [Route("clearaidiagnostics")]
    [HttpPost]
    public async Task<IActionResult> ClearAiDiagnostics([FromServices] AIDiagnosticsResult aIDiagnosticsResult, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        try
        {
            // The state is cleared in memory first and then persisted. ClearTime uses
            // DateTimeOffset.Now in the round-trip "O" format, which keeps the local offset so the
            // stored text parses back to the same instant. LastScanTimestamp uses DateTime.UtcNow.
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // Clear the manual alert state
            aIDiagnosticsResult.IsManuallyCleared = true;
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Ok;
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

            // Persist the clear time.
            _aiDiagnosticsSettingsModel.ClearTime = DateTimeOffset.Now.ToString("O");
            // This saves the AiDiagnosticsSettingsModel instance captured from the snapshot at
            // construction, now carrying the new ClearTime.
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            // Builds the response the same way GetApiCollection does: one empty item, the
            // request's display URL as Href, and the assembly file version.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    // Ship an empty model along with this response.
                    Items =
                    [
                        new ItemDto { Data = new { } }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ??
                                                             Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
                }
            };

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Any failure while clearing or saving is logged and reported as a 500 with a fixed
            // message through BuildErrorResponse.
            _logger.LogError(ex, "Error clearing AI Diagnostics state");
            return BuildErrorResponse("Failed to clear AI diagnostics state");
        }
    }

    #endregion AI Diagnostics actions

    #region ActiveMQ Queue View Models

    /// <summary>
    /// The helper is synchronous, so the result is wrapped with Task.FromResult. A missing broker
    /// or a helper error comes back as an object with an Error property rather than an exception.
    /// </summary>
    protected override Task<object> GetActiveMQQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        // Broker resolved per-request from current settings (see TryGetActiveMqBrokerFromSetting).
        if (!TryGetActiveMqBrokerFromSetting(applicationName, out var activeMqBroker, out var settingsError))
        {
            return Task.FromResult<object>(new { Error = settingsError });
        }

        // The helper returns a pair. A non-null errorMessage takes priority, and otherwise
        // viewModel is taken as non-null.
        var (viewModel, errorMessage) = _activeMqHelper.GetActiveMqQueueEditViewModelAsync(resourceName, applicationName, activeMqBroker);

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    /// <summary>
    /// applicationName is nullable in this override's signature but is passed on with the
    /// null-forgiving operator. Paging values pass through to the helper untouched.
    /// </summary>
    protected override Task<object> GetActiveMQQueueListMessagesViewModelAsync(string resourceName,
                                                                               string? applicationName,
                                                                               ActiveMqPaginationParameters paginationparameters)
    {
        // Broker resolved per-request from current settings (see TryGetActiveMqBrokerFromSetting).
        if (!TryGetActiveMqBrokerFromSetting(applicationName!, out var activeMqBroker, out var settingsError))
        {
            return Task.FromResult<object>(new { Error = settingsError });
        }

        var (viewModel, errorMessage) = _activeMqHelper.GetActiveMqQueueListMessagesViewModelAsync(resourceName, applicationName!, paginationparameters, activeMqBroker);

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    /// <summary>
    /// This override and the next two only forward to the base implementation, so saving ActiveMQ
    /// queue forms keeps the base behaviour.
    /// </summary>
    protected override Task<object> SaveActiveMQQueueAsync(ActionPostRequestDto data)
    {
        return base.SaveActiveMQQueueAsync(data);
    }

    protected override Task<object> SaveActiveMQQueueEditAsync(ActionPostRequestDto data)
    {
        return base.SaveActiveMQQueueEditAsync(data);
    }

    protected override Task<object> SaveActiveMQQueueListMessagesAsync(ActionPostRequestDto data)
    {
        return base.SaveActiveMQQueueListMessagesAsync(data);
    }
    #endregion ActiveMQ Queue View Models

    #region AnypointMQ Queue View Models

    /// <summary>
    /// Same flow as the ActiveMQ edit view model: resolve the broker by name from current settings,
    /// then ask the AnypointMQ helper for the view model, with errors returned as an Error object.
    /// </summary>
    protected override Task<object> GetAnypointMQQueueEditViewModelAsync(string resourceName,
                                                                         string applicationName)
    {
        // Broker resolved per-request from current settings (see TryGetAnypointMqBrokerFromSetting).
        if (!TryGetAnypointMqBrokerFromSetting(applicationName, out var anypointMqBroker, out var settingsError))
        {
            return Task.FromResult<object>(new { Error = settingsError });
        }

        var (viewModel, errorMessage) = _anypointMqHelper.GetAnypointMqQueueEditViewModelAsync(resourceName, applicationName, anypointMqBroker);

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }
    #endregion AnypointMQ Queue View Models

    #region MSMQ Queue View Models

    /// <summary>
    /// Unlike the ActiveMQ paths, no settings lookup happens here. applicationName and the fixed
    /// category "MSMQ" go straight to the view model service, and its error text becomes an Error
    /// object.
    /// </summary>
    protected override async Task<object> GetMSMQDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = await _msmqHelper.GetMsmqQueueDetailsViewModelAsync(resourceName, applicationName, "MSMQ");

        if (errorMessage is not null)
        {
            return new { Error = errorMessage };
        }

        return viewModel!;
    }

    /// <summary>
    /// The category literal tells the service which kind of queue is being edited. The public,
    /// system and journal variants below differ only in that literal.
    /// </summary>
    protected override Task<object> GetMSMQPrivateQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = _msmqHelper.GetMsmqQueueEditViewModel(resourceName, applicationName, "MSMQ Private Queue");

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    protected override async Task<object> GetMSMQPrivateQueueDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = await _msmqHelper.GetMsmqQueueDetailsViewModelAsync(resourceName, applicationName, "MSMQ Private Queue");

        if (errorMessage is not null)
        {
            return new { Error = errorMessage };
        }

        return viewModel!;
    }

    /// <summary>
    /// No tab override is given, so the list page's tab comes from the query string or is resolved
    /// from the queue target.
    /// </summary>
    protected override Task<object> GetMSMQPrivateQueueListMessagesViewModelAsync(string resourceName, string applicationName)
    {
        return GetMsmqListMessagesViewModel(resourceName, applicationName, "MSMQ Private Queue");
    }

    protected override Task<object> GetMSMQPublicQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = _msmqHelper.GetMsmqQueueEditViewModel(resourceName, applicationName, "MSMQ Public Queue");

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    protected override async Task<object> GetMSMQPublicQueueDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = await _msmqHelper.GetMsmqQueueDetailsViewModelAsync(resourceName, applicationName, "MSMQ Public Queue");

        if (errorMessage is not null)
        {
            return new { Error = errorMessage };
        }

        return viewModel!;
    }

    protected override Task<object> GetMSMQPublicQueueListMessagesViewModelAsync(string resourceName, string applicationName)
    {
        return GetMsmqListMessagesViewModel(resourceName, applicationName, "MSMQ Public Queue");
    }

    protected override Task<object> GetMSMQSystemQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = _msmqHelper.GetMsmqQueueEditViewModel(resourceName, applicationName, "MSMQ System Queue");

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    protected override Task<object> GetMSMQSystemQueueListMessagesViewModelAsync(string resourceName, string applicationName)
    {
        return GetMsmqListMessagesViewModel(resourceName, applicationName, "MSMQ System Queue");
    }

    protected override Task<object> GetMSMQJournalQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        var (viewModel, errorMessage) = _msmqHelper.GetMsmqQueueEditViewModel(resourceName, applicationName, "MSMQ Journal Queue");

        if (errorMessage is not null)
        {
            return Task.FromResult<object>(new { Error = errorMessage });
        }

        return Task.FromResult<object>(viewModel!);
    }

    protected override Task<object> GetMSMQJournalQueueListMessagesViewModelAsync(string resourceName, string applicationName)
    {
        return GetMsmqListMessagesViewModel(resourceName, applicationName, "MSMQ Journal Queue");
    }

    /// <summary>
    /// Paging is read from the query string, not from parameters. Values that fail to parse stay 0
    /// and are replaced by the defaults further down.
    /// </summary>
    private async Task<object> GetMsmqListMessagesViewModel(string resourceName, string applicationName, string categoryName, string? tabOverride = null)
    {
        var request = HttpContext.Request;
        int.TryParse(request.Query["page"], out var page);
        int.TryParse(request.Query["pageSize"], out var pageSize);
        // numberOfItems is a fallback key used when pageSize is missing or below 1. For example,
        // ?page=0&numberOfItems=50 gives page 1 and pageSize 50, and a query with neither key
        // gives page 1 and pageSize 25.
        if (pageSize < 1)
        {
            int.TryParse(request.Query["numberOfItems"], out pageSize);
        }

        // An explicit override wins over the query. GetPostMessage passes "send" so the list view
        // opens on the send tab.
        var tab = tabOverride ?? request.Query["tab"].ToString();

        if (page < 1)
            page = 1;
        if (pageSize < 1)
            pageSize = 25;

        // A blank tab is replaced by the EffectiveTab that ResolveQueueTarget derives from the
        // resource name and category.
        if (string.IsNullOrWhiteSpace(tab))
        {
            var resolution = _msmqDataService.ResolveQueueTarget(resourceName, categoryName);
            tab = resolution.EffectiveTab;
        }

        var (viewModel, errorMessage) = await _msmqHelper.GetMsmqQueueListMessagesViewModelAsync(resourceName, applicationName, categoryName, page, pageSize, tab);

        if (errorMessage is not null)
        {
            return new { Error = errorMessage };
        }

        // A null model that arrives without an error text is still turned into an Error object, so
        // callers always receive a non-null object.
        if (viewModel is null)
        {
            return new { Error = "Model was null with no error — internal fault" };
        }

        return viewModel;
    }

    /// <summary>
    /// Gets the ordered list of HTML templates for the MSMQ list messages page.
    /// </summary>
    private List<string> GetMsmqListMessagesTemplates(string categoryName)
    {
        // Only the private, system and journal category strings map to themselves. Every other
        // value, including "MSMQ" and null, maps to the public queue templates.
        var baseQueueName = categoryName switch
        {
            "MSMQ Private Queue" => "MSMQ Private Queue",
            "MSMQ System Queue" => "MSMQ System Queue",
            "MSMQ Journal Queue" => "MSMQ Journal Queue",
            _ => "MSMQ Public Queue"
        };

        // Templates are returned in a fixed order: shared scripts, the common list template, then
        // the category-specific one. For example, "MSMQ Journal Queue" yields "MSMQ Journal
        // Queue_ListMessages" as the last entry.
        return
        [
            "_CommonScripts",
            "#MsmqListMessages",
            $"{baseQueueName}_ListMessages"
        ];
    }
    #endregion MSMQ Queue View Models

    #region Send Message
    /// <summary>
    /// The GET and the POST PostMessage share the "postmessage" route and are told apart by HTTP
    /// method. This GET always builds the MSMQ list view model with the tab forced to "send",
    /// whatever categoryName holds.
    /// </summary>
    [HttpGet]
    [Route("postmessage")]
    public async Task<IActionResult> GetPostMessage(string resourceName, string applicationName, string categoryName)
    {
        var viewModel = await GetMsmqListMessagesViewModel(resourceName, applicationName, categoryName, "send");
        // The view model, which may be an Error object, becomes the single item. The template list
        // is then replaced with the MSMQ list templates for the category.
        var apiCollection = GetApiCollection(viewModel);

        // Set the correct templates based on category
        apiCollection.Collection.Template = GetTemplates(GetMsmqListMessagesTemplates(categoryName));

        return Ok(apiCollection);
    }
    #endregion Send Message

    #region Save Specific Settings
    /// <summary>
    /// Saves the specific queue, topic, or subscription settings.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="saveProtectedSettingsService">The save protected settings to file service.</param>
    [HttpPost]
    [Route("savespecific")]
    public async Task<IActionResult> SaveSpecific([FromBody] ActionPostRequestDto data, [FromServices] SaveProtectedSettingsToFileService saveProtectedSettingsService)
    {
        try
        {
            // Missing data, ResourceName, CategoryName or ApplicationName throws
            // ArgumentNullException. That exception and the Data check just below are caught by
            // the first catch and reported as a generic validation failure.
            ValidateRequestDataParameters(data);
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // Built before branching, so every successful branch returns the same collection with
            // one empty item.
            var apiCollection = GetApiCollection();

            if (_messageQueueHelper.Compare(data.CategoryName, "ActiveMQ Queue"))
            {
                _logger.LogInformation("Saving specific ActiveMQ queue settings from Edit Action.");

                // System.Text.Json throws JsonException on malformed JSON and returns null for a
                // literal null payload. The null case is turned into InvalidOperationException,
                // whose message reaches the client through the general catch.
                var queue = JsonSerializer.Deserialize<SpecificQueueRequest>(data.Data, _caseInsensitiveJsonOptions)
                            ?? throw new InvalidOperationException("Deserialized specific queue was null.");

                // The broker is looked up in this instance, the helper changes that broker's queue
                // entry, and the same instance is saved. Looking up in one object and saving
                // another would drop the edit.
                var freshSettings = _agentSettingsModel.Value;

                if (!TryGetActiveMqBrokerFromSetting(data.ApplicationName!, out var activeMqSetCfg, out var activeMqNullMessage, freshSettings))
                {
                    return BadRequest(activeMqNullMessage);
                }

                _activeMqHelper.SaveSettingsModelWithSpecificQueue(queue, activeMqSetCfg, data.ResourceName!);

                await saveProtectedSettingsService.SaveAsync(freshSettings).ConfigureAwait(false);
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "AnypointMQ Queue"))
            {
                _logger.LogInformation("Saving specific AnypointMQ queue settings from Edit Action.");

                var queue = JsonSerializer.Deserialize<SpecificQueueRequest>(data.Data, _caseInsensitiveJsonOptions)
                            ?? throw new InvalidOperationException("Deserialized specific queue was null.");

                var freshSettings = _agentSettingsModel.Value;

                if (!TryGetAnypointMqBrokerFromSetting(data.ApplicationName!, out var anypointMqSetCfg, out var anypointNullMessage, freshSettings))
                {
                    return BadRequest(anypointNullMessage);
                }

                _anypointMqHelper.SaveSettingsModelWithSpecificQueue(queue, anypointMqSetCfg, data.ResourceName!);

                await saveProtectedSettingsService.SaveAsync(freshSettings).ConfigureAwait(false);
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic"))
            {
                // The helper returns the model to persist, or null when it could not apply the
                // topic edit. Null becomes a 400 with a fixed message and nothing is saved.
                var agentSettingsModel = _serviceBusHelper.SaveTopic(data, _agentSettingsModel.Value);

                if (agentSettingsModel is not null)
                {
                    await saveProtectedSettingsService.SaveAsync(agentSettingsModel);
                }
                else
                {
                    return BadRequest(new { Title = "Bad Settings", Message = "Unable to save this specific topic - Contact Gallerel to resolve the issue." });
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                var agentSettingsModel = _serviceBusHelper.SaveTopicSubscription(data, _agentSettingsModel.Value);

                if (agentSettingsModel is not null)
                {
                    await saveProtectedSettingsService.SaveAsync(agentSettingsModel);
                }
                else
                {
                    return BadRequest(new { Title = "Bad Settings", Message = "Unable to save this specific topic subscription - Contact Gallerel to resolve the issue." });
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
            {
                // SaveQueue also reports an error text, which is preferred over the fixed message
                // in the 400 body.
                var agentSettingModel = _serviceBusHelper.SaveQueue(data, _agentSettingsModel.Value, out var errorMessage);

                if (agentSettingModel is not null)
                {
                    await saveProtectedSettingsService.SaveAsync(agentSettingModel);
                }
                else
                {
                    return BadRequest(new { Title = "Bad Settings", Message = errorMessage ?? "Unable to save this specific queue - Contact Gallerel to resolve the issue." });
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "MSMQ"))
            {
                // The plain "MSMQ" category edits the computer-level defaults of the configured
                // MSMQ computer, while the next branch edits a single queue.
                _logger.LogInformation("Saving MSMQ server default settings from Edit Action.");

                var computer = JsonSerializer.Deserialize<MsmqSaveSpecificRequest>(data.Data, _caseInsensitiveJsonOptions)
                               ?? throw new InvalidOperationException("Deserialized MSMQ server settings was null.");

                var freshSettings = _agentSettingsModel.Value;

                if (!TryGetMsmqComputerFromSetting(data.ApplicationName!, out var msmqComputer, out var msmqNullMessage, freshSettings))
                {
                    return BadRequest(msmqNullMessage);
                }

                _msmqHelper.SaveComputerDefaults(computer, msmqComputer);

                await saveProtectedSettingsService.SaveAsync(freshSettings).ConfigureAwait(false);
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "MSMQ Private Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ Public Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ System Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ Journal Queue"))
            {
                _logger.LogInformation("Saving specific MSMQ queue settings from Edit Action.");

                var queue = JsonSerializer.Deserialize<MsmqSaveSpecificRequest>(data.Data, _caseInsensitiveJsonOptions)
                            ?? throw new InvalidOperationException("Deserialized MSMQ specific queue was null.");

                var freshSettings = _agentSettingsModel.Value;

                // The resolution supplies the base queue name and queue type under which this
                // queue's settings entry is stored on the computer.
                var msmqTarget = _msmqDataService.ResolveQueueTarget(data.ResourceName!, data.CategoryName!);

                if (!TryGetMsmqComputerFromSetting(data.ApplicationName!, out var msmqComputerCfg, out var msmqNullMsg, freshSettings))
                {
                    return BadRequest(msmqNullMsg);
                }

                _msmqHelper.SaveSettingsModelWithSpecificQueue(queue, msmqComputerCfg, msmqTarget.BaseQueueName, msmqTarget.QueueType);

                await saveProtectedSettingsService.SaveAsync(freshSettings).ConfigureAwait(false);
            }

            // A category that matches no branch saves nothing and still returns 200 with the empty
            // item.
            return Ok(apiCollection);
        }
        catch (ArgumentNullException)
        {
            // Validation failures are not logged and always get this fixed text.
            return BuildErrorResponse("Failed to save specific settings: Validation issue.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving specific settings.");
            // Other failures are logged, and the exception's own message is returned unless it is
            // empty.
            return BuildErrorResponse(string.IsNullOrEmpty(ex.Message)
                                          ? "Failed to save specific settings."
                                          : ex.Message);
        }
    }
    #endregion Save Specific Settings

    #region Purge
    /// <summary>
    /// Purges the MSMQ queue by deleting all messages from it.
    /// Service Bus queues are handled by Purge(),
    /// so this action only supports MSMQ categories.
    /// </summary>
    /// <param name="data">The action post request data containing resource and category.</param>
    /// <returns>An IActionResult indicating success or failure.</returns>
    [HttpPost]
    [Route("purgequeue")]
    public async Task<IActionResult> PurgeQueue([FromBody] ActionPostRequestDto data)
    {
        // Starts with StatusOk false. Only the MSMQ branch can set it true, and that happens when
        // PurgeQueueAsync reports success.
        var status = new ExecutedActionMessage();
        try
        {
            if (_messageQueueHelper.Compare(data.CategoryName, "MSMQ Private Queue") ||
                _messageQueueHelper.Compare(data.CategoryName, "MSMQ Public Queue") ||
                _messageQueueHelper.Compare(data.CategoryName, "MSMQ System Queue") ||
                _messageQueueHelper.Compare(data.CategoryName, "MSMQ Journal Queue"))
            {
                // The lookup turns a missing computer configuration into a 400 before any queue
                // work. The purge itself is addressed by application name.
                if (!TryGetMsmqComputerFromSetting(data.ApplicationName!, out var msmqComputerPurge, out var msmqPurgeError))
                {
                    return BadRequest(msmqPurgeError);
                }

                // The purge targets EffectiveQueueName and EffectiveCategoryName from the
                // resolution, not the raw request values. RequestAborted cancels the call if the
                // client disconnects.
                var msmqTarget = _msmqDataService.ResolveQueueTarget(data.ResourceName!, data.CategoryName!);

                var (ok, message) = await _msmqAdmin.PurgeQueueAsync(
                    data.ApplicationName!,
                    msmqTarget.EffectiveQueueName,
                    msmqTarget.EffectiveCategoryName,
                    HttpContext.RequestAborted);

                status.StatusOk = ok;
                status.Message = message;
            }
            else
            {
                // Non-MSMQ categories do not throw here. They produce a failed status, which
                // selects the Exception template while the HTTP status stays 200.
                status.StatusOk = false;
                status.Message = $"PurgeQueue is not implemented for category: '{data.CategoryName}'.";
            }
        }
        catch (Exception exception)
        {
            status.StatusOk = false;
            status.Message = $"Action failed for resource '{data.ResourceName}'.\n{exception.Message}";

            _logger.LogError(exception, "Error in PurgeQueue");
        }

        var apiCollection = GetApiCollection(status);
        // The template follows the outcome: "ExecuteAction" on success and "Exception" otherwise,
        // including after a caught exception.
        apiCollection.Collection.Template = GetTemplates([status.StatusOk
                                                              ? "ExecuteAction"
                                                              : "Exception"]);

        return Ok(apiCollection);
    }

    #endregion Purge

    #region SendMessages
    /// <summary>
    /// Posts a message to the queue based on the category.
    /// Anypoint MQ is not supported and returns 400.
    /// </summary>
    /// <param name="data">The action post request data.</param>
    /// <returns>An IActionResult indicating the outcome of the operation.</returns>
    [HttpPost]
    [Route("postmessage")]
    public async Task<IActionResult> PostMessage([FromBody] ActionPostRequestDto data)
    {
        try
        {
            // A null payload throws ArgumentNullException, which the last catch turns into a 500
            // with a fixed message.
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // This branch has no return on success. Execution continues to the later category
            // checks, and when none of them match, the method ends in the final Ok with an empty
            // item.
            if (_messageQueueHelper.Compare(data.CategoryName, "ActiveMQ Queue"))
            {
                var postRequest = JsonSerializer.Deserialize<PostMessageRequest>(data.Data!, _caseInsensitiveJsonOptions)
                                  ?? throw new InvalidOperationException("Failed to deserialize the ActiveMQ post message data.");

                if (!TryGetActiveMqBrokerFromSetting(data.ApplicationName!, out var activeMqBroker, out var activeMqError))
                {
                    return BadRequest(activeMqError);
                }

                var activeMqSuccess = await _activeMqAdmin.PostMessageAsync(activeMqBroker, postRequest, HttpContext.RequestAborted);
                if (!activeMqSuccess)
                {
                    return BuildErrorResponse("Failed to post message.");
                }
            }

            // The raw JSON payload and the full Service Bus list go to the helper, which resolves
            // the namespace and entity. The debug log records only the payload length, not its
            // content.
            if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue") || _messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                _logger.LogDebug(
                    "PostMessage requested for Service Bus category '{CategoryName}', resource '{ResourceName}', application '{ApplicationName}'. Payload length: {PayloadLength} characters.",
                    data.CategoryName,
                    data.ResourceName,
                    data.ApplicationName,
                    data.Data.Length);

                var status = _serviceBusHelper.PostServiceBusMessage(
                    data.ResourceName!,
                    data.CategoryName!,
                    data.ApplicationName!,
                    data.Data,
                    _agentSettingsModel.Value.Monitoring.ServiceBuses);

                // A failure becomes a 500 that carries the helper's message. A success returns 200
                // with the status as the item.
                if (!status.StatusOk)
                {
                    _logger.LogWarning(
                        "PostMessage failed for Service Bus category '{CategoryName}', resource '{ResourceName}', application '{ApplicationName}'. {Message}",
                        data.CategoryName,
                        data.ResourceName,
                        data.ApplicationName,
                        status.Message);

                    return BuildErrorResponse($"Failed to post message. {status.Message}");
                }

                _logger.LogInformation(
                    "PostMessage completed for Service Bus category '{CategoryName}', resource '{ResourceName}', application '{ApplicationName}'. {Message}",
                    data.CategoryName,
                    data.ResourceName,
                    data.ApplicationName,
                    status.Message);

                return Ok(GetApiCollection(status));
            }

            // Only private and public MSMQ queues accept posts. System and journal categories fall
            // through to the final empty 200.
            if (_messageQueueHelper.Compare(data.CategoryName, "MSMQ Private Queue") ||
                _messageQueueHelper.Compare(data.CategoryName, "MSMQ Public Queue"))
            {
                var postRequest = JsonSerializer.Deserialize<MsmqPostMessageRequest>(data.Data!, _caseInsensitiveJsonOptions)
                                  ?? throw new InvalidOperationException("Failed to deserialize the MSMQ post message data.");

                // Labels longer than 249 characters are rejected with a 400, so a label of 250
                // characters fails. A null label passes, because the lifted comparison on null is
                // false.
                if (postRequest.Label?.Length > 249)
                {
                    return BadRequest(new { Message = "Message label must not exceed 249 characters." });
                }

                // The text is converted to bytes with the encoding named in the request, and a
                // null message sends zero bytes. The encoding and formatter names are also passed
                // on as strings.
                var resolvedEncoding = EncodingHelper.ResolveEncoding(postRequest.Encoding);
                var messageBytes = resolvedEncoding.GetBytes(postRequest.Message ?? string.Empty);

                var success = await _msmqAdmin.PostMessageAsync(
                    data.ApplicationName!,
                    data.ResourceName!,
                    data.CategoryName!,
                    postRequest.Label ?? string.Empty,
                    messageBytes,
                    postRequest.IsTransactional,
                    postRequest.FormatterName ?? string.Empty,
                    postRequest.Encoding ?? string.Empty,
                    HttpContext.RequestAborted);

                var status = new ExecutedActionMessage
                {
                    StatusOk = success,
                    Message = success
                        ? "Message posted successfully."
                        : "Failed to post message to the MSMQ queue."
                };

                return Ok(GetApiCollection(status));
            }

            if (_messageQueueHelper.Compare(data.CategoryName, "AnypointMQ Queue"))
            {
                return BadRequest(new { Message = $"PostMessage is not supported for category '{data.CategoryName}'." });
            }

            // Any category not handled above, and the ActiveMQ branch after a successful post, end
            // here with 200 and an empty item.
            return Ok(GetApiCollection());
        }
        catch (JsonException exception)
        {
            // Only System.Text.Json's JsonException (aliased above) is mapped to a 400. Other
            // failures reach the later catches.
            _logger.LogWarning(exception, "Invalid PostMessage payload for category '{CategoryName}'.", data.CategoryName);
            return BadRequest(new { Message = "Invalid post message payload." });
        }
        catch (QueueDoesNotExistException exception)
        {
            // A missing queue is reported inside a 200 response with an Error block and no
            // Version, not as a 500.
            _logger.LogError("The queue does not exist: {QueueName}.", exception.QueueName);

            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Error = new ErrorDto
                    {
                        Message = $"The queue {exception.QueueName} does not seem to exist.",
                        Title = "Queue Not Found"
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl())
                }
            };

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in PostMessage");
            return BuildErrorResponse("An error occurred while posting the message.");
        }
    }
    #endregion SendMessages

    #region DownloadMessages
    /// <summary>
    /// Retrieves a single message from the specified queue based on the provided parameters.
    /// </summary>
    [HttpGet]
    [Route("downloadmessage")]
    public async Task<IActionResult> DownloadMessage(
        string resourceName,
        string categoryName,
        string applicationName,
        string identifier)
    {
        // identifier is URL-encoded JSON for DownloadProperties and is decoded, then parsed with
        // Newtonsoft. This happens before the try, so a parse failure or the ArgumentException
        // below propagates out of the action instead of going through BuildErrorResponse.
        var downloadProperties = JsonConvert.DeserializeObject<DownloadProperties>(_messageQueueHelper.UrlEncodedToString(identifier));
        if (downloadProperties == null)
        {
            throw new ArgumentException(
                $"Argument {nameof(identifier)} serialized into null {nameof(downloadProperties)}: {identifier}");
        }

        var encoding = downloadProperties.Encoding;
        var formatterName = downloadProperties.FormatterName;
        var tab = downloadProperties.Tab;

        try
        {
            // The three names are passed by ref and rewritten in place before any category
            // comparison.
            _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (_messageQueueHelper.Compare(categoryName, "MSMQ Private Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Public Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ System Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Journal Queue"))
            {
                // The tab from the download properties takes part in resolving which queue view
                // the message id belongs to.
                var msmqTarget = _msmqDataService.ResolveQueueTarget(resourceName!, categoryName, tab);
                // Only the first identifier is used. An empty or missing list returns 400 before
                // any queue access.
                var messageId = downloadProperties.Identifiers?.FirstOrDefault();

                if (string.IsNullOrEmpty(messageId))
                {
                    return BadRequest(new { Message = "No message identifier provided for download." });
                }

                var messageBytes = await _msmqAdmin.DownloadMessageAsync(
                    applicationName!,
                    msmqTarget.EffectiveQueueName,
                    msmqTarget.EffectiveCategoryName,
                    messageId,
                    formatterName ?? string.Empty,
                    encoding ?? string.Empty,
                    HttpContext.RequestAborted);

                // A null result from the admin service means the message was not found and becomes
                // a 404.
                if (messageBytes is null)
                {
                    return NotFound(new { Message = $"Message '{messageId}' not found in queue '{msmqTarget.BaseQueueName}'." });
                }

                // Gzip-wrap the body so it rides the existing compressed-file download path.
                var transfer = new Transfer
                {
                    ContentType = "application/octet-stream",
                    Format = FileFormat.ZIP,
                    Name = $"{SanitizeForFileName(msmqTarget.BaseQueueName)}_{SanitizeForFileName(messageId)}.out"
                };

                // The GZipStream is disposed by its inner using block before ToArray. Disposing
                // writes the final compressed block, so reading earlier would return incomplete
                // data. For example, base queue orders and id 42 give the name orders_42.out when
                // neither needs sanitizing.
                using var gzipStream = new MemoryStream();
                using (var gzipCompressor = new GZipStream(gzipStream, CompressionMode.Compress))
                {
                    gzipCompressor.Write(messageBytes, 0, messageBytes.Length);
                }

                var gzipBytes = gzipStream.ToArray();
                transfer.Content = gzipBytes;
                transfer.Size = gzipBytes.Length;

                return Ok(GetApiCollection(transfer));
            }

            if (_messageQueueHelper.Compare(categoryName, "ActiveMQ Queue"))
            {
                if (!TryGetActiveMqBrokerFromSetting(applicationName, out var activeMqBroker, out var activeMqError))
                {
                    return BadRequest(activeMqError);
                }

                Transfer? transfer;
                // More than one identifier produces a zip from the helper, otherwise a single
                // file. An empty Identifiers list makes First throw, which the catch turns into a
                // 500.
                if (downloadProperties!.Identifiers.Count > 1)
                {
                    transfer = await _activeMqMessageHelper.ActionGetAllFilesAsZip(activeMqBroker, resourceName, applicationName, downloadProperties.Identifiers, encoding);
                }
                else
                {
                    transfer = await _activeMqMessageHelper.ActionGetFile(activeMqBroker, resourceName, applicationName, downloadProperties.Identifiers.First(), encoding);
                }

                return Ok(GetApiCollection(transfer));
            }

            // Only the first identifier is copied, with all other properties kept, so a
            // multi-select here still downloads one message. DownloadMessages passes the whole
            // list.
            if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue") || _messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                // Download only the first identifier
                var singleMessageProperties = new DownloadProperties
                {
                    Identifiers = downloadProperties!.Identifiers.Take(1).ToList(),
                    Encoding = downloadProperties.Encoding,
                    FormatterName = downloadProperties.FormatterName,
                    Tab = downloadProperties.Tab,
                    UseSession = downloadProperties.UseSession,
                    WithSessionIdentifiers = downloadProperties.WithSessionIdentifiers
                };

                var transfer = _serviceBusHelper.ServiceBusDownloadMessages(resourceName!, categoryName, applicationName!, _agentSettingsModel.Value.Monitoring.ServiceBuses, singleMessageProperties);

                // The exception thrown for a missing message is caught below, so the client gets
                // the catch block's fixed text, not this wording.
                if (transfer == null)
                {
                    throw new Exception("Message not found. It may have been moved or consumed. Please Refresh the list.");
                }

                return Ok(GetApiCollection(transfer));
            }

            if (_messageQueueHelper.Compare(categoryName, "AnypointMQ Queue"))
            {
                return BadRequest(new { Message = $"Single message download is not supported for category '{categoryName}'." });
            }

            // AnypointMQ and any unmatched category both end in the same 400.
            return BadRequest(new { Message = $"Single message download is not supported for category '{categoryName}'." });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in DownloadMessages");
            return BuildErrorResponse("An error occurred while posting the message.");
        }
    }

    /// <summary>
    /// Download many messages
    /// </summary>
    /// <param name="resourceName"></param>
    /// <param name="categoryName"></param>
    /// <param name="identifier">Optional serialized download payload (query param - list download links). Prefer <paramref name="request"/> for large payloads.</param>
    /// <param name="request">Optional body-based download payload (POST). Avoids URL length limits for large messages.</param>
    /// <param name="applicationName"></param>
    [HttpGet]
    [HttpPost]
    [Route("DownloadMessages")]
    public async Task<IActionResult> DownloadMessages(
        string resourceName,
        string categoryName,
        string applicationName,
        [FromQuery] string? identifier = null,
        [FromBody] DownloadMessagesRequest? request = null)
    {
        // Query param wins if both are provided; otherwise fall back to the body.
        identifier ??= request?.Identifier;

        // Fails with 400 when neither the query nor the body supplied an identifier, including an
        // empty query value with no body.
        if (string.IsNullOrEmpty(identifier))
        {
            return BadRequest($"Argument {nameof(identifier)} (query) or {nameof(request)}.{nameof(DownloadMessagesRequest.Identifier)} (body) is required.");
        }

        // The parse happens outside the try. A null result becomes a 400 here, while malformed
        // JSON throws out of the action.
        var downloadProperties = JsonConvert.DeserializeObject<DownloadProperties>(_messageQueueHelper.UrlEncodedToString(identifier));
        if (downloadProperties == null)
        {
            return BadRequest($"Argument {nameof(identifier)} serialized into null {nameof(downloadProperties)}: {identifier}");
        }

        var encoding = downloadProperties.Encoding;
        var formatterName = downloadProperties.FormatterName;
        var tab = downloadProperties.Tab;

        try
        {
            // transfer stays null for a category no branch handles. GetApiCollection then returns
            // an empty item with 200.
            Transfer? transfer = null;

            _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // The branches are separate ifs, not else-ifs. Each one sets transfer for its own
            // category.
            if (_messageQueueHelper.Compare(categoryName, "ActiveMQ Queue"))
            {
                if (!TryGetActiveMqBrokerFromSetting(applicationName, out var activeMqBroker, out var activeMqError))
                {
                    return BadRequest(activeMqError);
                }

                if (downloadProperties.Identifiers.Count > 1)
                {
                    transfer = await _activeMqMessageHelper.ActionGetAllFilesAsZip(activeMqBroker, resourceName, applicationName, downloadProperties.Identifiers, encoding);
                }
                else
                {
                    transfer = await _activeMqMessageHelper.ActionGetFile(activeMqBroker, resourceName, applicationName, downloadProperties.Identifiers.First(), encoding);
                }
            }

            if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue") || _messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                // Unlike DownloadMessage, all identifiers are passed, so the helper can return
                // several messages.
                transfer = _serviceBusHelper.ServiceBusDownloadMessages(resourceName!, categoryName, applicationName!, _agentSettingsModel.Value.Monitoring.ServiceBuses, downloadProperties);

                if (transfer == null)
                {
                    throw new Exception("Message not found. It may have been moved or consumed. Please Refresh the list.");
                }
            }

            if (_messageQueueHelper.Compare(categoryName, "MSMQ Private Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Public Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ System Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Journal Queue"))
            {
                var msmqTarget = _msmqDataService.ResolveQueueTarget(resourceName!, categoryName, tab);

                // Identifiers are checked after the queue target is resolved. Null and empty lists
                // both give 400.
                if (downloadProperties.Identifiers == null || downloadProperties.Identifiers.Count == 0)
                {
                    return BadRequest(new { Message = "No message identifiers provided for download." });
                }

                // leaveOpen lets the archive be disposed, which writes its central directory,
                // while the MemoryStream stays readable for ToArray below.
                using var zipStream = new MemoryStream();
                using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, leaveOpen: true))
                {
                    foreach (var msgId in downloadProperties.Identifiers)
                    {
                        // Messages are fetched one at a time. A missing message (null) still gets
                        // an entry with an empty body, so the archive holds one entry per
                        // identifier.
                        var messageBytes = await _msmqAdmin.DownloadMessageAsync(
                            applicationName!,
                            msmqTarget.EffectiveQueueName,
                            msmqTarget.EffectiveCategoryName,
                            msgId,
                            formatterName ?? string.Empty,
                            encoding ?? string.Empty,
                            HttpContext.RequestAborted);

                        var body = messageBytes ?? [];
                        var entryName = $"{SanitizeForFileName(msmqTarget.BaseQueueName)}_{SanitizeForFileName(msgId)}.out";
                        var entry = zip.CreateEntry(entryName, CompressionLevel.Optimal);
                        // The entry stream is disposed at the end of each iteration, before the
                        // next CreateEntry, because an archive in Create mode can write only one
                        // entry at a time.
                        using var entryStream = entry.Open();
                        await entryStream.WriteAsync(body);
                    }
                }

                // The TimeProvider's UTC time is formatted as a 14-digit stamp, giving names like
                // orders_<stamp>.zip. The zip bytes then get the same gzip wrapping as the single
                // MSMQ download.
                var timestampStamp = _timeProvider.GetUtcNow().ToString("yyyyMMddHHmmss");
                var zipBytes = zipStream.ToArray();

                using var gzipStream = new MemoryStream();
                using (var gzipCompressor = new GZipStream(gzipStream, CompressionMode.Compress))
                {
                    gzipCompressor.Write(zipBytes, 0, zipBytes.Length);
                }

                var gzipBytes = gzipStream.ToArray();

                transfer = new Transfer
                {
                    ContentType = "application/octet-stream",
                    Format = FileFormat.ZIP,
                    Name = $"{SanitizeForFileName(msmqTarget.BaseQueueName)}_{timestampStamp}.zip",
                    Content = gzipBytes,
                    Size = gzipBytes.Length
                };
            }

            if (_messageQueueHelper.Compare(categoryName, "AnypointMQ Queue"))
            {
                return BadRequest(new { Message = $"DownloadMessages is not supported for category '{categoryName}'." });
            }

            var apiCollection = GetApiCollection(transfer);
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in DownloadMessages");
            return BuildErrorResponse("An error occurred while posting the message.");
        }
    }
    #endregion DownloadMessages

    #region DeleteMessages
    /// <summary>
    /// Deletes a message from the queue based on the category.
    /// </summary>
    /// <param name="data">The action post request data.</param>
    /// <returns>An IActionResult indicating the outcome of the operation.</returns>
    [HttpPost]
    [Route("deletemessages")]
    public async Task<IActionResult> DeleteMessages([FromBody] ActionPostRequestDto data)
    {
        // The status starts not OK, and each branch sets it. Deserialization happens per branch,
        // because the Service Bus helpers take the raw payload.
        var status = new ExecutedActionMessage();
        try
        {
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            if (_messageQueueHelper.Compare(data.CategoryName, "ActiveMQ Queue"))
            {
                var messageRequest = JsonSerializer.Deserialize<DeleteMessageRequest>(data.Data!, _caseInsensitiveJsonOptions)
                                     ?? throw new InvalidOperationException("Failed to deserialize the message data.");

                if (!TryGetActiveMqBrokerFromSetting(data.ApplicationName!, out var activeMqBroker, out var activeMqError))
                {
                    return BadRequest(activeMqError);
                }

                // The ActiveMQ branch resolves the broker first, then rejects a null or empty
                // identifier array with 400.
                if (messageRequest.Identifiers is null || messageRequest.Identifiers.Length == 0)
                {
                    return BadRequest(new { Message = "No message identifiers provided for deletion." });
                }

                // Each identifier arrives URL-encoded on its own and is decoded before deletion.
                var decodedIdentifiers = messageRequest.Identifiers
                    .Select(_messageQueueHelper.UrlEncodedToString)
                    .ToList();

                var deleteResult = await _activeMqAdmin.DeleteMessagesAsync(
                    activeMqBroker,
                    data.ResourceName!, decodedIdentifiers,
                    HttpContext.RequestAborted);

                // Any error text from the admin service yields a 500, even if some messages were
                // already deleted.
                if (!string.IsNullOrEmpty(deleteResult.Error))
                {
                    return BuildErrorResponse("Failed to delete all messages. " + deleteResult.Error);
                }

                status.StatusOk = true;
                // Reports both counts. For example, 2 of 3 requested deletions gives "Deleted '2'
                // out of '3' messages".
                status.Message = $"Deleted '{deleteResult.DeletionCount}' out of '{decodedIdentifiers.Count}' messages";
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
            {
                // Queues and topic subscriptions use separate helper methods. Both receive the raw
                // JSON payload and the full Service Bus list.
                status = _serviceBusHelper.ServiceBusQueueDeleteMessages(data.ResourceName!, data.ApplicationName!, data.Data, _agentSettingsModel.Value.Monitoring.ServiceBuses);

                if (!status.StatusOk)
                {
                    return BuildErrorResponse("Failed to delete messages. " + status.Message);
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                status = _serviceBusHelper.ServiceBusTopicSubscriptionDeleteMessages(data.ResourceName!, data.ApplicationName!, data.Data, _agentSettingsModel.Value.Monitoring.ServiceBuses);

                if (!status.StatusOk)
                {
                    return BuildErrorResponse("Failed to delete messages. " + status.Message);
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "MSMQ Private Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ Public Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ System Queue") ||
                     _messageQueueHelper.Compare(data.CategoryName, "MSMQ Journal Queue"))
            {
                var deleteRequest = JsonSerializer.Deserialize<DeleteMessageRequest>(data.Data!, _caseInsensitiveJsonOptions)
                                    ?? throw new InvalidOperationException("Failed to deserialize the MSMQ delete messages data.");

                // The tab sent with the delete request takes part in resolving which view of the
                // queue the identifiers belong to.
                var msmqTarget = _msmqDataService.ResolveQueueTarget(data.ResourceName!, data.CategoryName!, deleteRequest.Tab);

                if (deleteRequest.Identifiers is null || deleteRequest.Identifiers.Length == 0)
                {
                    return BadRequest(new { Message = "No message identifiers provided for deletion." });
                }

                // The transactional flag is read first. If reading the queue properties fails, the
                // failure is logged, the delete still runs, and null is passed for the flag.
                bool? isTransactional = null;
                try
                {
                    var props = await _msmqAdmin.GetQueuePropertiesAsync(
                        data.ApplicationName!, msmqTarget.EffectiveQueueName, msmqTarget.EffectiveCategoryName, HttpContext.RequestAborted);
                    isTransactional = props.IsTransactional;
                }
                catch (Exception propsEx)
                {
                    _logger.LogWarning(propsEx,
                        "Unable to read MSMQ transactional flag for queue '{QueueName}' on '{ComputerName}' before delete; falling back to detection.",
                        msmqTarget.EffectiveQueueName, data.ApplicationName);
                }

                var (success, message) = await _msmqAdmin.DeleteMessagesAsync(
                    data.ApplicationName!,
                    msmqTarget.EffectiveQueueName,
                    msmqTarget.EffectiveCategoryName,
                    deleteRequest.Identifiers,
                    isTransactional,
                    HttpContext.RequestAborted);

                status.StatusOk = success;
                status.Message = message;
            }
            else
            {
                // An unknown category is reported as a failed status inside a 200 response, with
                // no template set.
                status.Message = $"Not implemented. Failed to find Delete operation for the Category: '{data.CategoryName}'.";
                status.StatusOk = false;
            }
        }
        catch (Exception exception)
        {
            status.Message =
                $"There is a problem deleting messages from Resource: '{data.ResourceName}'. Error ID: {Guid.NewGuid()}";
            _logger.LogError(exception, "Error in DeleteMessage");
            return BuildErrorResponse("An error occurred while deleting the message.");
        }

        return Ok(GetApiCollection(status));
    }

   
    /// <summary>
    /// Deletes a message from the queue based on the category.
    /// </summary>
    /// <param name="data">The action post request data.</param>
    /// <returns>An IActionResult indicating the outcome of the operation.</returns>
    [HttpPost]
    [Route("deletemessage")]
    public async Task<IActionResult> DeleteMessage([FromBody] ActionPostRequestDto data)
    {
        var status = new ExecutedActionMessage();
        // There is no try here, so a null payload or invalid JSON propagates out of the action.
        // Deserializing first makes malformed JSON fail before any branch runs, while the helper
        // still gets the raw Data string.
        ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

        var messageToDelete = JsonSerializer.Deserialize<DeleteMessageRequest>(data.Data!, _caseInsensitiveJsonOptions)
                              ?? throw new InvalidOperationException("Failed to deserialize the message data.");

        if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription") ||
            _messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
        {
            // Both Service Bus categories go to the same helper, with CategoryName passed along. A
            // failure becomes a 500 carrying the helper's message.
            status = _serviceBusHelper.ServiceBusTopicSubscriptionDeleteMessage(data.ResourceName!, data.CategoryName, data.ApplicationName!, data.Data, _agentSettingsModel.Value.Monitoring.ServiceBuses);

            if (!status.StatusOk)
            {
                return BuildErrorResponse("Failed to delete messages. " + status.Message);
            }
        }
        else
        {
            status.Message = $"Not implemented. Failed to find Delete operation for category '{data.CategoryName}'.";
            status.StatusOk = false;
        }

        return Ok(GetApiCollection(status));
    }
    #endregion DeleteMessages

    #region RepairMessage
    /// <summary>
    /// Repairs a message from the queue based on the category.
    /// </summary>
    /// <param name="resourceName">The resource name.</param>
    /// <param name="categoryName">The category name.</param>
    /// <param name="applicationName">The application name.</param>
    /// <param name="identifier">The message identifier.</param>
    /// <returns>An IActionResult indicating the outcome of the operation.</returns>
    [HttpGet]
    [Route("RepairMessage")]
    public async Task<IActionResult> RepairMessage(string resourceName, string categoryName, string applicationName, string identifier)
    {
        // These checks run before the try, so a null argument propagates out of the action rather
        // than becoming a 500 response.
        ArgumentNullException.ThrowIfNull(resourceName, nameof(resourceName));
        ArgumentNullException.ThrowIfNull(categoryName, nameof(categoryName));
        ArgumentNullException.ThrowIfNull(applicationName, nameof(applicationName));
        ArgumentNullException.ThrowIfNull(identifier, nameof(identifier));

        try
        {
            // The default collection with one empty item is returned for any category that matches
            // no branch.
            var apiCollection = GetApiCollection();

            if (_messageQueueHelper.Compare(categoryName, "MSMQ Private Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Public Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ System Queue") ||
                _messageQueueHelper.Compare(categoryName, "MSMQ Journal Queue"))
            {
                // The MSMQ identifier is parsed with Newtonsoft into DownloadProperties, and the
                // code tolerates a null result. A null result or an empty identifier list leads to
                // the 400 below.
                var downloadProperties = JsonConvert.DeserializeObject<DownloadProperties>(_messageQueueHelper.UrlEncodedToString(identifier));
                var msmqTarget = _msmqDataService.ResolveQueueTarget(resourceName!, categoryName, downloadProperties?.Tab);

                var messageId = downloadProperties?.Identifiers?.FirstOrDefault();
                if (string.IsNullOrEmpty(messageId))
                {
                    return BadRequest(new { Message = "No message identifier provided." });
                }

                var message = await _msmqAdmin.GetMessageAsync(
                    applicationName!,
                    msmqTarget.EffectiveQueueName,
                    msmqTarget.EffectiveCategoryName,
                    messageId,
                    HttpContext.RequestAborted);

                if (message is null)
                {
                    return NotFound(new { Message = $"Message '{messageId}' not found in queue '{msmqTarget.BaseQueueName}'." });
                }

                var repairViewModel = new Models.ViewModels.RepairMessageViewModel(message);

                // When an encoding is named, the body bytes are decoded with it and re-encoded as
                // UTF-8. For example, if the name resolves to UTF-16 little-endian, the bytes 41
                // 00 decode to "A" and become the single UTF-8 byte 41.
                if (!string.IsNullOrWhiteSpace(downloadProperties?.Encoding))
                {
                    var encoding = EncodingHelper.ResolveEncoding(downloadProperties.Encoding);
                    repairViewModel.Body = Encoding.UTF8.GetBytes(encoding.GetString(repairViewModel.Body));
                }

                apiCollection = GetApiCollection(repairViewModel);
            }
            else if (_messageQueueHelper.Compare(categoryName, "ActiveMQ Queue"))
            {
                // The ActiveMQ identifier is parsed with System.Text.Json into a different type
                // than the MSMQ branch uses. Its inner identifiers are URL-encoded again and are
                // decoded one by one below.
                var messageToRepair = JsonSerializer.Deserialize<MessageToManageProperties>(
                                          _messageQueueHelper.UrlEncodedToString(identifier),
                                          _caseInsensitiveJsonOptions)
                                      ?? throw new InvalidOperationException("Failed to deserialize the identifiers.");

                ArgumentNullException.ThrowIfNull(messageToRepair.Identifiers, nameof(messageToRepair.Identifiers));

                if (!TryGetActiveMqBrokerFromSetting(applicationName, out var activeMqBroker, out var activeMqError))
                {
                    return BadRequest(activeMqError);
                }

                var decodedIdentifier = _messageQueueHelper.UrlEncodedToString(messageToRepair.Identifiers.First());

                // Only the first identifier is looked up. If no message comes back, First throws
                // and the catch reports that the message may already have been consumed.
                var messages = await _activeMqMessageHelper.GetQueueMessages(
                    activeMqBroker,
                    resourceName,
                    decodedIdentifier);

                apiCollection = GetApiCollection(new DataPipelines.ActiveMq.Monitoring.Models.RepairMessageViewModel(messages.First()));
            }
            else if (_messageQueueHelper.Compare(categoryName, "AnypointMQ Queue"))
            {
                return BadRequest(new { Message = $"RepairMessage is not supported for category '{categoryName}'." });
            }
            else if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue") || _messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                ArgumentNullException.ThrowIfNull(applicationName, nameof(applicationName));

                // An Error returned by the helper is read through dynamic for its Message
                // property, so a different shape of error object fails at run time and ends in the
                // catch.
                var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(applicationName, _serviceBusMonitoringConfig);
                if (serviceBusOptionAndManagers is not null && serviceBusOptionAndManagers.Error is not null)
                {
                    return BadRequest(((dynamic)serviceBusOptionAndManagers.Error).Message);
                }

                apiCollection = GetApiCollection(_serviceBusHelper.ServiceBusRepairMessages(resourceName, applicationName, categoryName, identifier, serviceBusOptionAndManagers!));
            }

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in DeleteMessage");
            return BuildErrorResponse("An error occurred while finding the message to repair. It may already have been consumed or deleted. Refresh the list.");
        }
    }

    #endregion RepairMessage

    #region AI Diagnostics Specific
    protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // resourceName and applicationName are not used. The view model comes from the injected
        // diagnostics result and the settings captured at construction.
        var viewmodel = await _aiDiagnosticsHelper.GetAiDiagnosticsDetailsViewModelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel);
        return viewmodel;
    }

    /// <summary>
    /// The standard success envelope: exactly one item (an empty object when data is null), Href
    /// set to the full request URL including the query, and the assembly's file version.
    /// </summary>
    private ApiCollectionDto GetApiCollection(object? data = null)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto { Data = data ?? new { } }
                ],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ??
                                                         Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
            }
        };
    }

    #endregion AI Diagnostics Specific

    #region Service Bus Custom Topic Subscription or Queue View Models

    protected override Task<object> GetServiceBusQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        // true asks the helper for the editable form, and the details override further down passes
        // false. Only this override turns a null model into an Error object.
        var viewModel = _serviceBusHelper.GetServiceBusQueueViewModel(resourceName, applicationName, true, _serviceBusMonitoringConfig);
        if (viewModel is null)
        {
            return Task.FromResult<object>(new { Error = "Internal server error occurred while processing the request." });
        }

        return Task.FromResult<object>(viewModel);
    }

    protected override Task<object> GetServiceBusTopicSubscriptionEditViewModelAsync(string resourceName, string applicationName)
    {
        // Edit and details for subscriptions differ only in the boolean, and both pass the
        // helper's result through as it is.
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionViewModel(resourceName, applicationName, true, _serviceBusMonitoringConfig);

        return Task.FromResult<object>(viewModel);
    }

    protected override Task<object> GetServiceBusTopicSubscriptionDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var viewmodel = _serviceBusHelper.GetServiceBusTopicSubscriptionViewModel(resourceName, applicationName, false, _serviceBusMonitoringConfig);

        return Task.FromResult<object>(viewmodel);
    }

    protected override Task<object> GetServiceBusTopicEditViewModelAsync(string resourceName, string applicationName)
    {
        // Topics use EditServiceBusTopic for both the edit view (true here) and the details view
        // (false below).
        var viewmodel = _serviceBusHelper.EditServiceBusTopic(resourceName, applicationName, true, _serviceBusMonitoringConfig);

        return Task.FromResult<object>(viewmodel);
    }

    protected override Task<object> GetServiceBusTopicDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var viewmodel = _serviceBusHelper.EditServiceBusTopic(resourceName, applicationName, false, _serviceBusMonitoringConfig);

        return Task.FromResult<object>(viewmodel);
    }

    protected override Task<object> GetServiceBusQueueDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var viewmodel = _serviceBusHelper.GetServiceBusQueueViewModel(resourceName, applicationName, false, _serviceBusMonitoringConfig);

        return Task.FromResult<object>(viewmodel);
    }

    [HttpPost]
    [Route("enable")]
    public Task<ApiCollectionDto> Enable([FromBody] ActionPostRequestDto data)
    {
        var apiCollection = new ApiCollectionDto();

        // The helper's object result is cast to ExecutedActionMessage. It receives the current
        // settings model, and this action does not save it itself. The response always has status
        // 200, with no Href or Version.
        var status = (ExecutedActionMessage)_serviceBusHelper.EnableDisable(data.ResourceName, data.CategoryName, data.ApplicationName, _agentSettingsModel.Value, true);

        apiCollection.Collection = new CollectionDto
        {
            Items =
            [
                new ItemDto { Data = status }
            ]
        };

        if (status.StatusOk)
        {
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);
        }
        else
        {
            apiCollection.Collection.Template = GetTemplates(["Exception"]);
        }

        return Task.FromResult(apiCollection);
    }

    [HttpPost]
    [Route("disable")]
    public Task<ApiCollectionDto> Disable([FromBody] ActionPostRequestDto data)
    {
        var apiCollection = new ApiCollectionDto();

        // Same as Enable, with false passed to the helper.
        var status = (ExecutedActionMessage)_serviceBusHelper.EnableDisable(data.ResourceName, data.CategoryName, data.ApplicationName, _agentSettingsModel.Value, false);

        apiCollection.Collection = new CollectionDto
        {
            Items =
            [
                new ItemDto { Data = status }
            ]
        };

        if (status.StatusOk)
        {
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);
        }
        else
        {
            apiCollection.Collection.Template = GetTemplates(["Exception"]);
        }

        return Task.FromResult(apiCollection);
    }

    /// <summary>
    /// Sets the IgnoreDateTimeUtc property for Service Bus Queue or Topic Subscription resources.
    /// </summary>
    /// <param name="data">The action post request data containing resource and category information.</param>
    /// <returns>An IActionResult indicating success or failure.</returns>
    [HttpPost]
    [Route("setignoredatetime")]
    public async Task<IActionResult> SetIgnoreDatetime([FromBody] ActionPostRequestDto data, [FromServices] SaveProtectedSettingsToFileService saveProtectedSettingsService)
    {
        try
        {
            ValidateRequestDataParameters(data);

            // Parse the JSON data to extract the ignoreDateTimeUtc field from object
            Dictionary<string, string> requestData;
            // A blank payload leaves the dictionary empty, which means "now" and no threshold
            // fields. A non-string JSON value such as a number makes deserialization throw, which
            // ends in the 500 below.
            if (!string.IsNullOrWhiteSpace(data.Data))
            {
                requestData = JsonSerializer.Deserialize<Dictionary<string, string>>(data.Data, _caseInsensitiveJsonOptions)
                              ?? new Dictionary<string, string>();
            }
            else
            {
                requestData = new Dictionary<string, string>();
            }

            DateTime? ignoreDateTimeUtc = null;

            // Parse and validate the ignoreDateTimeUtc if provided
            if (requestData.TryGetValue("ignoreDateTimeUtc", out var ignoreDateTimeStr) && !string.IsNullOrWhiteSpace(ignoreDateTimeStr) && DateTimeOffset.TryParse(ignoreDateTimeStr, out var parsedDateTimeOffset))
            {
                ignoreDateTimeUtc = parsedDateTimeOffset.UtcDateTime;
            }

            // Default to "now" if not provided
            ignoreDateTimeUtc ??= _timeProvider.GetUtcNow().UtcDateTime;

            // OnlyIgnoreDateTimeUtcSet is true only when the payload carries no threshold fields.
            var thresholdKeys = new[] { "warningLimit", "errorLimit", "warningTimeSpan", "errorTimeSpan", "warningQuota", "errorQuota" };
            // Threshold keys are matched without regard to case. For example,
            // {"ignoreDateTimeUtc":"…","errorLimit":"5"} sets touchIgnoreDateTime to false, while
            // a payload with only the date sets it to true.
            var hasThresholdFields = requestData.Keys.Any(k => thresholdKeys.Contains(k, StringComparer.OrdinalIgnoreCase));
            var touchIgnoreDateTime = !hasThresholdFields;

            var status = new ExecutedActionMessage();

            var freshSettings = _agentSettingsModel.Value;
            // intervalInSeconds stays 0 only on paths that return early. Otherwise it is the
            // option's interval or, when that is null, the agent-wide monitoring interval.
            var intervalInSeconds = 0;

            if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
            {
                var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(data.ApplicationName, freshSettings.Monitoring.ServiceBuses);
                if (serviceBusOptionAndManagers is null || serviceBusOptionAndManagers.Error is not null)
                {
                    return BadRequest(serviceBusOptionAndManagers?.Error ?? new { Message = "Could not locate ServiceBus option" });
                }

                var serviceBusOption = serviceBusOptionAndManagers.ServiceBusOption;
                var namespaceName = serviceBusOptionAndManagers.NamespaceName;

                var configuredInterval = serviceBusOption.IntervalInSeconds;
                intervalInSeconds = configuredInterval ?? freshSettings.Monitoring.IntervalInSeconds;

                // The queue entry is matched on queue name and namespace. An existing entry gets
                // the new values, and a missing one is created with an empty description and
                // EvaluationType.None.
                var queue = serviceBusOption.SpecificQueues.FirstOrDefault(q =>
                    _messageQueueHelper.Compare(q.QueueName, data.ResourceName) &&
                    _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

                if (queue is not null)
                {
                    queue.IgnoreDateTimeUtc = ignoreDateTimeUtc;
                    queue.OnlyIgnoreDateTimeUtcSet = touchIgnoreDateTime;
                }
                else
                {
                    var newSpecificQueue = new SpecificQueue
                    {
                        QueueName = data.ResourceName,
                        ServiceBusName = namespaceName,
                        Description = string.Empty,
                        EvaluationType = EvaluationType.None
                    };
                    newSpecificQueue.IgnoreDateTimeUtc = ignoreDateTimeUtc;
                    newSpecificQueue.OnlyIgnoreDateTimeUtcSet = touchIgnoreDateTime;
                    serviceBusOption.SpecificQueues.Add(newSpecificQueue);
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(data.ApplicationName, freshSettings.Monitoring.ServiceBuses);
                if (serviceBusOptionAndManagers is null || serviceBusOptionAndManagers.Error is not null)
                {
                    return BadRequest(serviceBusOptionAndManagers?.Error ?? new { Message = "Could not locate ServiceBus option" });
                }

                var serviceBusOption = serviceBusOptionAndManagers.ServiceBusOption;
                var namespaceName = serviceBusOptionAndManagers.NamespaceName;

                var configuredInterval = serviceBusOption.IntervalInSeconds;
                intervalInSeconds = configuredInterval ?? freshSettings.Monitoring.IntervalInSeconds; // fallback to agent default if not configured at option level

                // The resource name is split into topic and subscription names. If both entries
                // exist, the subscription is updated. If only the topic exists, a subscription is
                // added to it. If neither exists, a new topic is created holding just the new
                // subscription.
                _serviceBusHelper.GetTopicSubscriptionPathName(data.ResourceName!, out var topicName, out var topicSubscriptionName);

                var specificTopic = serviceBusOption.SpecificTopics.FirstOrDefault(t =>
                    _messageQueueHelper.Compare(t.TopicName, topicName) &&
                    _messageQueueHelper.Compare(t.ServiceBusName, namespaceName));

                if (specificTopic is not null)
                {
                    var specificSubscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(s =>
                        _messageQueueHelper.Compare(s.SubscriptionName, topicSubscriptionName) &&
                        _messageQueueHelper.Compare(s.TopicName, topicName));

                    if (specificSubscription is not null)
                    {
                        specificSubscription.IgnoreDateTimeUtc = ignoreDateTimeUtc;
                        specificSubscription.OnlyIgnoreDateTimeUtcSet = touchIgnoreDateTime;
                    }
                    else
                    {
                        var newSpecificSubscription = new SpecificTopicSubscription
                        {
                            ServiceBusName = namespaceName,
                            TopicName = topicName,
                            SubscriptionName = topicSubscriptionName,
                            Description = string.Empty,
                            EvaluationType = EvaluationType.None
                        };
                        newSpecificSubscription.IgnoreDateTimeUtc = ignoreDateTimeUtc;
                        newSpecificSubscription.OnlyIgnoreDateTimeUtcSet = touchIgnoreDateTime;
                        specificTopic.SpecificTopicSubscriptions.Add(newSpecificSubscription);
                    }
                }
                else
                {
                    var newSpecificSubscription = new SpecificTopicSubscription
                    {
                        ServiceBusName = namespaceName,
                        TopicName = topicName,
                        SubscriptionName = topicSubscriptionName,
                        Description = string.Empty,
                        EvaluationType = EvaluationType.None
                    };
                    newSpecificSubscription.IgnoreDateTimeUtc = ignoreDateTimeUtc;
                    newSpecificSubscription.OnlyIgnoreDateTimeUtcSet = touchIgnoreDateTime;

                    var newSpecificTopic = new SpecificTopic
                    {
                        TopicName = topicName,
                        ServiceBusName = namespaceName,
                        Description = string.Empty,
                        EvaluationType = EvaluationType.None,
                        SpecificTopicSubscriptions = new List<SpecificTopicSubscription> { newSpecificSubscription }
                    };

                    // Add the new topic to the topics and save the settings
                    serviceBusOption.SpecificTopics.Add(newSpecificTopic);
                }
            }
            else
            {
                return BadRequest(new { Message = "Category not supported for this action" });
            }

            // Every change above was made on objects reachable from freshSettings, so saving that
            // one instance persists them.
            await saveProtectedSettingsService.SaveAsync(freshSettings).ConfigureAwait(false);

            // Converts the interval into readable text for the message. For example, 300 seconds
            // gives whatever ToReadableString produces for five minutes.
            var intervalAsReadableString = TimeSpan.FromSeconds(intervalInSeconds).ToReadableString();

            status.StatusOk = true;
            // The user-facing confirmation shows the acknowledged time in the "u" format, which is
            // in UTC.
            status.Message = $"Dead-letter messages up until {(ignoreDateTimeUtc.HasValue ? ignoreDateTimeUtc.Value.ToString("u") : "null")} (UTC) acknowledged. " +
                             $"The resource status will change to Warning instead of Error. New dead-letter messages will trigger an Error. " +
                             $"Changes take effect within circa {intervalAsReadableString}.";

            var apiCollection = GetApiCollection(status);
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in SetIgnoreDatetime");
            return BuildErrorResponse("An error occurred while setting IgnoreDateTimeUtc.");
        }
    }
    #endregion Service Bus Custom Topic Subscription or Queue View Models

    #region Service Bus Monitored Resource Group View Models
    protected override Task<object> GetServiceBusDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // When the option is found without error, the details view model is built. Otherwise the
        // helper's Error object, or a fallback Message object, is returned as the data.
        var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(applicationName, _serviceBusMonitoringConfig);
        if (serviceBusOptionAndManagers is not null && serviceBusOptionAndManagers.Error is null)
        {
            var viewmodel = _serviceBusHelper.ServiceBusDetails(serviceBusOptionAndManagers.ServiceBusOption, applicationName);

            return Task.FromResult<object>(viewmodel);
        }

        return Task.FromResult<object>((object?)serviceBusOptionAndManagers?.Error ?? new { Message = "Could not locate ServiceBus option" });
    }

    protected override Task<object> GetAzureSubscriptionDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // resourceName is matched against the Name of an enabled Service Bus option. Here and in
        // every later use in this controller, LoadAzureConnectionManagerAndSubscriptionManager is
        // called before GetSubscriptions and SubscriptionsManager on the same helper instance.
        var sbOption = _serviceBusMonitoringConfig.FirstOrDefault(x => x.Enabled && _messageQueueHelper.Compare(x.Name, resourceName));

        if (sbOption is not null)
        {
            _serviceBusHelper.LoadAzureConnectionManagerAndSubscriptionManager(sbOption);

            var subscriptions = _serviceBusHelper.GetSubscriptions();

            var subscription = subscriptions.FirstOrDefault(t => t.SubscriptionId == sbOption.SubscriptionId);

            if (subscription is not null)
            {
                var resourceGroups = _serviceBusHelper.SubscriptionsManager.GetResourceGroups(subscription.SubscriptionId);

                var viewmodel = _serviceBusHelper.CreateMonitoredResourceGroupsDetails(sbOption, subscription, resourceGroups);

                return Task.FromResult<object>(viewmodel);
            }
            // If no subscription has the option's SubscriptionId, or no enabled option matches,
            // the method returns null rather than an Error object.
            return Task.FromResult<object>(null);
        }

        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// Saves the monitored resource groups.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="saveProtectedSettingsService">The save protected settings to file service.</param>
    [HttpPost]
    [Route("savemonitoredresourcegroups")]
    public async Task<IActionResult> SaveMonitoredResourceGroups([FromBody] ActionPostRequestDto data, [FromServices] SaveProtectedSettingsToFileService saveProtectedSettingsService)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data?.ResourceName, "data.ResourceName");
            ArgumentNullException.ThrowIfNull(data?.Data, "data.Data");

            // Malformed JSON throws and a null result is turned into an exception. Both end in the
            // catch as a 500 that includes the exception text.
            var monitoredResourceGroups = JsonSerializer.Deserialize<MonitoredResourceGroups>(data.Data, _caseInsensitiveJsonOptions)
                                          ?? throw new InvalidOperationException("Deserialized failed for MonitoredResourceGroups");

            // An empty or missing list of resource group names is rejected with 400, because at
            // least one group must stay monitored.
            if (monitoredResourceGroups is not null && monitoredResourceGroups.ResourceGroupNames is not null && monitoredResourceGroups.ResourceGroupNames.Count > 0)
            {
                var agentSettingModel = _agentSettingsModel.Value;

                // The option is found by SubscriptionId. If none matches, nothing is saved and the
                // response is still 200 OK.
                var serviceBusOption = agentSettingModel.Monitoring.ServiceBuses.FirstOrDefault(s => _messageQueueHelper.Compare(s.SubscriptionId, monitoredResourceGroups.SubscriptionId));

                if (serviceBusOption is not null)
                {
                    // Every group is disabled first, then only the listed names are enabled or
                    // added. For example, with A, B and C enabled and a request for [B, D], A and
                    // C become disabled, B stays enabled and D is added as enabled.
                    serviceBusOption.ResourceGroups.ForEach(s => { s.Enabled = false; });

                    foreach (var item in monitoredResourceGroups.ResourceGroupNames)
                    {
                        var existingResourceGroup = serviceBusOption.ResourceGroups.FirstOrDefault(r => _messageQueueHelper.Compare(r.Name, item));

                        if (existingResourceGroup is null)
                        {
                            serviceBusOption.ResourceGroups.Add(new ResourceGroupSettings { Enabled = true, Name = item });
                        }
                        else
                        {
                            existingResourceGroup.Enabled = true;
                        }
                    }

                    await saveProtectedSettingsService.SaveAsync(agentSettingModel);
                }
            }
            else
            {
                return BadRequest(new { Title = "Bad Settings", Message = "At least one active resource group must be included in the monitoring configuration." });
            }

            var apiCollection = GetApiCollection();

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            return BuildErrorResponse($"An error occurred while saving the '{data.CategoryName}' configuration for '{data.ResourceName}'.\r\n{ex.Message}");
        }
    }

    protected override Task<object> GetResourceGroupDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Takes the first resource group, across enabled options in configured order, whose name
        // matches resourceName, together with its owning option and description.
        var tuple = _serviceBusMonitoringConfig
                        .Where(opt => opt.Enabled)
                        .SelectMany(opt =>
                            opt.ResourceGroups
                                .Where(rg => _messageQueueHelper.Compare(rg.Name, resourceName))
                                .Select(rg => new
                                {
                                    sbOption = opt,
                                    ResourceGroupName = rg.Name,
                                    ResourceGroupDescription = rg.Description
                                }))
                        .FirstOrDefault();

        if (tuple is not null && tuple.sbOption is not null)
        {
            _serviceBusHelper.LoadAzureConnectionManagerAndSubscriptionManager(tuple.sbOption);

            var subscriptions = _serviceBusHelper.GetSubscriptions();

            // The subscription is matched by exact DisplayName equality against applicationName.
            // If it or the resource group is missing, the null-propagated fields below are simply
            // null.
            var subscription = subscriptions.FirstOrDefault(t => t.DisplayName == applicationName);

            var resourceGroup = _serviceBusHelper.SubscriptionsManager.GetResourceGroup(subscription?.SubscriptionId, tuple.ResourceGroupName);

            var viewmodel = new
            {
                Name = resourceName,
                DetailsUrl = _serviceBusHelper.LinkToAzurePortalResourceGroup(tuple.sbOption.SubscriptionId, resourceName),
                tuple.sbOption.TenantId,
                Location = _serviceBusHelper.GetLocationDisplayName(tuple.sbOption, resourceGroup?.Location),
                CreatedTimeString = resourceGroup?.CreatedTime.ToString("u"),
                CreatedTime = resourceGroup?.CreatedTime.ToString(),
                ModifiedTimeString = resourceGroup?.ChangedTime.ToString("u"),
                ModifiedTime = resourceGroup?.ChangedTime.ToString(),
                Tags = _serviceBusHelper.GetTags2(resourceGroup?.Tags),
                SubscriptionName = subscription?.DisplayName,
                tuple.sbOption.SubscriptionId,
                tuple.ResourceGroupDescription
            };

            return Task.FromResult<object>(viewmodel);
        }

        return Task.FromResult<object>(null);
    }

    [HttpPost]
    [Route("savesbresourcegroupconfiguration")]
    public async Task<IActionResult> SaveSbResourceGroupConfiguration([FromBody] ActionPostRequestDto data, [FromServices] SaveProtectedSettingsToFileService saveProtectedSettingsService)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data?.ResourceName, "data.ResourceName");
            ArgumentNullException.ThrowIfNull(data?.Data, "data.Data");

            var agentSettingsModel = _agentSettingsModel.Value;
            // The subscription name is derived from ApplicationName, while the resource group is
            // found by ResourceName among enabled options.
            var subscriptionName = _serviceBusHelper.GetSubscriptionNameFromApplicationName(data.ApplicationName);

            var tuple = agentSettingsModel.Monitoring.ServiceBuses
                            .Where(opt => opt.Enabled)
                            .SelectMany(opt =>
                                opt.ResourceGroups
                                    .Where(rg => _messageQueueHelper.Compare(rg.Name, data.ResourceName))
                                    .Select(rg => new
                                    {
                                        sbOption = opt,
                                        ResourceGroup = rg,
                                    }))
                            .FirstOrDefault();

            if (tuple is not null && tuple.sbOption is not null && tuple.ResourceGroup is not null)
            {
                _serviceBusHelper.LoadAzureConnectionManagerAndSubscriptionManager(tuple.sbOption);

                var subscriptions = _serviceBusHelper.GetSubscriptions();

                var subscription = subscriptions.FirstOrDefault(t => t.DisplayName == subscriptionName);

                if (subscription is not null)
                {
                    // Only the Description from the payload is stored on the resource group. A
                    // null deserialization result throws, which ends in the 500 from the catch.
                    tuple.ResourceGroup.Description = JsonSerializer.Deserialize<ResourceGroupData>(data.Data, _caseInsensitiveJsonOptions).Description;

                    await saveProtectedSettingsService.SaveAsync(agentSettingsModel);

                    var apiCollection = GetApiCollection();

                    return Ok(apiCollection);
                }

                return NotFound(new { Title = "Not found", Message = $"Failed to match the Resource Group from the Resource Name: '{data.ResourceName}'." });
            }

            return NotFound(new { Title = "Not found", Message = $"Failed to match the Subscription: '{subscriptionName}', from the Application Name: '{data.ApplicationName}'." });
        }
        catch (Exception ex)
        {
            return BuildErrorResponse($"An error occurred while saving the '{data.CategoryName}' configuration for '{data.ResourceName}'.\r\n{ex.Message}");
        }
    }
    #endregion Service Bus Monitored Resource Group View Models

    #region Service Bus For each Queue or Scubscription, ListMessages/Purge Messages/DeadLetter view model's

    protected override Task<object> GetServiceBusTopicSubscriptionListMessagesViewModelAsync(
        string resourceName,
        string applicationName,
        ServiceBusPaginationParameters servicebuspaginationparameters)
    {
        _serviceBusHelper.GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

        // A page size below 25 is raised to 25 only when StartPeekFrom is set and at most 0. For
        // example, 10 items with StartPeekFrom 0 gives 25, while 10 with StartPeekFrom 5 stays 10.
        // A null NumberOfItems fails the lifted comparison and later defaults to 25.
        int? numberOfItems =
            servicebuspaginationparameters.NumberOfItems < 25 &&
            servicebuspaginationparameters.StartPeekFrom is not null and <= 0
                ? 25
                : servicebuspaginationparameters.NumberOfItems;

        // Missing values default to an empty tab, page 1 and a peek start of 1.
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionListMessagesViewModel(
            topicName,
            topicSubscriptionName,
            applicationName,
            servicebuspaginationparameters.Tab ?? string.Empty,
            servicebuspaginationparameters.Page ?? 1,
            numberOfItems ?? 25,
            servicebuspaginationparameters.StartPeekFrom ?? 1,
            _agentSettingsModel.Value.Monitoring.ServiceBuses);

        if (viewModel is not null)
        {
            return Task.FromResult<object>(viewModel);
        }

        return Task.FromResult<object>(null);
    }

    /// <summary>
    /// Resubmits the messages.
    /// </summary>
    [HttpPost]
    [Route("resubmit")]
    public async Task<IActionResult> Resubmit([FromBody] ActionPostRequestDto data)
    {
        // These checks run before the try, so missing fields propagate out of the action instead
        // of reaching the error response.
        ValidateRequestDataParameters(data);
        ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

        var status = new ExecutedActionMessage { StatusOk = true };

        // Declared outside the try so the catch can name the identifiers that were being
        // resubmitted.
        var identifiersForLogging = string.Empty;
        try
        {
            var resourceName = data.ResourceName;
            var categoryName = data.CategoryName;
            var applicationName = data.ApplicationName;

            if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue") || _messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(applicationName, _serviceBusMonitoringConfig);
                if (serviceBusOptionAndManagers is null || serviceBusOptionAndManagers.Error is not null)
                {
                    return BadRequest(new { Message = $"Could not locate ServiceBus options for application '{applicationName}'." });
                }

                var resourceGroup = serviceBusOptionAndManagers.ResourceGroup;
                var namespaceName = serviceBusOptionAndManagers.NamespaceName;
                var sbOption = serviceBusOptionAndManagers.ServiceBusOption;

                var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data.Data);

                if (resubmitOptions == null)
                {
                    return BadRequest(new { Message = $"There is a problem deserializing the Resubmit options for entity: '{resourceName}'." });
                }

                List<long> identifiers;
                // Identifiers come in two shapes: a flat list, or groups per session. For example,
                // groups [1,2] and [3] flatten to [1,2,3] and are logged as "1, 2, 3".
                if (resubmitOptions.WithSessionIdentifiers is null)
                {
                    identifiersForLogging = string.Join(", ", resubmitOptions.Identifiers.Select(x => x.ToString()));
                    identifiers = resubmitOptions.Identifiers;
                }
                else
                {
                    identifiersForLogging = string.Join(", ", resubmitOptions.WithSessionIdentifiers.Select(x => string.Join(", ", x.Identifiers)));
                    identifiers = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers).ToList();
                }

                status.Message = $"Resubmit messages '{identifiersForLogging}'";

                if (!string.IsNullOrEmpty(resubmitOptions.DeadLetterSource))
                {
                    // A non-empty DeadLetterSource hands the whole resubmit to the helper, and its
                    // return value replaces resourceName.
                    resourceName = _serviceBusHelper.ResubmitMessageToDeadLetteredSource(resourceName, categoryName, resourceGroup, namespaceName, sbOption, resubmitOptions);

                    status.Message += " (DeadLetterSource logic not implemented here)";
                }
                else
                {
                    if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue"))
                    {
                        // Messages are received from the sub-queue picked by the tab, sent back to
                        // the queue as one batch, and only then optionally deleted. If the send
                        // throws, the delete does not run.
                        var tuple = _serviceBusHelper.GetServiceBusReceivedMessagesFromEntity(
                             sbOption,
                             resourceGroup,
                             namespaceName,
                             resourceName!,
                             null,
                             _serviceBusHelper.GetQueueTypeFromTabName(resubmitOptions.Tab),
                             identifiers);

                        // GetAwaiter().GetResult() waits synchronously and rethrows the original
                        // exception unwrapped into the catch below.
                        _serviceBusHelper.SendBatchAsyncToEntityAsync(sbOption, namespaceName, resourceName, tuple.Item1, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            _serviceBusHelper.DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName, null);
                        }
                    }
                    else if (_messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
                    { 
                        _serviceBusHelper.GetTopicSubscriptionPathName(resourceName!, out var topicName, out var topicSubscriptionName);

                        // resubmit messages to topic subscription
                        var tuple = _serviceBusHelper.GetServiceBusReceivedMessagesFromEntity(
                            sbOption,
                            resourceGroup,
                            namespaceName,
                            topicName,
                            topicSubscriptionName,
                            _serviceBusHelper.GetQueueTypeFromTabName(resubmitOptions.Tab),
                            identifiers);

                        // Resubmitted subscription messages are sent to the topic, because Service
                        // Bus sends go to topics. Every subscription whose filter matches receives
                        // them, not only the one they came from.
                        _serviceBusHelper.SendBatchAsyncToEntityAsync(sbOption, namespaceName, topicName!, tuple.Item1, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            _serviceBusHelper.DeleteMessages(sbOption, resubmitOptions, namespaceName, topicName, topicSubscriptionName);
                        }
                    }
                }
            }
            else
            {
                status.Message = $"Not implemented. Failed to find Resubmit operation for category '{categoryName}'.";
                status.StatusOk = false;
            }
        }
        catch (Exception ex)
        {
            // The error text includes the entity and identifiers. It is logged and returned as a
            // 500, so the status object set here is not the response.
            var errorMessage = $"There is a problem resubmitting one or more messages to the entity: '{data?.ResourceName}'. Identifiers: '{identifiersForLogging}'. Error: {ex.Message}";
            _logger.LogError(ex, errorMessage);

            status.Message = errorMessage;
            status.StatusOk = false;

            return BuildErrorResponse(errorMessage);
        }

        return Ok(GetApiCollection(status));
    }

    /// <summary>
    /// Purges the specified queue or subscription either the
    /// Deadletter or Custom queue.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    [HttpPost]
    [Route("purge")]
    public async Task<IActionResult> Purge([FromBody] ActionPostRequestDto data)
    {
        ValidateRequestDataParameters(data);

        var numberOfPurged = string.Empty;

        // Fixed label used only in the messages below.
        var categoryToPurge = "Queue";

        var status = new ExecutedActionMessage { StatusOk = true };
        // The option is located before the try. A lookup failure returns 400 with whatever Error
        // object the helper provided.
        var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(data.ApplicationName, _serviceBusMonitoringConfig);
        if (serviceBusOptionAndManagers is null || serviceBusOptionAndManagers.Error is not null)
        {
            return BadRequest(serviceBusOptionAndManagers?.Error);
        }

        ServiceBusReceiver? receiver = null;
        var sbOption = serviceBusOptionAndManagers.ServiceBusOption;

        try
        {
            if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
            {
                // The queue branch takes the namespace from the application name, while the
                // subscription branch uses the NamespaceName from the locate result.
                _serviceBusHelper.GetNamesFromApplication(data.ApplicationName, out _, out _, out var namespaceName);

                // Session-enabled entities cannot be drained by a plain receiver, so
                // RequiresSession picks between purging all sessions and purging through one
                // receiver on the active queue.
                var currentQueue = _serviceBusHelper.GetQueueAsync(sbOption, namespaceName, data.ResourceName).GetAwaiter().GetResult();

                // Does Sessions?
                if (currentQueue.Value.RequiresSession)
                {
                    var numberMessages = _serviceBusHelper.PurgeAllSessions(sbOption, namespaceName, data.ResourceName, null).GetAwaiter().GetResult();

                    // A count of 0 produces a note instead of a count, for example "Purged 12
                    // messages" versus the "none to purge" note.
                    if (numberMessages == 0)
                    {
                        numberOfPurged = "NOTE: The operation did not remove any messages because there were none to purge";
                    }
                    else
                    {
                        numberOfPurged = $"Purged {numberMessages} messages";
                    }
                }
                else
                {
                    // Create receiver on main queue
                    receiver = _serviceBusHelper.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, data.ResourceName, null, 500);

                    var numberMessages = _serviceBusHelper.Purge(receiver).GetAwaiter().GetResult();

                    if (numberMessages == 0)
                    {
                        numberOfPurged = "NOTE: The operation did not remove any messages because there were none to purge";
                    }
                    else
                    {
                        numberOfPurged = $"Purged {numberMessages} messages";
                    }
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                var namespaceName = serviceBusOptionAndManagers.NamespaceName;

                _serviceBusHelper.GetTopicSubscriptionPathName(data.ResourceName!, out var topicName, out var subscriptionName);

                // The topic properties are needed to fetch the subscription's properties, which
                // tell whether the subscription requires sessions.
                var serviceBusAdminClient = _serviceBusHelper.CreateServiceBusAdminClient(sbOption, namespaceName);

                var topicProperties = await _serviceBusHelper.GetTopicAsync(serviceBusAdminClient, topicName);

                var subscriptionManagedData = await _serviceBusHelper.GetTopicSubscriptionAsync(sbOption, namespaceName, topicProperties, subscriptionName, false);

                var numberMessages = 0L;

                if (subscriptionManagedData.RequiresSession)
                {
                    var numberOfMessagesDeletedFromSession = await _serviceBusHelper.PurgeAllSessions(sbOption, namespaceName, topicName, subscriptionName);

                    numberMessages = numberOfMessagesDeletedFromSession;
                }
                else
                {
                    receiver = _serviceBusHelper.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, topicName, subscriptionName, 500);

                    var numberOfMessagesDeleted = await _serviceBusHelper.Purge(receiver);

                    numberMessages = numberOfMessagesDeleted;
                }

                if (numberMessages == 0)
                {
                    numberOfPurged = "NOTE: The operation did not remove any messages because there were none to purge";
                }
                else
                {
                    numberOfPurged = $"Purged {numberMessages} messages";
                }
            }
            else
            {
                // Other categories throw, and the catch turns that into a failed status with the
                // Exception template, still returned with HTTP 200.
                throw new NotImplementedException($"{categoryToPurge} Category is not implemented: '{data.CategoryName}'");
            }

            status.Message = $"Operation completed for {categoryToPurge}: '{data.ResourceName}'. {numberOfPurged}";
        }
        catch (Exception exception)
        {
            status.Message = $"Action failed for resource '{data.ResourceName}'.\r\n{exception.Message}";
            status.StatusOk = false;
        }
        finally
        {
            // The receiver is disposed whichever branch created it, including after a failure. The
            // session path never creates one.
            if (receiver is not null)
            {
                await receiver.DisposeAsync();
            }
        }

        var apiCollection = GetApiCollection(status);
        if (status.StatusOk)
        {
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);
        }
        else
        {
            apiCollection.Collection.Template = GetTemplates(["Exception"]);
        }

        return Ok(apiCollection);
    }


    /// <summary>
    /// Purges the specified queue or subscription either the
    /// Deadletter or Custom queue.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    [HttpPost]
    [Route("purgedeadletter")]
    public async Task<IActionResult> PurgeDeadLetter([FromBody] ActionPostRequestDto data)
    {
        ValidateRequestDataParameters(data);

        var status = new ExecutedActionMessage { StatusOk = true };
        // The option is located up front but validated inside each branch. An unsupported category
        // throws before the option is checked.
        var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(data.ApplicationName, _serviceBusMonitoringConfig);
        var sbOption = serviceBusOptionAndManagers?.ServiceBusOption;
        var namespaceName = serviceBusOptionAndManagers?.NamespaceName;
        ServiceBusReceiver? receiver = null;

        try
        {
            var numberOfPurged = 0L;

            if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Queue"))
            {
                if (serviceBusOptionAndManagers is not null && serviceBusOptionAndManagers.Error is null)
                {
                    // Create receiver on the sub-queue for dead-letter
                    receiver = _serviceBusHelper.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, data.ResourceName, null, 500);

                    var numberMessages = await _serviceBusHelper.Purge(receiver);

                    numberOfPurged = numberMessages;
                }
                else
                {
                    return BadRequest(serviceBusOptionAndManagers?.Error);
                }
            }
            else if (_messageQueueHelper.Compare(data.CategoryName, "Service Bus Topic Subscription"))
            {
                if (serviceBusOptionAndManagers is not null && serviceBusOptionAndManagers.Error is null)
                {
                    _serviceBusHelper.GetTopicSubscriptionPathName(data.ResourceName!, out var topicName, out var subscriptionName);

                    // Create receiver on the sub-queue for dead-letter
                    receiver = _serviceBusHelper.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, topicName, subscriptionName, 500);

                    var numberMessages = await _serviceBusHelper.Purge(receiver);
                    numberOfPurged = numberMessages;
                }
                else
                {
                    return BadRequest(serviceBusOptionAndManagers?.Error);
                }
            }
            else
            {
                throw new NotImplementedException($"Queue Category is not implemented: '{data.CategoryName}'");
            }

            // A non-zero count reports how many messages were purged, and 0 produces the "found no
            // messages" note.
            if (numberOfPurged != 0)
            {
                status.Message = $"The system successfully purged the dead-letter sub-queue {data.CategoryName} a total of {numberOfPurged} messages from entity: '{data.ResourceName}'.";
            }
            else
            {
                status.Message = $"NOTE: The operation found no messages in the dead-letter sub-queue {data.CategoryName} to purge, so it did not remove any. Entity '{data.ResourceName}' is empty at the moment";
            }

            status.StatusOk = true;
        }
        catch (Exception exception)
        {
            status.Message = $"Action failed for resource '{data.ResourceName}'.\r\n{exception.Message}";
            status.StatusOk = false;
        }
        finally
        {
            if (receiver is not null)
            {
                await receiver.DisposeAsync();
            }
        }

        var apiCollection = GetApiCollection(status);
        if (status.StatusOk)
        {
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);
        }
        else
        {
            apiCollection.Collection.Template = GetTemplates(["Exception"]);
        }

        return Ok(apiCollection);
    }

    protected override Task<object> GetServiceBusTopicSubscriptionListMessagesDeadLetterViewModelAsync(string resourceName, string applicationName)
    {
        _serviceBusHelper.GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

        // The dead-letter list always shows page 1 with 25 items starting from peek position 1,
        // regardless of the request.
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionListMessagesViewModel(topicName, topicSubscriptionName, applicationName, ServiceBusResourceMessageType.DeadLetter.ToString(), 1, 25, 1, _agentSettingsModel.Value.Monitoring.ServiceBuses);

        if (viewModel is not null)
        {
            return Task.FromResult<object>(viewModel);
        }

        return Task.FromResult<object>(null);
    }
    [NonAction]
    private void ValidateRequestDataParameters(ActionPostRequestDto data)
    {
        // The checks run in order: data, ResourceName, CategoryName, ApplicationName. The first
        // null one names the exception's parameter. [NonAction] keeps routing from treating this
        // method as an endpoint.
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        ArgumentNullException.ThrowIfNull(data?.ResourceName, "data.ResourceName");
        ArgumentNullException.ThrowIfNull(data?.CategoryName, "data.CategoryName");
        ArgumentNullException.ThrowIfNull(data?.ApplicationName, "data.ApplicationName");
    }

    protected override Task<object> GetServiceBusQueueListMessagesViewModelAsync(string resourceName, string? applicationName, ServiceBusQueuePaginationParameters queuepaginationparameters)
    {
        // Same page-size rule as the topic subscription list. A queue is passed with no
        // subscription name to the same helper.
        int? numberOfItems =
            queuepaginationparameters.NumberOfItems < 25 &&
            queuepaginationparameters.StartPeekFrom is not null and <= 0
                ? 25
                : queuepaginationparameters.NumberOfItems;
        
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionListMessagesViewModel(
            resourceName,     // or topicName
            null,             // queue has no subscriptionName
            applicationName,
            queuepaginationparameters.Tab ?? string.Empty,
            queuepaginationparameters.Page ?? 1,
            numberOfItems ?? 25,
            queuepaginationparameters.StartPeekFrom ?? 1,
            _agentSettingsModel.Value.Monitoring.ServiceBuses);

        if (viewModel is not null)
        {
            return Task.FromResult<object>(viewModel);
        }

        return Task.FromResult<object>(null);
    }

    protected override Task<object> GetServiceBusQueueListMessagesDeadLetterViewModelAsync(string resourceName, string applicationName)
    {
        // Dead-letter list for a queue, with fixed paging of page 1, 25 items, peek from 1.
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionListMessagesViewModel(resourceName, null, applicationName, ServiceBusResourceMessageType.DeadLetter.ToString(), 1, 25, 1, _agentSettingsModel.Value.Monitoring.ServiceBuses);

        if (viewModel is not null)
        {
            return Task.FromResult<object>(viewModel);
        }

        return Task.FromResult<object>(null);
    }

    protected override Task<object> GetServiceBusQueueListMessagesScheduledViewModelAsync(string resourceName, string applicationName)
    {
        // Scheduled messages use the same helper and fixed paging, with the Scheduled message type
        // as the tab.
        var viewModel = _serviceBusHelper.GetServiceBusTopicSubscriptionListMessagesViewModel(resourceName, null, applicationName, ServiceBusResourceMessageType.Scheduled.ToString(), 1, 25, 1, _agentSettingsModel.Value.Monitoring.ServiceBuses);

        if (viewModel is not null)
        {
            return Task.FromResult<object>(viewModel);
        }

        return Task.FromResult<object>(null);
    }

    [HttpGet]
    [Route("resubmitalldeadlettermessages")]
    public Task<ApiCollectionDto> ResubmitAllDeadLetterMessages(string resourceName, string categoryName, string applicationName)
    {
        var status = new ExecutedActionMessage();

        try
        {
            // The three names are rewritten in place before comparing the category. Only "Service
            // Bus Queue" is supported here.
            _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue"))
            {
                var serviceBusOptionAndManagers = _serviceBusHelper.LocateServiceBusOptionAndManagers(applicationName, _serviceBusMonitoringConfig);

                if (serviceBusOptionAndManagers.Error is not null)
                {
                    status.StatusOk = false;
                    status.Message = $"Failed to locate ServiceBus options: {serviceBusOptionAndManagers.Error}";
                }
                else
                {
                    var sbOption = serviceBusOptionAndManagers.ServiceBusOption;
                    var namespaceName = serviceBusOptionAndManagers.NamespaceName;
                    // The queue properties are fetched synchronously to check that the queue
                    // exists and is not disabled before any resubmission starts.
                    var queue = _serviceBusHelper.GetQueueAsync(sbOption, namespaceName, resourceName).GetAwaiter().GetResult();

                    if (queue is not null)
                    {
                        if (queue.Value.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
                        {
                            status.StatusOk = false;
                            status.Message = $"Failed to resubmit dead-letter messages for '{resourceName}' because the queue is disabled.";
                        }
                        else
                        {
                            // execute in a separate thread and don't await the result
                            _ = Task.Run(async () =>
                            {
                                await _serviceBusHelper.ResubmitAllDeadLetterAndDeleteAsync(sbOption, namespaceName, resourceName);
                            }); // <-- fire-and-forget

                            // Return immediately without waiting for the Task.Run to complete
                            status.StatusOk = true;
                            status.Message = $"Resubmitting dead-letter messages for '{resourceName}' has started in the background. " +
                                             $"This process may take some time, depending on the number of messages. " +
                                             $"If any errors occur, the remaining messages will stay in the dead-letter subqueue. You can retry the operation if necessary.";
                        }
                    }
                    else
                    {
                        status.StatusOk = false;
                        status.Message = $"Queue '{resourceName}' not found in namespace '{namespaceName}'.";
                    }
                }
            }
            else
            {
                // Topic subscriptions and other categories get a failed status with the Exception
                // template.
                status.StatusOk = false;
                status.Message = $"Category '{categoryName}' is not supported for resubmit all dead letter messages operation.";
            }
        }
        catch (Exception exception)
        {
            status.Message = $"Failed to resubmit all dead-letter messages for entity '{resourceName}' in application '{applicationName}'.\r\n{exception.Message}";
            status.StatusOk = false;
        }

        var apiCollection = GetApiCollection(status);

        if (status.StatusOk)
        {
            apiCollection.Collection.Template = GetTemplates(["ExecuteAction"]);
        }
        else
        {
            apiCollection.Collection.Template = GetTemplates(["Exception"]);
        }
        return Task.FromResult(apiCollection);
    }
    #endregion Service Bus For each Queue or Scubscription ListMessages/Purge Messages/DeadLetter view model's

    /// <summary>
    /// Builds the failure envelope: HTTP 500, Error code "500", Title "Exception", no items, and
    /// the request URL and assembly version, the same as success responses.
    /// </summary>
    private ObjectResult BuildErrorResponse(string errorMessage)
    {
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = ((int)HttpStatusCode.InternalServerError).ToString(),
                    Title = "Exception",
                    Message = errorMessage
                },
                Items = [],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
            }
        };

        return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
    }
}
