/*
 * Turns one logged event into stored search field values, a compressed context and a final
 * processing state, and counts events per end point and message type. ProcessMessage drives the
 * main path: it reads default values from the context properties and resolves the event direction.
 * It then extracts values from context keys and, when the body is within the size limit, from
 * plugins matched by search field expression type. It checks data types and writes values, context
 * and state in one transaction retried by the deadlock policy. CountEvent is the short path, which
 * only resolves the message type and stores the state. Message types, log points and per-type
 * maximum body sizes live in concurrent dictionaries passed in and shared with the caller,
 * decompressed body readers are kept per body id by this instance, and a static LazyCache holds
 * parsed system parameters and end point encodings for minutes at a time.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.DtaSpy.IO.MessagePart;

using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.Common.EDI;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogApi.Data;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Packager;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.BizTalk.Helpers;
using Gallerel.Service.LoggingServiceCore.Exceptions;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Extensions;

using Polly;
using Polly.Retry;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
#nullable disable

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// EventProcessingHelper.
/// </summary>
public partial class EventProcessingHelper {
    /// <summary>
    /// Static, so every instance shares these entries. Each GetOrAdd below sets its own expiry: max
    /// body size, EDI parse string and auto-sync policy last 5 minutes, the context filter set 15
    /// minutes and end point encodings 1 minute. A changed system parameter therefore takes effect
    /// only after its entry expires.
    /// </summary>
    private static readonly LazyCache.IAppCache _cache = new LazyCache.CachingService(Gallerel.Libraries.Common.Cache.CacheManager.Instance.GetCache("EventProcessingHelper"));
    /// <summary>
    /// Decompressed body readers keyed by BodyId. GetMessageStreamReader fills it and later calls
    /// for the same body get the same reader rewound, so a body is decompressed once. Error paths
    /// remove the entry so the next call rebuilds it. It is a plain Dictionary without locking,
    /// unlike the shared ConcurrentDictionary fields.
    /// </summary>
    private readonly Dictionary<int, StreamReader> _currentMessageBodies;
    private readonly string _connectionString;
    private readonly string _domainUser;
    private ILogger<EventProcessingHelper> _logger;
    private readonly AuditManager _auditManager;
    private readonly CommentManager _commentManager;
    private readonly LogAgentManager _logAgentManager;
    private readonly LogStatusCodeManager _logStatusCodeManager;
    private readonly EventManager _eventManager;
    private readonly MessageManager _messageManager;
    private readonly MessageDataManager _messageDataManager;
    private readonly MessageTypeManager _messageTypeManager;
    private readonly EndPointManager _endPointManager;
    private readonly SystemParameterManager _systemParameterManager;
    /// <summary>
    /// When true, PluginExtractException is rethrown to the caller, other plugin exceptions are
    /// wrapped into it, and most warning and error texts about plugin extraction are not collected.
    /// </summary>
    private readonly bool _isTest;
    /// <summary>
    /// Search fields per message type id. ProcessMessage treats a missing entry as an empty list,
    /// unless the event is already Failed; in that case it returns without writing anything.
    /// </summary>
    private readonly ConcurrentDictionary<int, IList<SearchField>> _searchFieldsForMessageTypeId;
    /// <summary>
    /// Log points keyed by the pair (EndPointId, MessageTypeId), built by GetLogPointKey.
    /// AddToMetrics creates or updates entries while holding a lock on this dictionary object.
    /// </summary>
    private readonly ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> _logPoints;
    /// <summary>
    /// Message type name to id, filled by CreateMessageTypeIfNotExists under a lock on this
    /// dictionary. Entries are never removed here, so a name is looked up in the database once per
    /// shared dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _messageTypes;
    /// <summary>
    /// Largest size seen for body 0 per message type id, kept by RecordMaxBodySize together with
    /// the date of the event that set it.
    /// </summary>
    private readonly ConcurrentDictionary<int, MessageTypeMaxBodySize> _messageTypeMaxBodySizes;
    private readonly Libraries.DAL.Log.SearchFieldValues _searchFieldValuesContext;
    private readonly Libraries.DAL.Log.MessageContexts _messageContextsContext;
    /// <summary>
    /// Built on the first BizTalk-agent event that needs a message type name in
    /// CreateMessageTypeIfNotExists, then reused for this instance.
    /// </summary>
    private MessageProcessingBizTalkHelper messageProcessingBizTalkHelper = null;
    private readonly RepositoryBindingHelper _repositoryBindingHelper;
    private readonly LogPointMetricHelper _logPointMetricHelper;
    /// <summary>
    /// The shared DeadlockRetryPolicy instance. Execute reruns the whole lambda, so each lambda
    /// holds a complete unit of work with its own transaction scope that rolls back before a retry.
    /// </summary>
    protected readonly DeadlockRetryPolicy policy;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventProcessingHelper" /> class.
    /// </summary>
    /// <param name="_serviceScopeFactory">The service scope factory.</param>
    /// <param name="connectionstring">The connectionstring.</param>
    /// <param name="domainUser">The domain user.</param>
    /// <param name="batchSize">Size of the batch.</param>
    /// <param name="searchFieldsForMessageTypeId">Stores all Search Fields which are found in the Search Field Expressions, by Message Type</param>
    /// <param name="logPoints">Stores all logpooints for summary not saved until count reaches batch count</param>
    /// <param name="messageTypes"></param>
    public EventProcessingHelper(IServiceScopeFactory _serviceScopeFactory, string connectionstring, string domainUser, bool isTest, int batchSize, ConcurrentDictionary<int, IList<SearchField>> searchFieldsForMessageTypeId, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPoints, ConcurrentDictionary<string, int> messageTypes, ConcurrentDictionary<int, MessageTypeMaxBodySize> messageTypeMaxBodySizes) {

        // The test flag and domain user are plain values; the domain user is passed on to
        // MessageDataPartStream and the BizTalk helper when fragmented bodies are read.
        _isTest = isTest;
        _domainUser = domainUser;

        // Create scope for objects that shouldn't be SINGLETON
        using (var scope = _serviceScopeFactory.CreateScope()) {

            // Every dependency is resolved with GetRequiredService, so a missing registration
            // throws here and no partly built helper is returned.
            this._logger = scope.ServiceProvider.GetRequiredService<ILogger<EventProcessingHelper>>();

            this._auditManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.AuditManager>();

            this._commentManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.CommentManager>();

            this._logAgentManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.LogAgentManager>();

            this._logStatusCodeManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.LogStatusCodeManager>();

            this._eventManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.EventManager>();

            this._searchFieldValuesContext = scope.ServiceProvider.GetRequiredService<Libraries.DAL.Log.SearchFieldValues>();

            this._messageContextsContext = scope.ServiceProvider.GetRequiredService<Libraries.DAL.Log.MessageContexts>();

            this._messageTypeManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.MessageTypeManager>();

            this._endPointManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.EndPointManager>();

            this._messageManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.MessageManager>();

            this._messageDataManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.MessageDataManager>();

            this._systemParameterManager = scope.ServiceProvider.GetRequiredService<Libraries.Core.SystemParameterManager>();

            this._repositoryBindingHelper = scope.ServiceProvider.GetRequiredService<RepositoryBindingHelper>();

            this._logPointMetricHelper = scope.ServiceProvider.GetRequiredService<LogPointMetricHelper>();

            // Used to open MessageDataPartStream for fragmented bodies and to build the BizTalk
            // helper.
            this._connectionString = connectionstring;
        }

        // The four dictionaries are stored by reference. Entries added by this helper are seen by
        // the caller and by any other helper built with the same instances.
        _searchFieldsForMessageTypeId = searchFieldsForMessageTypeId;
        _logPoints = logPoints;
        _messageTypes = messageTypes;
        _messageTypeMaxBodySizes = messageTypeMaxBodySizes;
            
        // The body reader cache starts empty for each instance and is not shared.
        _currentMessageBodies = new Dictionary<int, StreamReader>();
        policy = DeadlockRetryPolicy.Instance;
    }

    /// <summary>
    /// For the expression tests of the API: plugin failures are thrown as <see cref="PluginExtractException"/>.
    /// </summary>
    public EventProcessingHelper(IServiceScopeFactory serviceScopeFactory, string connectionstring, string domainUser)
        : this(serviceScopeFactory, connectionstring, domainUser, true, 1, new(), new(), new(), new()) {
    }

    /// <summary>
    /// Saves the event with the given processing state values.
    /// </summary>
    public static bool TryMarkEventAsFailed(EventManager eventManager, ILogger logger, EventToProcess eventToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues) {

        // Only the one state update runs under the retry policy. If it still throws after the
        // retries, the catch returns false, so the caller knows the Failed state was not stored.
        try {
            DeadlockRetryPolicy.Instance.Execute(() => {

                eventManager.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);

            });
            // True means UpdateProcessedEvent returned without an exception, under the retry
            // policy.
            return true;
        }
        catch (Exception ex) {
            // The event keeps its previous state in the database. The message text states that
            // this leads to the event being processed again.
            logger.LogError(ex, "Failed to set the processing state of event ID '{eventId}' to Failed in {logDatabase}, it is processed again on the next run", eventToProcess.EventId, eventToProcess.LogDatabase?.DatabaseOnServerToString());
            return false;
        }
    }

    /// <summary>
    /// Instance shortcut that passes this helper's event manager and logger to the static version.
    /// </summary>
    private bool TryMarkEventAsFailed(EventToProcess eventToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues) {
        return TryMarkEventAsFailed(_eventManager, _logger, eventToProcess, defaultContextPropertyValues);
    }

    /// <summary>
    /// Count event (Processing State = Exclude or Failed, depending on current state)
    /// </summary>
    /// <param name="eventToProcess"></param>
    /// <returns></returns>
    public bool CountEvent(EventToProcess eventToProcess, LogAuditHelper logAuditHelper) {

        // The state written by this method is ExcludedxCounted; nothing later in the method
        // changes it.
        Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues = new() { ProcessingState = ProcessingState.ExcludedxCounted };

        var success = false;
        try {
      
            // Starts the audit helper's timer for this event.
            logAuditHelper.StartTimer();

            // Called without context, so for BizTalk-agent events only the end point direction
            // decides the added flags.
            ProcessEventDirection(eventToProcess, null);

            // No context is passed, so the body is never inspected here. The name comes from the
            // stored values, or from the BizTalk helper for BizTalk-agent events. The result is 0
            // when resolution fails.
            defaultContextPropertyValues.MessageTypeId = CreateMessageTypeIfNotExists(logAuditHelper, null, ref eventToProcess);

            // The key is computed before the write, so an event already marked Failed is never
            // counted. GetLogPointKey reads EndPointId.Value, so a null end point throws here and
            // the catch returns false before anything is written.
            var res = eventToProcess.ProcessingState != ProcessingState.Failed ? GetLogPointKey(eventToProcess, defaultContextPropertyValues) : (KeyValuePair<int, int>?)null;

            // Using Polly to pass around Deadlock issues
            policy.Execute(() =>
            {
                // Read-committed scope. If UpdateProcessedEvent throws, Complete is skipped, the
                // update rolls back, and the policy may run the lambda again.
                using (var ts = Gallerel.Libraries.Core.Helpers.TransactionScopeFactory.CreateReadCommitted(System.Transactions.TransactionScopeOption.Required)) {

                    // Update :: SetProcessingState to ExcludedxCounted or Failed
                    _eventManager.UpdateProcessedEvent(eventToProcess, defaultContextPropertyValues);

                    // Without Complete the scope rolls back on dispose and the state update is
                    // lost.
                    ts.Complete();
                }

            });
            // Set before AddToMetrics, so an exception from the metrics step is logged but the
            // method still returns true, because the state is already stored.
            success = true;

            // Metrics are only added after the state has been committed, so a failed write is
            // never counted.
            if (res != null) {
                // Adds one to the log point for (end point, message type) and records the body
                // size.
                AddToMetrics(res.Value, eventToProcess);
            }

        }
        catch (Exception e) {
            // Any failure, including message type or log point key problems, is logged and returns
            // false; the event's stored state stays as it was unless the write itself succeeded.
            _logger.LogError(e, "CountEvent failed");
        }
        return success;
    }

    /// <summary>
    /// Process message
    /// </summary>
    /// <param name="eventToProcess"></param>
    /// <param name="processingPlugins"></param>
    /// <param name="contextProperties"></param>
    /// <param name="defaultContextPropertyValues"></param>
    public virtual async Task<MessageProcessingStatistic> ProcessMessage(EventToProcess eventToProcess, IEnumerable<ProcessingPlugin> processingPlugins, IDictionary<string, string> contextProperties, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues) {

        // Returned to the caller with counts of failed and unsaved items, the body size and the
        // number of stored search field values.
        MessageProcessingStatistic stat = new();

        // Search fields are keyed by the message type id the caller resolved into
        // defaultContextPropertyValues.
        if (!_searchFieldsForMessageTypeId.TryGetValue(defaultContextPropertyValues.MessageTypeId, out IList<SearchField> searchFields)) {

            // A Failed event whose search fields are unknown is returned untouched and counted as
            // not saved, so its stored values are not deleted without replacements.
            if (eventToProcess.ProcessingState == ProcessingState.Failed) {
                // Message type id, event id and database are named so the event can be found for
                // reindexing.
                _logger.LogError("The Search Fields of Message Type {messageTypeId} could not be fetched, event ID '{eventId}' in {logDatabase} is reindexed later", defaultContextPropertyValues.MessageTypeId, eventToProcess.EventId, eventToProcess.LogDatabase?.DatabaseOnServerToString());
                // Nothing has been written for this event at this point.
                stat.NumberOfItemsNotSaved++;
                // Early return: no audit entry, no metrics and no state change.
                return stat;
            }

            // An event in any other state goes on with no search fields; it still gets its state
            // and, where needed, its context stored.
            searchFields = new List<SearchField>();
        }

        // A copy, so the list in the shared dictionary is never changed by this event.
        List<SearchField> searchFieldsToExamine = searchFields.ToList();

        // One audit helper per event. Its sequential GUID correlation id also tags message types,
        // log status codes and comments created for this event.
        var logAuditHelper = new LogAuditHelper("Logging Service", "Process Message") { CorrelationId = SequentialGuid.NewSequentialGuid() };
   
        // The timer runs from here until the audit logs are created.
        logAuditHelper.StartTimer();

        // Declared outside the try so the catch can still count the event when marking it Failed
        // succeeds.
        KeyValuePair<int, int>? logPointKey = null;

        try {

            // Event with context properties
            if (eventToProcess.ContextToProcess != null) {

                // Switch Direction of Receive and Send based on Context properties.
                ProcessEventDirection(eventToProcess, contextProperties);

                // Ensure that InterchangeId has a value.
                if (eventToProcess.LocalInterchangeId == null || eventToProcess.LocalInterchangeId.Value == Guid.Empty) {

                    // Three keys are tried in order, each only when the previous one gave
                    // Guid.Empty. The event's id changes only when one of them gives a non-empty
                    // guid; otherwise it keeps its null or empty value.
                    defaultContextPropertyValues.InterchangeIdGuid = contextProperties.GetGuidValueFromDictionary(DefaultContextProperties.InterchangeID);
                    
                    // Guid.Empty stands for "not found" in this chain.
                    if (defaultContextPropertyValues.InterchangeIdGuid == Guid.Empty) {
                        // Second key, from the DefaultContexProperties class.
                        defaultContextPropertyValues.InterchangeIdGuid = contextProperties.GetGuidValueFromDictionary(DefaultContexProperties.InterchangeID);

                        // Last fallback key for the interchange id.
                        if (defaultContextPropertyValues.InterchangeIdGuid == Guid.Empty) {
                            // Third and last key in the chain.
                            defaultContextPropertyValues.InterchangeIdGuid = contextProperties.GetGuidValueFromDictionary(DefaultContexProperties.InterchangeIDFromBizTalk);
                        }
                    }

                    // The event itself is updated only when a real id was found.
                    if (defaultContextPropertyValues.InterchangeIdGuid != Guid.Empty)
                        eventToProcess.LocalInterchangeId = defaultContextPropertyValues.InterchangeIdGuid;
                }

                // Ensure that ApplicationInterchangeId has a value.
                if (string.IsNullOrWhiteSpace(eventToProcess.ApplicationInterchangeId)) {

                    // Same three-step fallback as the interchange id, using blank or whitespace as
                    // "not found". The third key is a fixed string.
                    defaultContextPropertyValues.ApplicationInterchangeId = contextProperties.GetStringValueFromDictionary(DefaultContextProperties.ApplicationInterchangeId);

                    // Blank from the first key moves on to the second key.
                    if (string.IsNullOrWhiteSpace(defaultContextPropertyValues.ApplicationInterchangeId)) {
                        // Second key, from the DefaultContexProperties class.
                        defaultContextPropertyValues.ApplicationInterchangeId = contextProperties.GetStringValueFromDictionary(DefaultContexProperties.ApplicationInterchangeId);

                        // Blank from the second key moves on to the fixed string key.
                        if (string.IsNullOrWhiteSpace(defaultContextPropertyValues.ApplicationInterchangeId)) {
                            // The key string is used exactly as written.
                            defaultContextPropertyValues.ApplicationInterchangeId = contextProperties.GetStringValueFromDictionary("IM.DefaultProperties/1.0#ApplicationInterchageId");
                        }
                    }

                    // Copied to the event only when one of the three keys gave a non-blank value.
                    if (!string.IsNullOrWhiteSpace(defaultContextPropertyValues.ApplicationInterchangeId))
                        eventToProcess.ApplicationInterchangeId = defaultContextPropertyValues.ApplicationInterchangeId;


                    // Check for special properties from Logic Apps
                    if (string.IsNullOrWhiteSpace(eventToProcess.ApplicationInterchangeId)) {

                        // Last fallback, matched by key suffix. The first key ending in
                        // SystemInterchangeId sets the value and stops the scan. A key ending in
                        // x-ms-client-tracking-id sets the value but the scan goes on, so a later
                        // key of either kind replaces it.
                        foreach (var keyvaluepair in contextProperties) {
                            // Suffix match, so any namespace prefix before the key name is
                            // accepted.
                            if (keyvaluepair.Key.EndsWith("ExtendedProperties/1.0#SystemInterchangeId"))
                            {
                                // The loop ends here; no later key can change the value.
                                eventToProcess.ApplicationInterchangeId = keyvaluepair.Value.ToString();
                                // Stops the scan at the first SystemInterchangeId match.
                                break;
                            }

                            // Check for this special property from Logic Apps
                            if (keyvaluepair.Key.EndsWith("x-ms-client-tracking-id"))
                            {
                                // No break, so a later match in the dictionary's enumeration order
                                // can still replace this value.
                                eventToProcess.ApplicationInterchangeId = keyvaluepair.Value.ToString();
                            }

                        }
                    }


                }

                // Get LogText
                defaultContextPropertyValues.LogText = contextProperties.GetStringValueFromDictionary(DefaultContextProperties.LogText);

                // LogText falls back to the second key when the first gives a blank value.
                if (string.IsNullOrWhiteSpace(defaultContextPropertyValues.LogText))
                    defaultContextPropertyValues.LogText = contextProperties.GetStringValueFromDictionary(DefaultContexProperties.LogText);


                // Get LogStatus
                defaultContextPropertyValues.LogStatus = contextProperties.GetLongValueFromDictionary(DefaultContextProperties.LogStatus);

                // Process Server Name
                defaultContextPropertyValues.ProcessingServerName = contextProperties.GetStringValueFromDictionary(DefaultContextProperties.ProcessingServerName);

                // Process Name
                defaultContextPropertyValues.ProcessName = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#ProcessingName");

                // ProcessingName is read first; ProcessName is used only when it is blank.
                if (string.IsNullOrWhiteSpace(defaultContextPropertyValues.ProcessName)) {
                    // Second key for the process name.
                    defaultContextPropertyValues.ProcessName = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#ProcessName");
                }

                // ProcessingModuleName
                defaultContextPropertyValues.ProcessingModuleName = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#ProcessingModuleName");

                // ProcessingModuleType
                defaultContextPropertyValues.ProcessingModuleType = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#ProcessingModuleType");

                // The nullable cast keeps a missing value as null.
                defaultContextPropertyValues.ProcessingTime = (int?)contextProperties.GetLongValueFromDictionary("ExtendedProperties/1.0#ProcessingTime");

                // Read here so it can be stored with the event; the LogLevel method reads the same
                // key again for status codes.
                defaultContextPropertyValues.EventDescription = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#EventDescription");

                // LogLevel
                defaultContextPropertyValues.LogLevel = contextProperties.GetStringValueFromDictionary("ExtendedProperties/1.0#LogLevel");
                 
            }
            else { // Test and MostRecentNoTracking
                // Test and MostRecentNoTracking events have no context, so only the end point
                // direction is used.
                ProcessEventDirection(eventToProcess, null);
            }

            // Extract Search Field Values
            var searchFieldValuesToInsert = ExtractSearchFieldValuesFromContextKey(ref logAuditHelper, searchFieldsToExamine, eventToProcess, ref defaultContextPropertyValues, contextProperties);

            // The parameter is stored in megabytes and converted to bytes: 20 gives 20 × 1024 ×
            // 1024 = 20,971,520. A value that is not a whole number makes long.Parse throw, which
            // the outer catch turns into a Failed event.
            long messageProcessingMaxBodySize = _cache.GetOrAdd(SystemParameterKeys.MessageProcessingMaxBodySize, () => {
                // Runs only when the cache entry is missing or expired.
                return (long.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingMaxBodySize).Value) * 1024L * 1024L);
            }, DateTimeOffset.Now.AddMinutes(5));

            // tooLargeMessageToProcess marks the event Failed and skips the plugins.
            // bodyTooLargeToCopy covers BizTalk-agent events whose body was never copied; those
            // are processed from the context alone and get warnings.
            bool tooLargeMessageToProcess = false;
            // Set only for events without bodies, in the branch below.
            bool bodyTooLargeToCopy = false;

            // No body rows to read.
            if (eventToProcess.BodiesToProcess == null || eventToProcess.BodiesToProcess.Count == 0) {
                // A recorded TotalSize above the limit on a BizTalk-agent event means the body was
                // left out on purpose. A null TotalSize makes the lifted comparison false.
                bodyTooLargeToCopy = (eventToProcess.TotalSize > messageProcessingMaxBodySize && eventToProcess.TotalSize != null && _logAgentManager.IsLogAgentBizTalkLogAgent(eventToProcess.LogAgentValueId));
                // Otherwise no body backs the size.
                if (!bodyTooLargeToCopy) {
                    // With no bodies, TotalSize is cleared unless it explains the missing body.
                    eventToProcess.TotalSize = null;
                }
            }
            else {

                // Get TotalSize from metadata first
                if (eventToProcess.TotalSize != null) {
                    // The metadata size is checked first, so an oversized body is never
                    // decompressed just to measure it.
                    if (eventToProcess.TotalSize.Value > messageProcessingMaxBodySize) {
                        // Too large, mark as failed
                        tooLargeMessageToProcess = true;
                    }
                }

                // Within the limit by metadata, or no metadata size was given.
                if (!tooLargeMessageToProcess) {
                    // Decompresses or reads each body and sums the sizes: bodies of 1,000 and 500
                    // bytes give 1,500. The result is null when the sum is 0, for example when
                    // every read failed.
                    eventToProcess.TotalSize = GetAndUpdateBodySize(eventToProcess);

                    // Set Body Size for stat
                    if (eventToProcess.TotalSize != null) {
                        // Reported to the caller only when a size was measured.
                        stat.TotalSize = eventToProcess.TotalSize.Value;
                    }

                    // Second check with the measured size, for events whose metadata size was
                    // missing or too small.
                    if (eventToProcess.TotalSize != null) {
                        // Measured size above the limit also fails the event.
                        if (eventToProcess.TotalSize.Value > messageProcessingMaxBodySize) {
                            // Too large, mark as failed
                            tooLargeMessageToProcess = true;
                        }
                    }
                }
            }

            // Plugins read the body, so they are skipped for oversized events. Values already
            // taken from context keys are kept and still saved.
            if (!tooLargeMessageToProcess) {
                 
                // Extract Values using Plugins.
                (searchFieldValuesToInsert, defaultContextPropertyValues) = await GetSearchFieldValuesFromPlugins(logAuditHelper, searchFieldValuesToInsert, searchFieldsToExamine, eventToProcess, defaultContextPropertyValues, processingPlugins, contextProperties);

            }
            // Check datatypes
            searchFieldValuesToInsert = VerifyAndUpdateDataTypes(ref logAuditHelper, searchFieldsToExamine, eventToProcess, ref defaultContextPropertyValues, searchFieldValuesToInsert);

            // Computed after the plugins, which can set Failed, so a Failed event is not counted.
            // A null EndPointId throws here and the event is handled by the catch.
            logPointKey = eventToProcess.ProcessingState != ProcessingState.Failed ? GetLogPointKey(eventToProcess, defaultContextPropertyValues) : (KeyValuePair<int, int>?)null;

            // May remove properties from contextProperties, which changes what
            // SaveCompressedContext stores below.
            bool saveContext = FilterContextProperties(eventToProcess, logAuditHelper, defaultContextPropertyValues, contextProperties);


            // Overrides whatever state the extraction steps set.
            if (tooLargeMessageToProcess) {
                // Oversized events end Failed even when extraction from context succeeded.
                defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;
            }

            // Raises the state to warnings unless it is already Failed.
            if (bodyTooLargeToCopy) {
                // SetCompletedWithWarnings keeps Failed and returns CountedxWithWarnings
                // otherwise.
                defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);
            }

            // One transaction for delete, insert, context and state. A retry reruns all of it,
            // including the delete of earlier values for Failed events.
            var totalNumberOfSearchFieldValues = policy.Execute(() =>
            {
                // Returns the number of inserted search field values, or 0.
                return ManageSFVForEvent(eventToProcess, defaultContextPropertyValues, searchFieldValuesToInsert, contextProperties, saveContext);
            });

            // The key is cleared before AddToMetrics, so if metrics throw, the catch does not
            // count this event a second time.
            if (logPointKey != null) {
                // Local copy before the field is cleared.
                var tmp = logPointKey.Value;
                // Cleared first so the catch sees null.
                logPointKey = null;
                // Adds one to this end point and message type's log point.
                AddToMetrics(tmp, eventToProcess);
            }

            // The reports run after the commit, so comments and audit entries describe a state
            // that is already stored.
            if(tooLargeMessageToProcess) {
                // Writes the too-large audit entry and comment.
                ReportTooLargeEvent(eventToProcess, logAuditHelper, defaultContextPropertyValues, messageProcessingMaxBodySize);
            }

            // A separate warning for bodies that were not copied.
            if(bodyTooLargeToCopy) {
                // Writes the not-copied audit entry and comment.
                ReportBodyNotCopied(eventToProcess, logAuditHelper, defaultContextPropertyValues, messageProcessingMaxBodySize);
            }

           
            // Adds this event's count of stored values to the statistic.
            stat.TotalNumberOfSearchFieldValues += totalNumberOfSearchFieldValues;

            // A Failed state that was stored successfully still counts as a failed item.
            if (defaultContextPropertyValues.ProcessingState == ProcessingState.Failed)
            {
                // One failed item for this event.
                stat.NumberOfItemsFailed++;
            }

        }
        catch (Exception e) {
  
            // There must be something wrong with this message!
            var logText = $"Failed to process event in Log database [{eventToProcess.LogDatabase.Server}].[{eventToProcess.LogDatabase.Database}], EventId='{eventToProcess.EventId}', MessageGUID='{eventToProcess.MessageGUID}', MessageTypeId ='{defaultContextPropertyValues.MessageTypeId}', OriginalMessageTypeName='{eventToProcess.OriginalMessageTypeName}', TotalSize={eventToProcess.TotalSize}, Error: {e.Message}";
            // The log text names database, event, message and message type so the failing event
            // can be found.
            _logger.LogError(e, logText);
  
            // Whatever state was reached before the exception is replaced by Failed.
            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

            // If even the Failed state cannot be stored, the event is counted as not saved and
            // metrics are skipped.
            if (!TryMarkEventAsFailed(eventToProcess, defaultContextPropertyValues)) {
                // The event keeps its previous stored state.
                stat.NumberOfItemsNotSaved++;
            }
            else if (logPointKey != null) {
                // Counts the event only if its key was computed and not yet added before the
                // exception.
                AddToMetrics(logPointKey.Value, eventToProcess);
            }

            // Counted as failed whether or not the Failed state was stored.
            stat.NumberOfItemsFailed++;

            // Saved Failed Processing to Audit
            try {
                // In its own try so an audit failure cannot escape ProcessMessage after the event
                // has been handled.
                _auditManager.Save(
                    logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed));
            }
            catch (Exception ex1) {
                // Only logged; the statistic is returned as built.
                _logger.LogError(ex1, "Failed to save the Log Audit for the failed event ID '{eventId}'", eventToProcess.EventId);
            }
        }

        // The caller sums these statistics.
        return stat;
    }

    /// <summary>
    /// Manage SFV for Event (Delete/Save Context/Update Processing State)
    /// </summary>
    /// <param name="messageToProcess"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="searchFieldValuesToInsert"></param>
    /// <param name="contextProperties"></param>
    /// <param name="saveContext"></param>
    /// <returns></returns>
    private int ManageSFVForEvent(EventToProcess messageToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, Dictionary<int, HashSet<string>> searchFieldValuesToInsert, IDictionary<string, string> contextProperties, bool saveContext) {

        // Stays 0 when there is nothing to insert.
        var totalNumberOfSearchFieldValues = 0;

        // Values, context and state commit together or not at all. Any exception skips Complete,
        // rolls back every step and reaches the retry policy in ProcessMessage.
        using (var ts = TransactionScopeFactory.CreateReadCommitted(System.Transactions.TransactionScopeOption.Required)) {
            // Delete any previously saved SFVs.
            if (messageToProcess.ProcessingState == ProcessingState.Failed)
                _searchFieldValuesContext.Delete(messageToProcess);


            // Insert is skipped when nothing was extracted. Its int result becomes the count this
            // method returns.
            if (searchFieldValuesToInsert != null && searchFieldValuesToInsert.Count > 0) {
                // Save extracted Search Field Values
                totalNumberOfSearchFieldValues = _searchFieldValuesContext.Insert(messageToProcess, searchFieldValuesToInsert);
            }

            // Check if context should be saved.
            if (saveContext)
            {
                // Save Compressed Context
                this.SaveCompressedContext(messageToProcess, contextProperties);
            }

            // Update Processing state
            _eventManager.UpdateProcessedEvent(messageToProcess, defaultContextPropertyValues);

            // Commits the delete, inserts, context and state update together.
            ts.Complete();
        }

        // 0 when nothing was inserted.
        return totalNumberOfSearchFieldValues;
    }

    /// <summary>
    /// Filters the context properties.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="defaultContextPropertyValues">The default context property values.</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <returns><c>true</c> if Context should be saved, otherwise <c>false</c></returns>
    bool FilterContextProperties(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IDictionary<string, string> contextProperties) {

        // Without a context to filter or store, nothing is saved.
        if (contextProperties == null || eventToProcess.ContextToProcess == null || contextProperties.Count == 0) {
            // Also covers events whose ContextToProcess is null.
            return false;
        }

       // Removes matching properties from contextProperties in place, before the context is
       // compressed.
       bool contextPropertiesRemoved = RemoveContextProperties(eventToProcess, logAuditHelper, defaultContextPropertyValues, contextProperties);

        // Saved when the context was not already stored compressed, or when filtering removed
        // something so the stored copy is out of date. A compressed context with nothing removed
        // is not written again.
        return !eventToProcess.ContextToProcess.IsCompressed || contextPropertiesRemoved;
    }

    /// <summary>
    /// Reports the too large event.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="defaultContextPropertyValues">The default context property values.</param>
    /// <param name="messageProcessingMaxBodySize">Maximum size of the message processing body.</param>
    private void ReportTooLargeEvent(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, long messageProcessingMaxBodySize) {
        // The text identifies the event by database, event id, message GUID and message type.
        var logText = $"Failed to process the event. The body is too large, {eventToProcess.LogDatabase.DatabaseOnServerToString()}, EventId='{eventToProcess.EventId}', MessageGUID='{eventToProcess.MessageGUID}', MessageTypeId ='{defaultContextPropertyValues.MessageTypeId}', OriginalMessageTypeName='{eventToProcess.OriginalMessageTypeName}', TotalSize={eventToProcess.TotalSize}";

        // Also goes to the logger, not only to the audit log.
        _logger.LogError(logText);
        // The limit is shown in whole megabytes by integer division: 20,971,520 / 1024 / 1024 =
        // 20.
        SaveAuditAndComment(eventToProcess, logAuditHelper, logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed), $"[Logging Service] Processing State for the event was set to failed since body size was bigger than the threshold of {messageProcessingMaxBodySize / 1024 / 1024} MB");

    }

    /// <summary>
    /// Warning for an event whose body was not copied. The audit entry has Failed status at Warning
    /// level, and a comment on the event explains it. TotalSize is not null here, because
    /// bodyTooLargeToCopy required it.
    /// </summary>
    private void ReportBodyNotCopied(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, long messageProcessingMaxBodySize) {
        // The text gives the limit in megabytes and names the event.
        var logText = $"The body was not copied from BizTalk since it is larger than the threshold of {messageProcessingMaxBodySize / 1024 / 1024} MB, the event was processed from its context, {eventToProcess.LogDatabase.DatabaseOnServerToString()}, EventId='{eventToProcess.EventId}', MessageGUID='{eventToProcess.MessageGUID}', MessageTypeId ='{defaultContextPropertyValues.MessageTypeId}', OriginalMessageTypeName='{eventToProcess.OriginalMessageTypeName}', TotalSize={eventToProcess.TotalSize}";

        // A warning, not an error: the event itself was processed from its context.
        _logger.LogWarning(logText);
        // Sizes in whole megabytes by integer division: a TotalSize of 31,457,280 shows as 30 MB.
        SaveAuditAndComment(eventToProcess, logAuditHelper, logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Warning), $"[Logging Service] The body ({eventToProcess.TotalSize / 1024 / 1024} MB) was not copied from BizTalk since it is larger than the threshold of {messageProcessingMaxBodySize / 1024 / 1024} MB (System Parameter MessageProcessingMaxBodySize), the event was processed from its context only");

    }

    /// <summary>
    /// Saves the audit and comment.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="logAudit">The log audit.</param>
    /// <param name="commentText">The comment text.</param>
    private void SaveAuditAndComment(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.Model.Log.LogAudit logAudit, string commentText) {
   
        // Audit and comment are saved in separate try blocks, so one failing does not stop the
        // other. Neither exception reaches ProcessMessage's catch, which would mark an already
        // stored event Failed.
        try {
            // Saves the audit entry passed in by the caller.
            _auditManager.Save(logAudit);
        }
        catch (Exception ex1) {
            // Logged only; the comment below is still tried.
            _logger.LogError(ex1, "Failed to save the Log Audit about event ID '{eventId}'", eventToProcess.EventId);
        }

        try {

            // LogDatabaseId.Value and CorrelationId.Value throw when null; that exception is
            // caught below like a failed insert.
            _commentManager.Insert(new Comment() {
                Text = commentText,
                EventId = eventToProcess.EventId,
                Created = System.DateTimeOffset.Now
            }, eventToProcess.LogDatabase.LogDatabaseId.Value , logAuditHelper.CorrelationId.Value);
        }
        catch (Exception ex1) {
            // Logged only; the method returns normally.
            _logger.LogError(ex1, "Failed to save the comment on event ID '{eventId}'", eventToProcess.EventId);

        }
    }

    /// <summary>
    /// Removes the context properties.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="defaultContextPropertyValues">The default context property values.</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <returns><c>true</c> if properties was removed, otherwise <c>false</c></returns>
    private bool RemoveContextProperties(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IDictionary<string, string> contextProperties) {
        // Stays false when parsing or filtering throws.
        bool success = false;
        try {
            // Parsed compiled version that can contain Error and Exclude rows
            var filterSet = _cache.GetOrAdd(SystemParameterKeys.ContextPropertiesFilters + "_Compiled", () => {
                // A missing parameter passes null to Parse.
                return ContextPropertiesFilterSet.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.ContextPropertiesFilters)?.Value);
            }, DateTimeOffset.Now.AddMinutes(15));

            // Removes matching keys from contextProperties itself; true when anything was removed.
            success = filterSet.RemoveMatching(contextProperties);

            // A filter set with an Error still applies the rules it could parse. The error is
            // reported for every event as long as the cached set lives.
            if (filterSet.Error != null) {
                // Writes the problem to the log and the audit log.
                LogContextPropertiesFilterProblem(eventToProcess, logAuditHelper, defaultContextPropertyValues, filterSet.Error);
            }
        }
        catch (Exception ex) {
            // Any exception is reported and false is returned, so the context is treated as
            // unfiltered.
            LogContextPropertiesFilterProblem(eventToProcess, logAuditHelper, defaultContextPropertyValues, ex);
        }

        // Tells FilterContextProperties whether the stored context must be rewritten.
        return success;
    }

    /// <summary>
    /// Logs the context properties filter problem.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="logAuditHelper">The log audit helper.</param>
    /// <param name="defaultContextPropertyValues">The default context property values.</param>
    /// <param name="ex">The ex.</param>
    private void LogContextPropertiesFilterProblem(EventToProcess eventToProcess, LogAuditHelper logAuditHelper, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, Exception ex) {
        // The text points to the diagnostics file and names the event.
        var logText = $"There is a problem with the Context properties filter in use to remove Context properties. Please review the diagnostics file for additional information, {eventToProcess.LogDatabase.DatabaseOnServerToString()}, EventId='{eventToProcess.EventId}', MessageGUID='{eventToProcess.MessageGUID}', MessageTypeId ='{defaultContextPropertyValues.MessageTypeId}', OriginalMessageTypeName='{eventToProcess.OriginalMessageTypeName}', TotalSize={eventToProcess.TotalSize}";

        // Logged as an error with the exception or filter error attached.
        _logger.LogError(ex, logText);

        // Save Error to Audit Log
        _auditManager.Save(
            logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed));
    }

    /// <summary>
    /// Gets the log point key.
    /// </summary>
    /// <param name="eventToProcess">The event to process.</param>
    /// <param name="defaultContextPropertyValues">The default context property values.</param>
    /// <returns></returns>
    private static KeyValuePair<int, int> GetLogPointKey(EventToProcess eventToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues) {
        // For end point 12 and message type 7 the key is (12, 7). EndPointId.Value throws when the
        // event has no end point.
        var key = new KeyValuePair<int, int>(eventToProcess.EndPointId.Value, defaultContextPropertyValues.MessageTypeId);
        
        // Returned by value; KeyValuePair compares by its two ints in the dictionary.
        return key;
    }

    /// <summary>
    /// Adds to metrics.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="eventToProcess">The event to process.</param>
    private void AddToMetrics(KeyValuePair<int, int> key, EventToProcess eventToProcess) {

        // The lock on the dictionary object makes the check-then-add and the updates of the
        // LogPoint's own fields one step for every caller that locks the same object. The
        // concurrent dictionary alone does not guard those fields.
        lock (_logPoints) {

            // Either the new point or the existing one, used for the live metric below.
            LogPoint logPoint;

            // First event for this end point and message type.
            if (!_logPoints.ContainsKey(key)) {
                // A new point starts with a count of 1, and both dates come from this event, in
                // UTC.
                logPoint = new LogPoint() {
                    EndPoint = new EndPoint() { EndPointId = key.Key },
                    MessageType = new MessageType() { MessageTypeId = key.Value },
                    Count = 1,
                    LastSeen = eventToProcess.LogDateTime.UtcDateTime,
                    FirstSeen = eventToProcess.LogDateTime.UtcDateTime,
                    Metrics = _logPointMetricHelper.CreateMetrics(),
                };

                // Added while the lock is held, so no other caller that locks can add the same key
                // in between.
                _logPoints.TryAdd(key,
                    logPoint);
            }
            else {
                // The existing point is changed in place; the dictionary keeps the same object.
                logPoint = _logPoints[key];

                // Set LastSeen if there is a logdate later than previous
                if ((DateTimeOffset?)logPoint.LastSeen < eventToProcess.LogDateTime) {
                    // For example, LastSeen 10:00 UTC and an event at 10:05 moves LastSeen to
                    // 10:05.
                    logPoint.LastSeen = eventToProcess.LogDateTime.UtcDateTime;
                }

                // Set FirstSeen if there is a logdate earlier than previous
                if ((DateTimeOffset?)logPoint.FirstSeen > eventToProcess.LogDateTime) {
                    // An event older than FirstSeen moves FirstSeen back, so late arrivals widen
                    // the range.
                    logPoint.FirstSeen = eventToProcess.LogDateTime.UtcDateTime;
                }

                // One more event for this key.
                logPoint.Count++;
            }

            // Add to Live Metric
            _logPointMetricHelper.Add(logPoint, eventToProcess.LogDateTime.UtcDateTime);
            // Called inside the lock, so its read, compare and write on the shared size entries
            // are serialized as well.
            RecordMaxBodySize(eventToProcess, key.Value);
        }
    }

    /// <summary>
    /// Only body 0 is measured. With a stored maximum of 4,096, a new size of 8,192 replaces it and
    /// takes this event's date, while 2,048 leaves it as it is.
    /// </summary>
    private void RecordMaxBodySize(EventToProcess eventToProcess, int messageTypeId) {

        // Null when there are no bodies, no body 0, or no size.
        var bodySize = eventToProcess.BodiesToProcess?.FirstOrDefault(b => b.BodyId == 0)?.Size;

        // Missing or non-positive sizes are never recorded.
        if (bodySize == null || bodySize <= 0) {
            // Nothing is recorded for this event.
            return;
        }

        // First size for this message type.
        if (!_messageTypeMaxBodySizes.TryGetValue(messageTypeId, out var current)) {
            // Creates the entry with this event's size and date.
            _messageTypeMaxBodySizes.TryAdd(messageTypeId, new MessageTypeMaxBodySize {
                MessageTypeId = messageTypeId,
                MaxBodySize = bodySize.Value,
                SeenDate = eventToProcess.LogDateTime.UtcDateTime
            });

        } else if (bodySize.Value > current.MaxBodySize) {
            // Larger size than the stored maximum.
            current.MaxBodySize = bodySize.Value;
            // The date is the UTC log time of the event that set the new maximum.
            current.SeenDate = eventToProcess.LogDateTime.UtcDateTime;
        }
    }

    /// <summary>
    /// Process event direction
    /// </summary>
    /// <param name="messageToProcess"></param>
    /// <param name="contextProperties"></param>
    private void ProcessEventDirection(EventToProcess messageToProcess, IDictionary<string, string> contextProperties) {

        // Only process Receive and Send if messsage is from BizTalk ETW.
        if (messageToProcess.EventDirection != null && _logAgentManager.IsLogAgentBizTalkLogAgent(messageToProcess.LogAgentValueId)) {
            // Works on a copy; the event is updated only at the end of this branch.
            var eventDirection = messageToProcess.EventDirection.Value;

            // If Raised with Receive: Continue as Receive Raised (flag gets translated below)
            if (messageToProcess.EventDirection.Value.HasFlag(EventDirection.ReceiveRaised)) {
                // Other flags are dropped from the working value.
                eventDirection = EventDirection.ReceiveRaised;
            }

            // If Raised with Send: Continue as Send Raised (flag gets translated below)
            else if (messageToProcess.EventDirection.Value.HasFlag(EventDirection.SendRaised)) {
                // Only reached when ReceiveRaised is absent.
                eventDirection = EventDirection.SendRaised;
            }

            // Update Direction so it's translated correctly below.
            // Based on Context Properties Info
            if (contextProperties != null) {
                // Any Raised
                string exchangePattern = contextProperties.GetStringValueFromDictionary("http://schemas.microsoft.com/BizTalk/2003/system-properties#MessageExchangePattern");
                // The pattern must parse as an int. The values 1, 3 and 4 are handled below; any
                // other value adds no flag.
                if (!string.IsNullOrEmpty(exchangePattern) && int.TryParse(exchangePattern, out var exchangePatternValue)) {

                    // Receive end points, including the ReceiveEqReceiveRaised variant, add F
                    // flags for pattern 1 only.
                    if (messageToProcess.EndPointDirection == Direction.Receive || messageToProcess.EndPointDirection == Direction.ReceiveEqReceiveRaised) {
                        // Receive Port with Raised EventType
                        if (eventDirection == EventDirection.ReceiveRaised && exchangePatternValue == 1) {
                            // The F flag is added to the raised value.
                            eventDirection |= EventDirection.ReceiveInPassThruF;
                        }

                        // Receive Port with Raised EventType
                        if (eventDirection == EventDirection.SendRaised && exchangePatternValue == 1) {
                            // Pattern 1 on a receive end point for a send-raised event.
                            eventDirection |= EventDirection.SendInPassThruF;
                        }
                    }
                    else if (messageToProcess.EndPointDirection == Direction.Send || messageToProcess.EndPointDirection == Direction.SendEqSendRaised) {

                        // True when any of the three send flags is present. With pattern 3 it
                        // sends the event to the solicit-response check below.
                        var modified = eventDirection.HasFlag(EventDirection.SendRaised) || eventDirection.HasFlag(EventDirection.SendOutPassThruM) || eventDirection.HasFlag(EventDirection.SendOutPassThru);
                        // The first match among the following branches wins.
                        if (eventDirection == EventDirection.ReceiveRaised && exchangePatternValue == 1) {
                            // Quick Fix for OrchestrationSend EventType Broken in BizTalk ETW
                            // Orchestration Directed Receive Out of Send Port
                            eventDirection |= EventDirection.ReceiveOutPassThruF;
                        }
                        else if (modified && exchangePatternValue == 3) {
                            // Read only for pattern 3 with a send flag.
                            var response = Gallerel.Libraries.Common.Data.DataDictionary.GetStringValueFromDictionary(contextProperties, "http://schemas.microsoft.com/BizTalk/2003/system-properties#IsSolicitResponse");

                            // Matched against "true" by Strings.Compare. SendRaised with "true"
                            // becomes SendRaised | SendResponseInPassThru; any other value gives
                            // SendRaised | ReceiveInPassThruM.
                            if (Strings.Compare(response, "true", true)) {
                                // Response branch.
                                eventDirection |= EventDirection.SendResponseInPassThru;
                            }
                            else {
                                // Non-response branch.
                                eventDirection |= EventDirection.ReceiveInPassThruM;
                            }

                        }
                        else if (eventDirection == EventDirection.ReceiveRaised && exchangePatternValue == 4) {
                            // Multicast - Directed
                            var interchangeSequenceNumber = Gallerel.Libraries.Common.Data.DataDictionary.GetStringValueFromDictionary(contextProperties, "http://schemas.microsoft.com/BizTalk/2003/system-properties#InterchangeSequenceNumber");

                            // An empty or missing InterchangeSequenceNumber adds the M flag; any
                            // value adds the F flag.
                            if (string.IsNullOrEmpty(interchangeSequenceNumber)) {
                                // Orchestration send multicast
                                eventDirection |= EventDirection.ReceiveOutPassThruM;
                            }
                            else {
                                // Directed Send
                                eventDirection |= EventDirection.ReceiveOutPassThruF;
                            }
                        }
                        else if (eventDirection == EventDirection.SendRaised && exchangePatternValue == 4) {
                            // Multicast - Directed
                            eventDirection |= EventDirection.SendInPassThruF;
                        }
                    }
                }
                else {
                    // Without a usable pattern, flags come from the original raised flag and from
                    // the end point direction, each OR'ed in. SendRaised on a receive end point
                    // gets both ReceiveOutPassThru and ReceiveInPassThru.
                    if (messageToProcess.EventDirection.Value.HasFlag(EventDirection.SendRaised))
                        eventDirection |= EventDirection.ReceiveOutPassThru;
                    else if (messageToProcess.EventDirection.Value.HasFlag(EventDirection.ReceiveRaised))
                        eventDirection |= EventDirection.ReceiveInPassThru;

                    // Adding a flag that is already set leaves the value unchanged.
                    if (messageToProcess.EndPointDirection == Direction.Send || messageToProcess.EndPointDirection == Direction.SendEqSendRaised)
                        eventDirection |= EventDirection.ReceiveOutPassThru;

                    // The receive side adds ReceiveInPassThru whether or not it was already added
                    // above.
                    if (messageToProcess.EndPointDirection == Direction.Receive || messageToProcess.EndPointDirection == Direction.ReceiveEqReceiveRaised)
                        eventDirection |= EventDirection.ReceiveInPassThru;
                }
            }
            else if (messageToProcess.EndPointDirection == Direction.Receive) {
                // Must be Directed Receive since we don't have context properties for Passthru detection

                if (eventDirection == EventDirection.ReceiveRaised) {
                    // Only Direction.Receive matches here; ReceiveEqReceiveRaised, which the
                    // context branch accepts, keeps the raised value without extra flags.
                    eventDirection |= EventDirection.ReceiveInPassThruF;
                }

                // Send-raised event seen on a receive end point.
                if (eventDirection == EventDirection.SendRaised) {
                    // Log End on Receive, find nearest in Receive Port or Orchestration
                    eventDirection |= EventDirection.SendInPassThruF;
                }
            }
            else if (messageToProcess.EndPointDirection == Direction.Send) {
                // Must be Directed Send since we don't have context properties for Passthru detection
                if (eventDirection == EventDirection.ReceiveRaised) {
                    // Log send (Orchestration) of type ReceiveOut and message direction to be In.
                    eventDirection |= EventDirection.ReceiveOutPassThruF;
                }

                // Send-raised on a send end point gets ReceiveInPassThruM.
                if (eventDirection == EventDirection.SendRaised) {
                    // Log End on Send port - Find nearest Send
                    eventDirection |= EventDirection.ReceiveInPassThruM;
                }
            }

            // Written back only in this branch; events from other agents or without a direction
            // keep their value.
            messageToProcess.EventDirection = eventDirection;
        }
    }

    /// <summary>
    /// Get Body Size for Event
    /// </summary>
    /// <param name="eventToProcess"></param>
    /// <returns></returns>
    private long? GetAndUpdateBodySize(EventToProcess eventToProcess) {

        // Sum over all bodies; a body whose read fails adds nothing.
        long totalSize = 0;

        // Events without bodies return null at the end.
        if (eventToProcess.BodiesToProcess != null && eventToProcess.BodiesToProcess.Count > 0) {
            // Reused for each body in turn.
            StreamReader streamReader = null;

            // Each body is measured separately.
            foreach (var bodyToProcess in eventToProcess.BodiesToProcess) {
                // A failure on one body does not stop the others.
                try {
                    // Comes from the body cache when possible, so measuring does not decompress
                    // the same body twice.
                    streamReader = GetMessageStreamReader(eventToProcess, bodyToProcess);
                    // Null for bodies without stored data; they add nothing.
                    if (streamReader != null) {

                        // Set by one of the branches below.
                        long size;

                        // Fragmented bodies are measured but their stored size is never updated.
                        if (bodyToProcess.IsFragmented) {
                            // Get Length of Fragmented Message
                            try {
                                // Length throws on a stream that cannot seek or is disposed; the
                                // catch re-reads the parts.
                                size = streamReader.BaseStream.Length;
                            }
                            catch {
                                // Stream is no longer readable, read the message parts again
                                using (var fragmentedMessageStream = new MessageDataPartStream(this._connectionString, eventToProcess.MessageGUID.Value, _domainUser, eventToProcess.LogDatabase))
                                // Get Message Body
                                using (var partStreamReader = fragmentedMessageStream.GetMessageBodyStream()) {
                                    // Reads the whole rebuilt body into a string.
                                    var message = partStreamReader.ReadToEnd();
                                    // String length counts UTF-16 characters, so for multi-byte
                                    // content it differs from the byte count.
                                    size = message.Length;
                                }
                            }
                        }
                        else {
                            // Get decompressed uncompressed length
                            using (var decompressedMessageStream = new DTASpyDecompressor().DecompressMessageStream(bodyToProcess.Body.Value)) {
                                // The body is decompressed again to read UncompressedLength. The
                                // check is an exact type match, so a subclass takes the else path.
                                if (decompressedMessageStream.GetType() == typeof(BizTalkMessagePartStream)) {
                                    // Uncompressed length as reported by the part stream.
                                    size = ((BizTalkMessagePartStream)decompressedMessageStream).UncompressedLength;
                                }
                                else {
                                    // Falls back to the length of the cached reader's stream.
                                    size = streamReader.BaseStream.Length;
                                }
                            }

                            // Update body size if changed
                            if (bodyToProcess.Size != size) {
                                // Written to the database and to the object only when the size
                                // changed. This write is not part of the transaction in
                                // ManageSFVForEvent.
                                this._messageDataManager.Update(eventToProcess.LogDatabase, eventToProcess.MessageGUID.Value, bodyToProcess.BodyId, size);
                                // Keeps the in-memory body in step with the stored size.
                                bodyToProcess.Size = size;
                            }
                        }

                        // Added only when the reader was found and measured.
                        totalSize += size;
                    }
                }
                catch (Exception ex) {
                    // The failing reader is dropped from the cache so a later read starts fresh.
                    // Its size is left out of the total and the next body is tried.
                    if (this._currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
                        // Removes the stale entry for this body.
                        _currentMessageBodies.Remove(bodyToProcess.BodyId);
                    }

                    // Logged per failing body, naming the event.
                    _logger.LogError(ex, "There is a problem to get the body size for event: {EventId}", eventToProcess.EventId);
                }
            }
        }

        // A total of 0, from no readable bodies, becomes null so callers treat the size as
        // unknown.
        if (totalSize > 0) {
            // Sum of all measured bodies.
            return totalSize;
        }

        // No body could be measured.
        return null;
    }

    /// <summary>
    /// Save compressed context information for event if it's not the default context. Needed to Reinit Event!
    /// </summary>
    /// <param name="messageToProcess">The message to process.</param>
    /// <param name="context">The context.</param>
    private void SaveCompressedContext(EventToProcess messageToProcess, IDictionary<string, string> context) {
        // A new compressor for each call.
        var compressor = new DTASpyCompressor();

        // Compresses the context as it is after filtering.
        var contextInfoData = compressor.CompressContext(context);

        // Add Context to Database
        _messageContextsContext.Update(contextInfoData, messageToProcess.MessageGUID.Value, messageToProcess.LogDatabase);
    }

    #region MessageType
    /// <summary>
    /// Get Message Type from Database or BizTalk Tracking Database
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="contextProperties"></param>
    /// <param name="messageToProcess"></param>
    /// <returns></returns>
    internal virtual int CreateMessageTypeIfNotExists(LogAuditHelper logAuditHelper, IDictionary<string, string> contextProperties, ref EventToProcess messageToProcess) {

        // Kept to tell later whether the resolved name differs from the stored one.
        string orgMessageTypeName = messageToProcess.OriginalMessageTypeName;

        try {

            // Starts as the stored name and is replaced by any later source.
            string actualMessageTypeName = orgMessageTypeName;

            // Get MessageTypeName
            string messageTypeNameFromContext = null;

            // Three keys are tried in order; any non-blank value becomes the name and skips the
            // body and BizTalk lookups below.
            if (contextProperties != null) {
                // First key for the message type name.
                messageTypeNameFromContext = contextProperties.GetStringValueFromDictionary(DefaultContextProperties.MessageTypeName);
            
                // Blank from the first key moves on to the second key.
                if (string.IsNullOrWhiteSpace(messageTypeNameFromContext))
                    messageTypeNameFromContext = contextProperties.GetStringValueFromDictionary(DefaultContexProperties.MessageTypeName);

                // MessageTypeName
                if (!string.IsNullOrWhiteSpace(messageTypeNameFromContext)) {
                    // A name from the first two keys is used as it is.
                    actualMessageTypeName = messageTypeNameFromContext;
                }
                else {
                    // Third key for the message type name.
                    messageTypeNameFromContext = contextProperties.GetStringValueFromDictionary(DefaultContexProperties.MessageTypeNameFromBizTalk);
                    
                    // A name from the third key also ends the context lookup.
                    if (!string.IsNullOrWhiteSpace(messageTypeNameFromContext)) {
                        // Used as the resolved name.
                        actualMessageTypeName = messageTypeNameFromContext;
                    }
                }
            }

            // Get the MessageTypeName using Context Properties (BizTalk MetaData) from stored message if no "custom" MessageTypeName was found in Context Properties
            if (string.IsNullOrWhiteSpace(messageTypeNameFromContext)) {

                // Body inspection needs the context flag, so it never runs when no context is
                // given.
                if (contextProperties != null) {

                    // Flag saying the name must be read from the body.
                    var requiredToCheckBody = contextProperties.GetStringValueFromDictionary(DefaultContextProperties.MessageTypeExtractFromBody);

                    // Second key for the same flag.
                    if (string.IsNullOrWhiteSpace(requiredToCheckBody))
                        requiredToCheckBody = contextProperties.GetStringValueFromDictionary(DefaultContexProperties.MessageTypeExtractFromBody);

                    // bool.TryParse accepts "true" in any letter case with surrounding whitespace;
                    // any other value skips the body check.
                    if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0 &&
                        bool.TryParse(requiredToCheckBody, out bool result) &&
                        result) {

                        // Bodies are tried in order and the first one that yields a name wins.
                        foreach (var bodyToProcess in messageToProcess.BodiesToProcess) {
                            // Resolved without a message type id and without a warnings builder,
                            // so encoding warnings are only logged.
                            var bodyEncoding = ResolveBodyEncoding(messageToProcess, bodyToProcess, contextProperties, null, null);

                            // True when XML, JSON or EDIFACT parsing produced a name.
                            if (GetMessageTypeName(ref messageToProcess, bodyToProcess, bodyEncoding, out var parsedMessageTypeName)) {
                                // The body name replaces the stored one.
                                actualMessageTypeName = parsedMessageTypeName;
                                // Later bodies are not inspected.
                                break;
                            }
                        }
                    }

                }

                // If Message is from BizTalk, get Message Type Name through Context Properties or XPath from Message Body
                if (_logAgentManager.IsLogAgentBizTalkLogAgent(messageToProcess.LogAgentValueId)) {

                    // Checked without a lock, so the helper is created on first use per instance.
                    if (messageProcessingBizTalkHelper == null) {
                        // Built from this helper's logger, connection string and domain user.
                        messageProcessingBizTalkHelper = new MessageProcessingBizTalkHelper(_logger, _connectionString, _domainUser);
                    }

                    // The BizTalk helper gets the name from the body step and may replace it;
                    // messageTypeNameFromContext is passed by ref and may change too.
                    actualMessageTypeName = messageProcessingBizTalkHelper.ResolveMessageTypeFromBizTalk(contextProperties, ref messageToProcess, orgMessageTypeName, actualMessageTypeName, ref messageTypeNameFromContext);

                }
            }

            // No name at all falls back to the stored id, or 0 for unknown.
            if (string.IsNullOrWhiteSpace(actualMessageTypeName)) {
                // 0 when the event had no id either.
                return messageToProcess.MessageTypeId ?? 0;
            }
            else {

                // A stored id is reused when the name still equals the original, which skips the
                // lookup and the lock.
                if (messageToProcess.MessageTypeId != null && messageToProcess.MessageTypeId > 0 && actualMessageTypeName == orgMessageTypeName) {
                    // Stored id, unchanged.
                    return messageToProcess.MessageTypeId.Value;
                }

                // Cache database lookup
                lock (_messageTypes) {
                    // Check, create and add happen under one lock, so two threads seeing a new
                    // name create it once.
                    if (!_messageTypes.ContainsKey(actualMessageTypeName)) {
                        // Creates the message type in the database when it does not exist yet.
                        var messageType = _messageTypeManager.CreateIfNotExists(actualMessageTypeName, logAuditHelper.CorrelationId.Value);

                        // Without an id nothing is cached, and the indexer below throws
                        // KeyNotFoundException, which the catch turns into 0.
                        if (messageType.MessageTypeId.HasValue) {
                            // The id is cached under the resolved name.
                            var value = messageType.MessageTypeId.Value;

                            // Added while the lock is held.
                            _messageTypes.TryAdd(actualMessageTypeName, value);
                        }
                    }
                }
     
                // Read outside the lock; entries are never removed, so a present key stays
                // present.
                return _messageTypes[actualMessageTypeName];
            }
        }
        catch (Exception ex) {
            // The text names the event and its original message type.
            var logText = $"Failed to create and/or identify Message Type for EventId='{messageToProcess.EventId}', MessageGUID='{messageToProcess.MessageGUID}', OriginalMessageTypeName='{messageToProcess.OriginalMessageTypeName}'.";
            // Logged with the exception.
            _logger.LogError(ex, logText);

            // Save Error to Audit Log
            this._auditManager.Save(
                logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed));

            // Callers continue with message type 0 instead of failing.
            return 0;
        }
    }

    /// <summary>
    /// Get Message Type in Body (XML, JSON, EDIFACT)
    /// </summary>
    /// <param name="messageToProcess"></param>
    /// <param name="bodyToProcess"></param>
    /// <param name="bodyEncoding"></param>
    /// <param name="messageTypeName"></param>
    /// <returns></returns>
    private bool GetMessageTypeName(ref EventToProcess messageToProcess, BodyToProcess bodyToProcess, MessageEncodingType bodyEncoding, out string messageTypeName) {

        // Stays null when every parser fails.
        messageTypeName = null;

        // Process XML
        try {
            // Encoded bodies are turned into UTF-8 before parsing; otherwise the cached reader is
            // used.
            var stream = GetDecodedMessageStreamReader(messageToProcess, bodyToProcess, bodyEncoding, null);
            // CloseInput false keeps the cached reader open when the XmlReader is disposed. DTDs,
            // comments and processing instructions are skipped.
            using (var reader = System.Xml.XmlReader.Create(stream,
                       new System.Xml.XmlReaderSettings {
                           CloseInput = false,
                           CheckCharacters = true,
                           ConformanceLevel = ConformanceLevel.Document,
                           DtdProcessing = DtdProcessing.Ignore,
                           IgnoreComments = true,
                           IgnoreProcessingInstructions = true,
                           IgnoreWhitespace = true,
                           ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None,
                           ValidationType = System.Xml.ValidationType.None
                       })) {

                // Moves to the root element. Its namespace and local name form the type name.
                reader.MoveToContent();

                // A root Order in namespace urn:a gives "urn:a#Order"; with no namespace it is
                // just "Order".
                messageTypeName = reader.NamespaceURI + (string.IsNullOrEmpty(reader.NamespaceURI) ? string.Empty : "#") + reader.LocalName;

                // Flag set on the event for later steps.
                messageToProcess.IsProbablyXML = true;

                // XML wins over JSON and EDIFACT.
                return true;
            }
        }
        catch {
            // The failed parse may have consumed the reader, so it is evicted and the next read
            // starts fresh.
            if (this._currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
                _currentMessageBodies.Remove(bodyToProcess.BodyId);
            }
            // Ignore
        }

        // The whole body is read once into a string, and JSON and EDIFACT both parse this string.
        var body = GetDecodedMessageStreamReader(messageToProcess, bodyToProcess, bodyEncoding, null).ReadToEnd();

        // Process JSON
        try {
            // Throws for text that is not JSON.
            var token = Newtonsoft.Json.Linq.JToken.Parse(body);

            // Set whenever the body parses as JSON, even if no type name is found.
            messageToProcess.IsProbablyJSON = true;

            // Collects the tokens matched by the path .$schema.
            var allTokens = token.SelectTokens(".$schema");

            // A non-string token makes the cast throw, which the catch treats like no match. The
            // first distinct trimmed value is used.
            var messageTypeFromJson = allTokens.Select(s => ((string)s).Trim()).Distinct().FirstOrDefault();

            // An empty result falls through to EDIFACT.
            if (!string.IsNullOrEmpty(messageTypeFromJson)) {
                // Value taken from the JSON body.
                messageTypeName = messageTypeFromJson;
                // JSON result returned.
                return true;
            }
        }
        catch {
            // Evicts the cached reader after a failed JSON parse.
            if (this._currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
                _currentMessageBodies.Remove(bodyToProcess.BodyId);
            }
            // Ignore
        }

        // Process EDIFACT
        try {
            // The inner catch ignores EDIFACT failures; the outer catch logs anything that escapes
            // it.
            try {
                // Stays empty unless the body starts with UNA.
                var editHeader = "";
                // Only when Strings.Compare matches the first three characters with "UNA" are the
                // first nine characters passed to the parser as the header.
                if (body
                    .Length >= 9 && Strings
                    .Compare(body.Substring(0, 3), "UNA") && body
                    .Substring(0, 9)
                    .Length == 9) {
                    // Nine characters taken from the start of the body.
                    editHeader = body.Substring(0, 9);
                }

                // Built with the header, or an empty string.
                var ediParser = new EDIParser(editHeader);

                // Get only UNH header info
                IDictionary<string, string> parsedUnhHeader = ediParser.ParseEdifactUNHHeader(body);

                // Null when no UNH header was found.
                if (parsedUnhHeader != null) {
                    // Set Parse string
                    
                    string parseString = _cache.GetOrAdd(SystemParameterKeys.EDIMessageTypeParseString, () => {
                        // Read from system parameters and cached for 5 minutes.
                        return _systemParameterManager.GetByKey(SystemParameterKeys.EDIMessageTypeParseString).Value;
                    }, DateTimeOffset.Now.AddMinutes(5));

                    // Names become format indexes. MessageTypeSubFunctionIdentification is
                    // replaced before MessageType, so the shorter name does not eat the start of
                    // the longer one: "{MessageType}_{MessageVersionNumber}" becomes "{1}_{2}".
                    parseString = parseString.Replace("MessageReferenceNumber", "0")
                        .Replace("MessageTypeSubFunctionIdentification", "7")
                        .Replace("MessageType", "1")
                        .Replace("MessageVersionNumber", "2")
                        .Replace("MessageReleaseNumber", "3")
                        .Replace("ControllingAgencyCoded", "4")
                        .Replace("AssociationAssignedCode", "5")
                        .Replace("CodeListDirectoryVersionNumber", "6");

                    // The eight values fill indexes 0 to 7 in the order above, so "{1}_{2}" with
                    // type ORDERS and version D gives "ORDERS_D". A missing header key throws
                    // KeyNotFoundException, caught below.
                    messageTypeName = string.Format(parseString
                        , parsedUnhHeader["MessageReferenceNumber"]
                        , parsedUnhHeader["MessageType"]
                        , parsedUnhHeader["MessageVersionNumber"]
                        , parsedUnhHeader["MessageReleaseNumber"]
                        , parsedUnhHeader["ControllingAgencyCoded"]
                        , parsedUnhHeader["AssociationAssignedCode"]
                        , parsedUnhHeader["CodeListDirectoryVersionNumber"]
                        , parsedUnhHeader["MessageTypeSubFunctionIdentification"]);

                    // Only a non-empty name counts.
                    if (!string.IsNullOrEmpty(messageTypeName)) {
                        // EDIFACT result returned.
                        return true;
                    }
                }
            }
            catch {
                // Evicts the reader after a failed EDIFACT parse.
                if (this._currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
                    _currentMessageBodies.Remove(bodyToProcess.BodyId);
                }
                // Ignore
            }
        }
        catch (Exception ex) {
            // Evicts the reader and logs the failure.
            if (this._currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
                _currentMessageBodies.Remove(bodyToProcess.BodyId);
            }
            // The log names the event, its original message type and whether the body is
            // fragmented.
            _logger.LogError(ex, $"GetMessageTypeName: Failed to find Message Type. OriginalMessageType='{messageToProcess.OriginalMessageTypeName}', IsFragmented='{bodyToProcess.IsFragmented}', EventId='{messageToProcess.EventId}'.");
        }

        // False when no parser produced a name.
        return false;
    }

    #endregion MessageType

    #region SearchFieldValues
    /// <summary>
    /// Extract values for keys from Context Values
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="searchFields"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="contextProperties"></param>
    protected virtual Dictionary<int, HashSet<string>> ExtractSearchFieldValuesFromContextKey(ref LogAuditHelper logAuditHelper, IList<SearchField> searchFields, EventToProcess messageToProcess, ref Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IDictionary<string, string> contextProperties) {

        // Values per search field id; the HashSet drops duplicate values.
        var searchFieldValuesToInsert = new Dictionary<int, HashSet<string>>();

        // Get all Search Field Expressions
        foreach (var searchFieldExpression in GetSearchFieldExpressions(searchFields, 1, defaultContextPropertyValues.MessageTypeId)) {

            // One failing expression does not stop the rest.
            try {
                // The expression text is used as an exact context key.
                if (contextProperties != null && contextProperties.TryGetValue(searchFieldExpression.Expression, out var contextValue)) {
                    // A blank value counts as missing.
                    if (!string.IsNullOrWhiteSpace(contextValue)) {

                        // Several expressions for the same search field merge into one set. Two
                        // expressions both yielding "A1" store it once.
                        if (searchFieldValuesToInsert.ContainsKey(searchFieldExpression.SearchFieldId)) {
                            // Added to the existing set for this search field.
                            searchFieldValuesToInsert[searchFieldExpression.SearchFieldId].Add(contextValue ?? string.Empty);
                        }
                        else {
                            // First value for this search field.
                            searchFieldValuesToInsert.Add(searchFieldExpression.SearchFieldId, new HashSet<String>() {
                                contextValue ?? string.Empty
                            });
                        }
                        // Skips the handling for missing keys.
                        continue;
                    }
                }
        
                // A missing key on a non-global expression without SuppressWarnings lowers the
                // state to warnings and writes an audit entry. With SuppressWarnings it is only an
                // info log. Global expressions are ignored.
                if (!searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings) {
                    // Raises the state unless it is already Failed.
                    defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

                    // The text names the key, the search field and the event.
                    var logText = $"The context key '{searchFieldExpression.Expression}' could not be found in within Context Values, SearchFieldId='{searchFieldExpression.SearchFieldId}', EventId='{messageToProcess.EventId}'";
                    // Logged as a warning.
                    _logger.LogWarning(logText);

                    // Save Error to Audit Log
                    this._auditManager.Save(
                        logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Warning));
                }else if (!searchFieldExpression.IsGlobal) {
                    // Just for information that the SFE/SFEG is used
                    var logText = $"The context key '{searchFieldExpression.Expression}' could not be found in within Context Values, SearchFieldId='{searchFieldExpression.SearchFieldId}', EventId='{messageToProcess.EventId}'";
                    // Info only; the state is not changed.
                    _logger.LogInformation(logText);
                }
            }
            catch (Exception ex) {
                // An exception only lowers the state to warnings; the event does not fail.
                defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

                // The text names the key, the search field, the event and the error.
                var logText = $"Failed to extract context key '{searchFieldExpression.Expression}' from Context Values, SearchFieldId='{searchFieldExpression.SearchFieldId}', EventId='{messageToProcess.EventId}', Error='{ex.Message}'";
                // Logged with the exception.
                _logger.LogError(ex, logText);

                // Save Error to Audit Log
                this._auditManager.Save(
                    logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed));
            }
        }

        // Also handed to the plugin step, which adds to the same sets.
        return searchFieldValuesToInsert;
    }

    /// <summary>
    /// Returns the new state and the caller assigns it. Failed stays Failed; any other state,
    /// ExcludedxCounted included, becomes CountedxWithWarnings.
    /// </summary>
    private ProcessingState SetCompletedWithWarnings(Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues)
    {
        // Don't escalate if the change is to lower in importance
        if (defaultContextPropertyValues.ProcessingState != ProcessingState.Failed)
        {
            // Every state other than Failed ends up here.
            return ProcessingState.CountedxWithWarnings;
        }

        // Failed is kept.
        return defaultContextPropertyValues.ProcessingState;
    }
    /// <summary>
    /// Extract values from Plugins if needed
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="valuesList"></param>
    /// <param name="searchFields"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="processingPlugins"></param>
    /// <param name="contextProperties"></param>
    /// <returns></returns>
    protected async Task<(Dictionary<int, HashSet<string>>, Libraries.DAL.Base.DefaultContextPropertyValues)> GetSearchFieldValuesFromPlugins(LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, IList<SearchField> searchFields, EventToProcess messageToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IEnumerable<ProcessingPlugin> processingPlugins, IDictionary<string, string> contextProperties) {

        // Expressions are collected per plugin whose type has an id, whether or not the plugin
        // loaded. An expression whose plugin did not load is later reported as a missing plugin
        // and fails the event.
        List<SearchFieldExpression> pluginCollectionIdsForUdf = GetSearchFieldExpressionsByMessageType(searchFields, defaultContextPropertyValues.MessageTypeId, processingPlugins);

        // Errors found while processing
        StringBuilder errors = new();

        // Warnings when extracting Search Field Values
        StringBuilder warnings = new();

        // Without plugin expressions no body is touched.
        if (pluginCollectionIdsForUdf.Count > 0) {

            // Only body 0 is passed to plugins; events with bodies but no body 0 get no plugin
            // extraction. Events without bodies still run the plugins with a null reader.
            if (messageToProcess.BodiesToProcess != null && messageToProcess.BodiesToProcess.Count > 0) {
                // Each body 0 is handled in turn.
                foreach (var bodyToProcess in messageToProcess.BodiesToProcess.Where(b => b.BodyId == 0)) {

                    // Resolved with the message type id; encoding problems go into warnings.
                    var bodyEncoding = ResolveBodyEncoding(messageToProcess, bodyToProcess, contextProperties, defaultContextPropertyValues.MessageTypeId, warnings);

                    // Encoded bodies are turned into UTF-8 before the plugins see them.
                    var streamReader = GetDecodedMessageStreamReader(messageToProcess, bodyToProcess, bodyEncoding, warnings);
          
                    (valuesList, defaultContextPropertyValues) =
                        await ExtractSearchFieldValuesFromPlugins(logAuditHelper, valuesList, messageToProcess,
                            defaultContextPropertyValues, processingPlugins, pluginCollectionIdsForUdf, streamReader,
                            contextProperties, errors, warnings);

                }
            }
            else {
                (valuesList, defaultContextPropertyValues) = await ExtractSearchFieldValuesFromPlugins(logAuditHelper, valuesList, messageToProcess, defaultContextPropertyValues, processingPlugins, pluginCollectionIdsForUdf, null, contextProperties, errors, warnings);
            }
        }

        // Errors are logged and audited here. The Failed state was already set where the error was
        // recorded, or not at all for failing plugin calls.
        if (errors.Length > 0) {
            // Errors. Set Failed and mark in notification.
            _logger.LogError(errors.ToString());

            // Audit entry at Failed level.
            this._auditManager.Save(
                logAuditHelper.CreateLog(errors.ToString(), LogAuditStatus.Failed, LogAuditLevel.Failed));

        }

        // Any warning lowers the state to CountedxWithWarnings unless it is Failed.
        if (warnings.Length > 0 ) {
            // Raises the state for the warnings collected.
            defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

            // All warnings are logged as one message.
            _logger.LogWarning(warnings.ToString());

            // Save Error to Audit Log
            this._auditManager.Save(
                logAuditHelper.CreateLog(warnings.ToString(), LogAuditStatus.Failed, LogAuditLevel.Warning));
        }

        // The dictionary and the values object are the same instances that came in, changed in
        // place.
        return (valuesList, defaultContextPropertyValues);
    }

    /// <summary>
    /// Get SearchFieldExpressions by Message Type
    /// </summary>
    /// <param name="searchFields"></param>
    /// <param name="messageTypeId"></param>
    /// <param name="pluginSearchFieldExpressionTypes"></param>
    /// <returns></returns>
    private List<SearchFieldExpression> GetSearchFieldExpressionsByMessageType(IList<SearchField> searchFields, int messageTypeId, IEnumerable<ProcessingPlugin> pluginSearchFieldExpressionTypes) {

        // Filled in plugin order.
        List<SearchFieldExpression> pluginsSearchFieldExpressions = new();
        // Each plugin adds its own expressions.
        foreach (var pluginsearchFieldExpressionType in pluginSearchFieldExpressionTypes) {

            // Plugins without an expression type id are ignored.
            if (pluginsearchFieldExpressionType.SearchFieldExpressionType?.SearchFieldExpressionTypeId == null)
                continue;

            // The id used to filter expressions.
            var searchfieldExpressionTypeId = pluginsearchFieldExpressionType.SearchFieldExpressionType.SearchFieldExpressionTypeId.Value;

            // Expressions of this type that are global or belong to the message type.
            var searchFieldExpressions = GetSearchFieldExpressions(searchFields, searchfieldExpressionTypeId, messageTypeId);

            // Add all SearchFieldExpressions found, this should pass A LOT of times on an environment
            foreach (var searchFieldExpression in searchFieldExpressions) {
                // When two plugins share a type id, their expressions are added twice and run
                // twice; the HashSet keeps the values single.
                pluginsSearchFieldExpressions.Add(searchFieldExpression);
            }

        }

        // May be empty.
        return pluginsSearchFieldExpressions;
    }

    /// <summary>
    /// Nice for calling plugins with additional data to chose how to implement parsing.
    /// </summary>
    /// <param name="eventToProcess"></param>
    /// <returns></returns>
    private Dictionary<string, object> GetFieldValues(EventToProcess eventToProcess) {

        // A new dictionary on every plugin call. Directions are passed as their enum names through
        // ToString, and the other values are boxed.
        return new Dictionary<string, object> {
            { nameof(eventToProcess.EventId), eventToProcess.EventId},
            { nameof(eventToProcess.LogDateTime), eventToProcess.LogDateTime},
            { nameof(eventToProcess.MessageGUID), eventToProcess.MessageGUID},
            { nameof(eventToProcess.LocalInterchangeId), eventToProcess.LocalInterchangeId},
            { nameof(eventToProcess.ApplicationInterchangeId), eventToProcess.ApplicationInterchangeId},
            { nameof(eventToProcess.TotalSize), eventToProcess.TotalSize},
            { nameof(eventToProcess.EndPointDirection), eventToProcess.EndPointDirection.ToString()},
            { nameof(eventToProcess.EventDirection), eventToProcess.EventDirection.ToString()},
            { nameof(eventToProcess.OriginalMessageTypeName), eventToProcess.OriginalMessageTypeName},
        };
    }

    /// <summary>
    /// Returns def when the key is missing or conversion fails. For example, a Guid string converts
    /// to Guid, and "Send" converts to Direction.Send.
    /// </summary>
    private T GetValueOrDefault<T>(Dictionary<string, object> dict, string key, T def) {

        // Target type, compared with the boxed value's type.
        var type = typeof(T); // Fast, as the value is already boxed inside current runtime type
        // Any failure returns def.
        try {
            // A missing key returns def.
            if (dict.ContainsKey(key)) {
                // The boxed value for this key.
                var value = dict[key];

                // A null value throws here, and the empty catch returns def.
                var valueType = value.GetType();

                // An exact type match is just unboxed.
                if (valueType == type) {
                    // Unboxed with no conversion.
                    return (T)value;
                }

                // A DateTime is widened to DateTimeOffset, using its Kind for the offset.
                if (type == typeof(DateTimeOffset) && valueType == typeof(DateTime)) {

                    // Boxed through object so the generic cast compiles.
                    return (T)((object)new DateTimeOffset((DateTime)value));
                }
                /* For StringGuid support */
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                // Other cases go through the type's TypeConverter, such as a string into a Guid or
                // an enum.
                return (T)(converter.ConvertFrom(value));
            }
        }
        catch { }

        // Default value for a missing key or a failed conversion.
        return def;
    }

    /// <summary>
    /// Creates an event to process from the field values of an expression test.
    /// </summary>
    /// <param name="expressionTest"></param>
    /// <returns></returns>
    public EventToProcess NewEventToProcess(ExpressionTest expressionTest) {
        // Field values supplied by the expression test.
        var fieldValues = expressionTest.FieldValues;
        // Keys missing from the test fall back to empty guids, empty strings, 0, Unknown or
        // DateTimeOffset.MinValue.
        EventToProcess eventToProcess = new EventToProcess {
            EventId = GetValueOrDefault(fieldValues, nameof(EventToProcess.EventId), Guid.Empty),
            MessageGUID = GetValueOrDefault(fieldValues, nameof(EventToProcess.MessageGUID), Guid.Empty),
            LogDateTime = GetValueOrDefault(fieldValues, nameof(EventToProcess.LogDateTime), DateTimeOffset.MinValue),
            OriginalMessageTypeName = GetValueOrDefault(fieldValues, nameof(EventToProcess.OriginalMessageTypeName), string.Empty),
            LocalInterchangeId = GetValueOrDefault(fieldValues, nameof(EventToProcess.LocalInterchangeId), Guid.Empty),
            ApplicationInterchangeId = GetValueOrDefault(fieldValues, nameof(EventToProcess.ApplicationInterchangeId), string.Empty),
            TotalSize = GetValueOrDefault(fieldValues, nameof(EventToProcess.TotalSize), 0L),
            EndPointDirection = GetValueOrDefault(fieldValues, nameof(EventToProcess.EndPointDirection), Direction.Unknown),
            EventDirection = GetValueOrDefault(fieldValues, nameof(EventToProcess.EventDirection), EventDirection.Unknown),
            EndPointId = null,  // <== Will find one at runtime.
        };

        // EndPointId stays null, so GetLogPointKey would throw for this event.
        return eventToProcess;
    }


    /// <summary>
    /// Shape of a plugin call: plugin, expression, context and body copy, and the event's field
    /// values.
    /// </summary>
    private delegate object PluginWorkDelegate(ISearchFieldExpressionTypeBase plugin, string expression, IDictionary<string, object> contextPropertiesToPlugin, MemoryStream messageStreamToPlugin, IDictionary<string, object> fieldValues);


    /// <summary>
    /// Extracts Search Field Values using the processing plugins.
    /// </summary>
    /// <remarks>
    /// Made accessible for testing, non API stability garantuees
    /// </remarks>
    /// <param name="logAuditHelper"></param>
    /// <param name="valuesList"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="processingPlugins"></param>
    /// <param name="pluginCollectionIdsForUdf"></param>
    /// <param name="streamReader"></param>
    /// <param name="contextProperties"></param>
    /// <param name="errors"></param>
    /// <param name="warnings"></param>
    /// <returns></returns>

    public async Task<(Dictionary<int, HashSet<string>>, Libraries.DAL.Base.DefaultContextPropertyValues)> ExtractSearchFieldValuesFromPlugins(LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, EventToProcess messageToProcess, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IEnumerable<ProcessingPlugin> processingPlugins, List<SearchFieldExpression> pluginCollectionIdsForUdf, StreamReader streamReader, IDictionary<string, string> contextProperties, StringBuilder errors, StringBuilder warnings) {

        // One buffer with a copy of the body. Each expression later gets its own copy from it, and
        // it is disposed when all expressions are done.
        using (var messageStreamToPlugins = new MemoryStream()) {
            // Copy original message to a new MemoryStream so that multiple plugins can work on it.
            if (streamReader != null) {
                // Rewound before and after, so the cached reader is left at the start for later
                // readers.
                streamReader.BaseStream.Position = 0;
                // Copies the whole body into the shared buffer.
                streamReader.BaseStream.CopyTo(messageStreamToPlugins);
                // The cached stream is left at position 0.
                streamReader.BaseStream.Position = 0;
            }

            // Expressions run in list order and all add to the same value sets.
            foreach (var searchFieldExpression in pluginCollectionIdsForUdf) {
                
                // Find plugin based on SearchFieldExpressionTypeId
                var thePlugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType?.SearchFieldExpressionTypeId != null && p.SearchFieldExpressionType.SearchFieldExpressionTypeId.Value == searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId);

                // A missing plugin is handled in the else branch below.
                if (thePlugin != null) {

                    // Exceptions from any plugin call land in the catch below.
                    try {

                        // A deleted expression type fails the event and skips the expression, even
                        // though a plugin exists.
                        if (searchFieldExpression.SearchFieldExpressionType.IsDeleted) {

                            // Deleted expression types always fail the event.
                            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

                            // The text names the type and its id.
                            var logText = $"Gallerel Logging Service: The Search Field Expression Type '{searchFieldExpression.SearchFieldExpressionType.Name}' with id '{searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId}' is marked as deleted!";
                            // Logged as an error.
                            _logger.LogError(logText);

                            // Written straight to the audit log at Failed level, not through the
                            // errors builder.
                            _auditManager.Save(logText, LogAuditLevel.Failed);

                            // Skips to the next expression.
                            continue;
                        }

                        // A fresh copy for each expression, so a plugin that reads or changes its
                        // stream does not affect the next one.
                        using (var messageStreamToPlugin = new MemoryStream()) {

                            // Set to null below when there is no body.
                            MemoryStream ms = messageStreamToPlugin;

                            // Copy original message to a new MemoryStream so that multiple plugins can work on it.
                            if (streamReader != null) {
                                // The shared buffer is rewound before each copy.
                                messageStreamToPlugins.Position = 0;
                                // Copies the buffer into this expression's stream.
                                messageStreamToPlugins.CopyTo(ms);
                                // The plugin gets its copy at position 0.
                                ms.Position = 0;
                            }
                            else {
                                // Without a body, context plugins get a null stream.
                                ms = null;
                            }

                            // Only the plugin class's direct base type is compared. A class
                            // deriving through another class matches none of the checks below, and
                            // nothing is extracted for it.
                            var pluginType = thePlugin.Plugin.GetType();

                            var singleValuePluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldExpressionType);
                            var multipleValuesPluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldMultipleValuesExpressionType);
                            var contextBodyPluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType);
                            var contextBodyMultiplePluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyMultipleExpressionType);
                            var contextBodyResolverPluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyResolverExpressionType);
                            var contextBodyFieldPluginType = typeof(Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyFieldExpressionType);

                            // ==== Single Value
                            if (pluginType.BaseType == singleValuePluginType) {
                                // Single-value plugins need a body, so they are skipped without
                                // one.
                                if (streamReader == null)
                                    continue;

                                // Runs on this thread without a timeout. Exceptions go to the
                                // catch below.
                                valuesList = GetValueFromSingleValuePlugin(logAuditHelper, valuesList, searchFieldExpression, thePlugin.Plugin as ISearchFieldExpressionType, ms, messageToProcess, warnings);
                            }
                            // ==== Multiple Values
                            else if (pluginType.BaseType == multipleValuesPluginType) {
                                // Multiple-value plugins also need a body.
                                if (streamReader == null)
                                    continue;

                                (valuesList, defaultContextPropertyValues) = await GetValueFromMultipleValuesPlugin(logAuditHelper, valuesList, searchFieldExpression, thePlugin.Plugin as ISearchFieldMultipleValuesExpressionType, ms, defaultContextPropertyValues, messageToProcess, warnings);
                            }
                            // Get context
                            else {
                                // The context is copied into an array and then a new dictionary
                                // for each call, so a plugin cannot change the shared context. A
                                // null or empty context gives an empty dictionary.
                                var values = contextProperties == null || contextProperties.Count == 0 ? Array.Empty<KeyValuePair<string, string>>() : new KeyValuePair<string, string>[contextProperties.Count];

                                // CopyTo is skipped for an empty array.
                                if (values.Length > 0) {
                                    // Fills the array from the context.
                                    contextProperties.CopyTo(values, 0);
                                }

                                // ContextBody and Resolver plugins share one path and are called
                                // through ISearchFieldContextBodyExpressionType.
                                if (pluginType.BaseType == contextBodyPluginType || pluginType.BaseType == contextBodyResolverPluginType) {

                                    (valuesList, defaultContextPropertyValues) =
                                        await GetValueFromContextBodyPlugin(logAuditHelper, valuesList,
                                            thePlugin.Plugin as ISearchFieldContextBodyExpressionType,
                                            searchFieldExpression, ms, values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value), defaultContextPropertyValues, messageToProcess, warnings,
                                            DoWorkGetValueFromContextBodyPlugin);
                                }
                                // If this plugin doesn't work on multiple values
                                else if (pluginType.BaseType == contextBodyMultiplePluginType) {
                                    // ==== Context Body Multiple extraction
                                    valuesList = GetValueFromContextBodyMultiplePlugin(ref logAuditHelper, valuesList, searchFieldExpression,
                                        thePlugin.Plugin, ms, ref defaultContextPropertyValues,
                                        values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value), messageToProcess, warnings);
                                }
                                else if (pluginType.BaseType == contextBodyFieldPluginType) {
                                    (valuesList, defaultContextPropertyValues) =
                                        await GetValueFromContextBodyPlugin(logAuditHelper, valuesList,
                                            thePlugin.Plugin as ISearchFieldContextBodyFieldExpressionType,
                                            searchFieldExpression, ms, values.ToDictionary(kvp => kvp.Key, kvp => kvp.Value), defaultContextPropertyValues, messageToProcess, warnings, DoWorkGetValueFromContextBodyFieldPlugin);

                                }
                            }
                        }
                    }
                    catch (Exception ex) 
                    {
                        // Used in Unit Tests
                        if (_isTest && ex is Gallerel.Service.LoggingServiceCore.Exceptions.PluginExtractException)
                        {
                            // In tests this exception reaches the caller, which stops processing
                            // the remaining expressions.
                            throw;
                        }

                        // Value can't be extracted. Warning. Info if flag is set or required is not set
                        if (!searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings)
                        {
                            // Other exceptions lower the state to warnings and add an error text,
                            // for non-global expressions without SuppressWarnings only. Otherwise
                            // the failure is ignored.
                            defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

                            // Not needed when unit tests are executed
                            if (!_isTest)
                            {
                                // The text names the database, event, search field, plugin and
                                // full exception.
                                var logText =
                                    $"Gallerel Logging Service: Failed to extract value during the processing of message from log server='{messageToProcess.LogDatabase.Server}'. Log database='{messageToProcess.LogDatabase.Database}'. MessageTypeId='{defaultContextPropertyValues.MessageTypeId}'. OriginalMessageTypeName='{messageToProcess.OriginalMessageTypeName}'. EventId='{messageToProcess.EventId}', MessageGUID='{messageToProcess.MessageGUID}'. SearchFieldExpressionId='{searchFieldExpression.SearchFieldId}', Plugin Name='{thePlugin.Plugin.Name}', Plugin Guid='{thePlugin.Plugin.PluginGUID}' Exception details: {ex}";

                                // A blank line separates entries in the combined message.
                                if (errors.Length > 0)
                                {
                                    errors.AppendLine();
                                }

                                // Written to the log and audit by GetSearchFieldValuesFromPlugins.
                                errors.AppendLine(logText);
                            }
                        }
                    }
                }
                else {
                    // Plugin was not found. Mark processing state as failed and add info to Audit Log
                    defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

                    // A missing plugin always fails the event; the error text is left out in
                    // tests.
                    if (!_isTest)
                    {
                        // The text names the expression type id that has no plugin on this server.
                        var logText =
                            $"Gallerel Logging Service: Failed to extract value during the processing of message from log server='{messageToProcess.LogDatabase.Server}'. Log database='{messageToProcess.LogDatabase.Database}'. MessageTypeId='{defaultContextPropertyValues.MessageTypeId}'. OriginalMessageTypeName='{messageToProcess.OriginalMessageTypeName}'. EventId='{messageToProcess.EventId}', MessageGUID='{messageToProcess.MessageGUID}'. SearchFieldExpressionId='{searchFieldExpression.SearchFieldId}', Exception details: The plugin with id='{searchFieldExpression.SearchFieldExpressionType.SearchFieldExpressionTypeId}' is not available on the server.";

                        // A blank line separates entries in the combined message.
                        if (errors.Length > 0)
                        {
                            errors.AppendLine();
                        }

                        // Collected for the combined error message.
                        errors.AppendLine(logText);
                    }
                }
            }
        }

        // Both are the same instances that came in, changed in place.
        return (valuesList, defaultContextPropertyValues);
    }

    /* Note that no try/catch is used in these DoWork methods so that
     * we can see what exception was thrown, even if the Debugger does
     * not stop at the original throw statement, due to
     * 'Just My Code' / JMCStepping.
     */

    private List<string> DoWorkGetValueFromMultipleValuesPlugin(ISearchFieldExpressionTypeBase plugin, string expression, IDictionary<string, object> contextPropertiesToPlugin, MemoryStream messageStreamToPlugin, IDictionary<string, object> fieldValues) {
        // A plugin that does not implement the interface gives null and throws on the call; the
        // caller catches it.
        var pluginMultipleValues = plugin as ISearchFieldMultipleValuesExpressionType;
        // No context is passed to this plugin type, only the expression and body.
        return pluginMultipleValues.ExtractValuesFromMessage(expression, messageStreamToPlugin);
    }

    /// <summary>
    /// Steget får in MessageData för innevarande event i parametern messageStreamToPlugin (stepet ska dock inte manipulera strömmen)
    /// Steget har också tillgång till hela contextet för innevarande event i parametern contextPropertiesToPlugin (stepet ska dock inte manipulera strömmen)
    /// Som utdata från steget till systemet förväntas HashSet med värden som representerar de aktuella värden som steget har hittat i innehållet/contextet och som ska sparas för innevarande event.
    /// Steget ska alltid returnera en HashSet, men denna kan vara tom i de fall som steget inte hittar några värden.
    /// </summary>
    /// <param name="plugin"></param>
    /// <param name="expression"></param>
    /// <param name="contextPropertiesToPlugin"></param>
    /// <param name="messageStreamToPlugin"></param>
    /// <param name="fieldValues"></param>
    /// <returns></returns>
    private Task<HashSet<string>> DoWorkGetValueFromContextBodyPlugin(ISearchFieldExpressionTypeBase plugin, string expression, IDictionary<string, string> contextPropertiesToPlugin, MemoryStream messageStreamToPlugin, IDictionary<string, object> fieldValues) {
        // ExtractValuesFromEvent runs on the caller's thread, so the Task is already complete when
        // it is returned.
        var pluginContextBody = plugin as ISearchFieldContextBodyExpressionType;
        // Context and body copy are passed to the plugin.
        var extractedValues = pluginContextBody.ExtractValuesFromEvent(expression, contextPropertiesToPlugin, messageStreamToPlugin);
        // Wraps the finished result in a Task.
        return Task.FromResult(extractedValues);
    }
    
    /// <summary>
    /// Same as the context-body call, but the plugin also gets the event's field values.
    /// </summary>
    private Task<HashSet<string>> DoWorkGetValueFromContextBodyFieldPlugin(ISearchFieldExpressionTypeBase plugin, string expression, IDictionary<string, string> contextPropertiesToPlugin, MemoryStream messageStreamToPlugin, IDictionary<string, object> fieldValues) {
        // Cast with as, so a plugin of another kind gives null.
        var pluginContextBodyField = plugin as ISearchFieldContextBodyFieldExpressionType;
        // The field values are built by GetFieldValues for this call.
        var extractedValues = pluginContextBodyField.ExtractValuesFromEvent(expression, contextPropertiesToPlugin, messageStreamToPlugin, fieldValues);
        // Already complete when returned.
        return Task.FromResult(extractedValues);
    }

    /// <summary>
    /// Use winning value extraction value extracted/multiple SearchFieldExpressions pointing to the same SearchField.
    /// Warning logged if plugin fails and no value is extracted!
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="valuesList"></param>
    /// <param name="plugin"></param>
    /// <param name="searchFieldExpression"></param>
    /// <param name="messageStreamToPlugin"></param>
    /// <param name="contextPropertiesToPlugin"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="warnings"></param>
    /// <param name="pluginFunction"></param>
    /// <returns></returns>
    private async Task<(Dictionary<int, HashSet<string>>, Libraries.DAL.Base.DefaultContextPropertyValues)> GetValueFromContextBodyPlugin(LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, ISearchFieldExpressionTypeBase plugin, SearchFieldExpression searchFieldExpression, MemoryStream messageStreamToPlugin, IDictionary<string, string> contextPropertiesToPlugin, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, EventToProcess messageToProcess, StringBuilder warnings, Func<ISearchFieldExpressionTypeBase, string , IDictionary<string, string>, MemoryStream, IDictionary<string, object> , Task<HashSet<string>>> pluginFunction) {
        // Stays null when the plugin throws or times out.
        HashSet<string> extractedValues = null;
        // Counts the non-blank values the plugin returned, including ones already in the set.
        var addedValues = 0;
        // Added to the warning text when no values are found.
        string pluginException = string.Empty;
        try {
            // Wait for x second for the event.
            Task<HashSet<string>> task = pluginFunction.Invoke(plugin, searchFieldExpression.Expression, contextPropertiesToPlugin, messageStreamToPlugin, GetFieldValues(messageToProcess));

            // Whichever finishes first: the plugin task or a 60,000 ms (60 s) delay.
            if (await Task.WhenAny(task, Task.Delay(60000)) == task) {
                // Rethrows any exception from the plugin task.
                extractedValues = await task;
            }
            else {
                // Caught by the TimeoutException handler below.
                throw new TimeoutException($"Timeout extracting data from plugin");
            }
        }catch(Gallerel.Libraries.Plugins.Exceptions.PluginLoadReferenceException ex) {

            // An assembly problem in the plugin fails the event.
            _logger.LogError(ex, $"Problem with plugin '{plugin.Name}', searchFieldExpression: {searchFieldExpression.Expression}, SearchFieldExpressionId: {searchFieldExpression.SearchFieldExpressionId}, SearchFieldId: {searchFieldExpression.SearchFieldId}");
            // Load problems fail the event.
            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

            // Kept for the warning text below.
            pluginException = ex.Message;
        }
        catch (TimeoutException ex) {
            // A timeout fails the event as well.
            _logger.LogError(ex, $"TimeoutException from Plugin {plugin.Name}, searchFieldExpression: {searchFieldExpression.Expression}, SearchFieldExpressionId: {searchFieldExpression.SearchFieldExpressionId}, SearchFieldId: {searchFieldExpression.SearchFieldId}");
            // Timeouts fail the event.
            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

            // Kept for the warning text.
            pluginException = ex.Message;
        }
        catch (Exception ex) {
            // Any other exception is wrapped and thrown in tests. Otherwise only its message is
            // kept and the state is not set to Failed.
            if(_isTest) {
                // Throw, for test
                throw new PluginExtractException($"Failed with GetValueFromContextBodyPlugin", ex);
            }

            // Kept for the warning text.
            pluginException = ex.Message;
        }

        // Null after any caught exception.
        if (extractedValues != null) {
            foreach (var extractedValue in extractedValues) {
                // Blank values are skipped and not counted.
                if (!string.IsNullOrWhiteSpace(extractedValue)) {

                    // Exists. Overwrite
                    if (valuesList.ContainsKey(searchFieldExpression.SearchFieldId)) {

                        // Add merges into the existing set; nothing already there is removed.
                        valuesList[searchFieldExpression.SearchFieldId].Add(extractedValue);
                    }
                    else {
                        // First value for this search field.
                        valuesList.Add(searchFieldExpression.SearchFieldId, new HashSet<string>() { extractedValue });
                    }
                    // Counted even when the set already held the value.
                    addedValues++;
                }
            }
        }

        // No values added. Log warning if SFE is not IsGlobal - Or IsGlobal and the Plugin returned no values!
        if (addedValues == 0 && !searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings) {
            // Lowered to warnings even when an exception already set Failed;
            // SetCompletedWithWarnings keeps Failed.
            defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

            // In tests nothing is collected.
            if (!_isTest) {
                // Appended as ", Error='…'" only when an exception message was kept.
                pluginException = pluginException != string.Empty ? ", Error='" + pluginException + "'" : string.Empty;

                // The text names the plugin, expression, search field, message type and event.
                var logText = $"No values were extracted using plugin '{plugin.Name}', Expression='{searchFieldExpression.Expression}', SearchFieldId={searchFieldExpression.SearchFieldId}, MessageTypeId={defaultContextPropertyValues.MessageTypeId}, EventId='{messageToProcess.EventId}'{pluginException}";

                // A blank line separates entries.
                if (warnings.Length > 0) {
                    warnings.AppendLine();
                }
                // Collected warnings later lower the state in GetSearchFieldValuesFromPlugins.
                warnings.AppendLine(logText);
            }
        }

        // Same instances that came in.
        return (valuesList, defaultContextPropertyValues);
    }

    /// <summary>
    /// Use winning value extraction value extracted/multiple SearchFieldExpressions pointing to the same SearchField.
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="valuesList"></param>
    /// <param name="searchFieldExpression"></param>
    /// <param name="plugin"></param>
    /// <param name="messageStreamToPlugin"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="warnings"></param>
    private async Task<(Dictionary<int, HashSet<string>>, Libraries.DAL.Base.DefaultContextPropertyValues)> GetValueFromMultipleValuesPlugin(LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, SearchFieldExpression searchFieldExpression, ISearchFieldMultipleValuesExpressionType plugin, MemoryStream messageStreamToPlugin, Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, EventToProcess messageToProcess, StringBuilder warnings) {

        // Stays null after a timeout or a caught exception.
        List<string> extractedValues = null;
        // Counts the non-blank values returned.
        var addedValues = 0;

        // Kept for the warning text.
        string pluginException = string.Empty;

        System.IAsyncResult res = null;

        // Plugin errors are caught below.
        try {
            // Wait for N second for the Plugin to extract data and return
            Task<List<string>> task = Task.Run(() => {
                // Runs on the thread pool with no context, only the expression, body copy and
                // field values.
                return DoWorkGetValueFromMultipleValuesPlugin(plugin, searchFieldExpression.Expression, null, messageStreamToPlugin, GetFieldValues(messageToProcess));
            });

            // Result waits on this thread for up to 60 seconds, whichever of the plugin task and
            // the delay finishes first.
            if (Task.WhenAny(task, Task.Delay(60000)).Result != task) {
                // Caught by the TimeoutException handler below.
                throw new TimeoutException($"Timeout extracting data from plugin");
            }
            // Rethrows the plugin's own exception if it failed.
            extractedValues = await task;
        }
        catch (Gallerel.Libraries.Plugins.Exceptions.PluginLoadReferenceException ex) {
            // An assembly problem in the plugin fails the event.
            _logger.LogError(ex, "Problem with plugin '{pluginName}'", plugin.Name);
            
            // Warning. Can't load plugin assembly
            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

            // Kept for the warning text.
            pluginException = ex.Message;
        }
        catch (TimeoutException ex) {
            // Warning. Plugin timed out
            defaultContextPropertyValues.ProcessingState = ProcessingState.Failed;

            // A timeout fails the event but is not logged here; it appears only in the warning
            // text.
            pluginException = ex.Message;
        }
        catch (Exception ex) {
            // Other errors do not change the state here.
            pluginException = ex.Message;

            // In tests the exception is wrapped and thrown.
            if (_isTest) {
                // Throw, for test
                throw new PluginExtractException($"Failed with GetValueFromMultipleValuesPlugin", ex);
            }
        }
        finally {
            if (res != null)
                res.AsyncWaitHandle.Close();
        }

        // Null after a timeout or failure.
        if (extractedValues != null) {
            foreach (var value in extractedValues) {
                // Blank values are skipped.
                if (!string.IsNullOrWhiteSpace(value)) {

                    // Exists. Overwrite
                    if (valuesList.ContainsKey(searchFieldExpression.SearchFieldId)) {
                        // Merged into the existing set.
                        valuesList[searchFieldExpression.SearchFieldId].Add(value);
                    }
                    else {
                        // First value for this search field.
                        valuesList.Add(searchFieldExpression.SearchFieldId, new HashSet<string>() { value });
                    }

                    // Counted even when already present.
                    addedValues++;
                }
            }
        }

        // No values added. Log warning if SFE is not IsGlobal - Or IsGlobal and the Plugin returned no values!
        if (addedValues == 0 && !searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings && !_isTest) {
            // Unlike the context-body path, the state is not changed here. The warning text raises
            // it later through GetSearchFieldValuesFromPlugins, and in tests nothing is recorded.
            pluginException = !string.IsNullOrWhiteSpace(pluginException) ? ", Error='" + pluginException + "'" : string.Empty;

            // The text names the plugin, expression, search field, message type and event.
            var logText = $"No values were extracted using plugin '{plugin.Name}', Expression='{searchFieldExpression.Expression}', SearchFieldId={searchFieldExpression.SearchFieldId}, MessageTypeId={defaultContextPropertyValues.MessageTypeId}, EventId='{messageToProcess.EventId}'{pluginException}";

            // A blank line separates entries.
            if (warnings.Length > 0) {
                warnings.AppendLine();
            }
            // Collected for the combined warning.
            warnings.AppendLine(logText);
        }

        // Same instances that came in.
        return (valuesList, defaultContextPropertyValues);
    }

    /// <summary>
    /// Use winning value extraction value extracted/multiple SearchFieldExpressions pointing to the same SearchField.
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="valuesList"></param>
    /// <param name="searchFieldExpression"></param>
    /// <param name="plugin"></param>
    /// <param name="messageStreamToPlugin"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="warnings"></param>
    private Dictionary<int, HashSet<string>> GetValueFromSingleValuePlugin(LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, SearchFieldExpression searchFieldExpression, ISearchFieldExpressionType plugin, MemoryStream messageStreamToPlugin, EventToProcess messageToProcess, StringBuilder warnings) {
        
        // Runs on this thread without a timeout. Exceptions reach the catch in
        // ExtractSearchFieldValuesFromPlugins.
        var extractedValue = plugin.ExtractValueFromMessage(searchFieldExpression.Expression, messageStreamToPlugin);

        // A blank result counts as no value.
        if (!string.IsNullOrWhiteSpace(extractedValue)) {

            // Exists. Overwrite
            if (valuesList.ContainsKey(searchFieldExpression.SearchFieldId)) {

                // Merged into the existing set.
                valuesList[searchFieldExpression.SearchFieldId].Add(extractedValue);
            }
            else {
                // First value for this search field.
                valuesList.Add(searchFieldExpression.SearchFieldId, new HashSet<string>() { extractedValue });
            }
        }
        else {
            // This check has no test flag, so warnings are collected in tests too.
            if (!searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings) {

                // The text names the plugin, expression, search field and event.
                var logText = $"No value was extracted using plugin '{plugin.Name}', Expression='{searchFieldExpression.Expression}', SearchFieldId='{searchFieldExpression.SearchFieldId}', EventId='{messageToProcess.EventId}'.";

                // A blank line separates entries.
                if (warnings.Length > 0) {
                    warnings.AppendLine();
                }
                // Collected warnings lower the state later.
                warnings.AppendLine(logText);
            }
        }

        // Same dictionary that came in.
        return valuesList;
    }

    /// <summary>
    /// Context and body plugin that answers several expressions at once; here it gets the one expression, keyed by its Search Field.
    /// </summary>
    private Dictionary<int, HashSet<string>> GetValueFromContextBodyMultiplePlugin(ref LogAuditHelper logAuditHelper, Dictionary<int, HashSet<string>> valuesList, SearchFieldExpression searchFieldExpression, ISearchFieldExpressionTypeBase plugin, MemoryStream messageStreamToPlugin, ref Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, IDictionary<string, string> contextPropertiesToPlugin, EventToProcess messageToProcess, StringBuilder warnings) {

        // Exceptions go to the catch around the plugin call in ExtractSearchFieldValuesFromPlugins.
        var extracted = ((ISearchFieldContextBodyMultipleExpressionType)plugin).ExtractValuesFromEvent(
            [new(searchFieldExpression.SearchFieldId, searchFieldExpression.Expression)],
            contextPropertiesToPlugin.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value),
            messageStreamToPlugin);

        // Counts non-blank values over all returned search fields.
        var addedValues = 0;

        // A null result counts as empty. Returned ids are used as they stand, so values can land
        // under search fields other than the expression's.
        foreach (var (searchFieldId, values) in extracted ?? []) {
            // Blank values are skipped.
            foreach (var value in values.Where(v => !string.IsNullOrWhiteSpace(v))) {
                // Creates the set for a search field the first time it is seen.
                if (!valuesList.TryGetValue(searchFieldId, out var set)) {
                    // New empty set stored under the returned id.
                    valuesList[searchFieldId] = set = [];
                }
                // Duplicates are dropped by the set.
                set.Add(value);
                // Counted even when the value was already present.
                addedValues++;
            }
        }

        // Same rule as the context-body path: nothing added on a non-global, non-suppressed
        // expression lowers the state to warnings.
        if (addedValues == 0 && !searchFieldExpression.IsGlobal && !searchFieldExpression.SuppressWarnings) {
            // Failed is kept.
            defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

            // In tests nothing is collected.
            if (!_isTest) {
                // A blank line separates entries.
                if (warnings.Length > 0) {
                    warnings.AppendLine();
                }
                // The text names the plugin, expression, search field, message type and event.
                warnings.AppendLine($"No values were extracted using plugin '{plugin.Name}', Expression='{searchFieldExpression.Expression}', SearchFieldId={searchFieldExpression.SearchFieldId}, MessageTypeId={defaultContextPropertyValues.MessageTypeId}, EventId='{messageToProcess.EventId}'");
            }
        }

        // Same dictionary that came in.
        return valuesList;
    }


    #endregion


    #region Verify 


    /// <summary>
    /// Returns whether the value is valid. A non-empty replace gives the form to store instead of
    /// the original.
    /// </summary>
    delegate bool VerifyMethod(string value, ref string replace);
    /// <summary>
    /// Built on first use by VerifyAndUpdateDataTypes and kept for the life of the instance.
    /// </summary>
    Dictionary<KnownSearchFieldDataTypes, VerifyMethod> verifyMethods;
    /// <summary>
    /// Sets up one verify method per supported data type; types without an entry are not checked.
    /// </summary>
    private void InitVerifyMethods() {
        // Exponent and currency styles are not allowed, so "1e5" fails both number parses below.
        var numberStyles = System.Globalization.NumberStyles.AllowLeadingWhite
                              | System.Globalization.NumberStyles.AllowTrailingWhite
                              | System.Globalization.NumberStyles.AllowLeadingSign
                              | System.Globalization.NumberStyles.AllowDecimalPoint
                              | System.Globalization.NumberStyles.AllowThousands;
        // Int, Long, Guid and DateTime only validate; Double and Float can also give a
        // replacement.
        verifyMethods = new Dictionary<KnownSearchFieldDataTypes, VerifyMethod>() {
            {
                KnownSearchFieldDataTypes.Int , 
                (string s, ref string _) => {
                    // Validates only; the value is stored as written.
                    return int.TryParse(s, out var d);
                }
             },
            {
                KnownSearchFieldDataTypes.Long , 
                (string s, ref string _) => {
                    // Validates only.
                    return long.TryParse(s, out var d);
                }
             },
            {
                KnownSearchFieldDataTypes.Guid , 
                (string s, ref string _) => {
                    // Validates only.
                    return Guid.TryParse(s, out var d);
                }
             }, 
            {
                KnownSearchFieldDataTypes.DateTime , 
                (string s, ref string _) => {
                    // Parsed with the current culture; the value is stored as written.
                    return DateTimeOffset.TryParse(s, out var dateTimeOffset);
                }
             }, 
            {
                // Double can range up to 17 digits . So Panel.Width for example may look like  91.6666666666667 
                KnownSearchFieldDataTypes.Double , 
                (string value, ref string replace) => {
                    

                    // Created on each call and used as the comma-decimal alternative.
                    var classicVersion = CultureInfo.CreateSpecificCulture("sv-SE");

                    // Whether the value parsed invariantly.
                    var numericInvariantSuccess = false;
                    // Whether the value parsed as sv-SE.
                    var numericClassicSuccess = false;

                    // Set only when the invariant print differs from the input.
                    string invariant = null;
                    // Set only when the sv-SE print differs from the input.
                    string classic = null;

                    // 1234.5678
                    if (double.TryParse(value, numberStyles, NumberFormatInfo.InvariantInfo, out var invariantValue)) {
                        // A value that prints back unchanged needs no replacement.
                        if (!string.Equals(invariantValue.ToString(NumberFormatInfo.InvariantInfo), value)) {
                            // The normalized invariant form.
                            invariant = invariantValue.ToString(NumberFormatInfo.InvariantInfo);
                        }
                        // Invariant parse succeeded.
                        numericInvariantSuccess = true;
                    }
                    
                    // 1234,5678
                    if (double.TryParse(value, numberStyles, classicVersion.NumberFormat, out var numericClassicValue)) {
                        // Same check for the sv-SE form.
                        if (!string.Equals(numericClassicValue.ToString(classicVersion.NumberFormat), value)) {
                            // The sv-SE form differs from the input.
                            classic = numericClassicValue.ToString(classicVersion.NumberFormat);
                        }
                        // sv-SE parse succeeded.
                        numericClassicSuccess = true;
                    }

                    // Prefer comma since it can be interpreted in sv-SE
                    if (numericClassicSuccess && (!numericInvariantSuccess || string.IsNullOrEmpty(classic))) {

                        // Reached when sv-SE parses and prints back unchanged, or when only sv-SE
                        // parses. "1234,5678" prints back the same in sv-SE and is stored as
                        // "1234.5678".
                        replace = numericClassicValue.ToString(NumberFormatInfo.InvariantInfo);
                        // Valid, with the invariant form as replacement.
                        return true;
                    }

                    // For example "007" parses both ways but prints "7", so classic is not empty
                    // and this branch runs.
                    if (numericInvariantSuccess) {

                        // Must be replaced
                        if (!string.IsNullOrEmpty(invariant)) {
                            // "007" is replaced by "7".
                            replace = invariant;
                        }
                      
                        // Valid; replace stays null when the input already is invariant.
                        return true;
                    }

                    // Parsed in neither culture.
                    return false;
                }
             }, 
            {
                // Float can range up to 9 digits . So Panel.Width for example may look like  91.6666740 so as we dont need that kind of precision the transformation uses Single.
                KnownSearchFieldDataTypes.Float , 
                (string value, ref string replace) => {
                    // The Double check runs first and may already set replace.
                    if (verifyMethods[KnownSearchFieldDataTypes.Double](value, ref replace)) {

                        // The float parse uses the Double replacement when there is one, and the
                        // original value otherwise.
                        if (float.TryParse(!string.IsNullOrEmpty(replace) ? replace : value, numberStyles, NumberFormatInfo.InvariantInfo, out var floatValue)) {
                            // Compared with the original input, so "007" gets "7" through float as
                            // well.
                            if (!string.Equals(floatValue.ToString(NumberFormatInfo.InvariantInfo), value)) {
                                // The float's invariant print replaces the value.
                                replace = floatValue.ToString(NumberFormatInfo.InvariantInfo);
                            }

                            // Valid as float.
                            return true;
                        }
                    }
                    // Not a valid number.
                    return false;
                }
             }, 

        };
    }

    /// <summary>
    /// Verfies/Updates SFV DataTypes
    /// </summary>
    /// <param name="logAuditHelper"></param>
    /// <param name="searchFields"></param>
    /// <param name="messageToProcess"></param>
    /// <param name="defaultContextPropertyValues"></param>
    /// <param name="searchFieldValuesToInsert"></param>
    /// <returns></returns>
    private Dictionary<int, HashSet<string>> VerifyAndUpdateDataTypes(ref LogAuditHelper logAuditHelper, IList<SearchField> searchFields, EventToProcess messageToProcess, ref Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues, Dictionary<int, HashSet<string>> searchFieldValuesToInsert) {

        // Set when any value is dropped.
        var warningAdded = false;

        StringBuilder sb = new();
        // Header line; the text is logged only when a value fails.
        sb.AppendLine($"Failed to extract search field values for event '{messageToProcess.EventId}':");

        // Lazy initialization on first use.
        if (verifyMethods == null) {
            // Builds the verify methods once.
            InitVerifyMethods();
        }

        // Search field of the current entry.
        SearchField searchField = null;
        int searchFieldId = 0;

        // Loop Search Field Values
        foreach (var kvp in searchFieldValuesToInsert) {

            // Get Search Field
            if (searchField == null || searchField.SearchFieldId != kvp.Key) {
                // Linear search over the event's search fields.
                searchField = searchFields.Where(sf => sf.SearchFieldId == kvp.Key).FirstOrDefault();

                // Values for search fields not in the list are left unverified and still inserted.
                if (searchField == null)
                    continue;

                // Id of the found search field.
                searchFieldId = searchField.SearchFieldId.Value;
            }

            // Data types without a verify method are not checked.
            var dataType = searchField.GetKnownSearchFieldDataType();

            // Check if data type exists in verifyMethods Dictionary
            if (verifyMethods.ContainsKey(dataType)) {

                // Replacements are collected apart, because the set cannot change while
                // RemoveWhere runs over it.
                HashSet<string> replacedValues = new();
                
                // Process all values and remove all none matching data types!
                kvp.Value.RemoveWhere(s => {
                    // Each value gets its own replace slot.
                    var replace = (string)null;
                    // Runs the verify method for this data type.
                    var valid = verifyMethods[dataType](s, ref replace);

                    if (valid) {
                        // A valid value with a replacement is removed and its new form is added
                        // afterwards.
                        if (!string.IsNullOrEmpty(replace)) {
                            // Added back after RemoveWhere.
                            replacedValues.Add(replace);

                            // The original form is removed.
                            return true;
                        }

                        // A valid value without a replacement stays.
                        return false;
                    }

                    // Value type could not be parsed
                    sb.AppendLine($"Search Field '{searchField.Name}', SearchFieldId={searchField.SearchFieldId}, Value '{s}' is not a(n) {searchField.SearchFieldDataType.Name}");

                    // The state is lowered once after the loop.
                    warningAdded = true;

                    // Invalid values are removed and never stored.
                    return true;
                });


                // For Double, {"007", "7"} becomes {"7"}, since the set keeps one copy.
                kvp.Value.UnionWith(replacedValues);
            }
        }

        // Only when a value was dropped.
        if (warningAdded) {

            // Failed is kept.
            defaultContextPropertyValues.ProcessingState = SetCompletedWithWarnings(defaultContextPropertyValues);

            // All dropped values go into one message.
            _logger.LogWarning(sb.ToString());

            // Save Error to Audit Log
            this._auditManager.Save(
                logAuditHelper.CreateLog(sb.ToString(), LogAuditStatus.Success, LogAuditLevel.Warning));
        }

        // The same dictionary that came in, changed in place.
        return searchFieldValuesToInsert;
    }

    #endregion


    #region BodyHelpers
    /// <summary>
    /// Get Message from storage - Please note that the MemoryStream must be disposed outside this method!
    /// </summary>
    /// <param name="messageToProcess"></param>
    /// <param name="bodyToProcess"></param>
    /// <returns></returns>
    private StreamReader GetMessageStreamReader(EventToProcess messageToProcess, BodyToProcess bodyToProcess) {

        // Returned from the cache or built below.
        StreamReader decompressedMessageStream;

        // A cached reader is reused instead of decompressing again.
        if (_currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
            // May be null for a body without data.
            decompressedMessageStream = _currentMessageBodies[bodyToProcess.BodyId];

            // A cached null falls through and is rebuilt below.
            if (decompressedMessageStream != null && decompressedMessageStream.BaseStream != null) {
                try {
                    // A readable stream is rewound to 0 and reused.
                    if (decompressedMessageStream.BaseStream.CanRead && decompressedMessageStream.BaseStream.Position != 0) {
                        decompressedMessageStream.BaseStream.Position = 0;
                    }
                    // Reuse stream
                    else if (!decompressedMessageStream.BaseStream.CanRead) {
                        // An unreadable stream, such as a disposed one, is evicted, and the
                        // recursive call builds a new reader.
                        _currentMessageBodies.Remove(bodyToProcess.BodyId);
                        return GetMessageStreamReader(messageToProcess, bodyToProcess);
                    }

                    // Rewound or already at 0.
                    return decompressedMessageStream;
                }
                catch (Exception) {
                    // The error is logged and a new reader is built below. The old entry stays in
                    // the cache, so the new reader is not cached.
                    _logger.LogError("Failed to reset stream for message '{MessageGUID}'", messageToProcess?.MessageGUID);
                }
            }
        }
       
        // Fragmented bodies are read from their parts through MessageDataPartStream.
        if (bodyToProcess.IsFragmented) {
            var messageDataPartStream = new MessageDataPartStream(this._connectionString, messageToProcess.MessageGUID.Value, _domainUser, messageToProcess.LogDatabase);

            // The reader is kept in the cache and not disposed here.
            decompressedMessageStream = messageDataPartStream.GetMessageBodyStream();
        } else {
            // No stored body data gives a null reader.
            if (bodyToProcess.Body == null || (System.Data.SqlTypes.SqlBoolean)bodyToProcess.Body.IsNull) {

                // Null is cached for this body.
                decompressedMessageStream = null;

            } else {
                // Decompresses the stored body into a new reader.
                decompressedMessageStream = new DTASpyDecompressor().DecompressMessageStreamReader(bodyToProcess.Body.Value);
            }
        }

        // Only the first reader for a body id is cached.
        if (!_currentMessageBodies.ContainsKey(bodyToProcess.BodyId)) {
            // Cached for later calls with the same body id.
            _currentMessageBodies.Add(bodyToProcess.BodyId, decompressedMessageStream);
        }

        // May be null.
        return decompressedMessageStream;
    }

    /// <summary>
    /// Get message stream decoded to UTF-8 when the stored body uses a non-UTF-8 encoding of RFC 3023 Appendix F.2.
    /// Falls back to the stored stream when decoding fails.
    /// </summary>
    private StreamReader GetDecodedMessageStreamReader(EventToProcess messageToProcess, BodyToProcess bodyToProcess, MessageEncodingType bodyEncoding, StringBuilder warnings) {

        // The cached reader for this body.
        var streamReader = GetMessageStreamReader(messageToProcess, bodyToProcess);

        // Bodies needing no transcoding, or with no data, return the cached reader itself.
        if (streamReader == null || !MessageBodyEncodingHelper.NeedsTranscoding(bodyEncoding)) {
            return streamReader;
        }

        try {
            // Reads the whole cached reader and returns a new UTF-8 reader, which is not cached.
            return MessageBodyEncodingHelper.ToUtf8Reader(MessageBodyEncodingHelper.ReadAllBytes(streamReader), bodyEncoding);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or NotSupportedException) {

            // The text names the body, event and encoding.
            var logText = $"Gallerel Logging Service: Could not decode body {bodyToProcess.BodyId} of EventId='{messageToProcess.EventId}' as '{MessageEncodingManager.GetName(bodyEncoding)}', the body is processed as stored. {ex.Message}";

            // With a builder the text becomes a warning that lowers the state; without one it is
            // only logged.
            if (warnings != null) {
                // Collected as a warning.
                warnings.AppendLine(logText);
            }
            else {
                // Logged only.
                _logger.LogWarning(ex, logText);
            }

            // Calling again rewinds the cached reader, so the stored bytes are processed as they
            // are.
            return GetMessageStreamReader(messageToProcess, bodyToProcess);
        }
    }

    /// <summary>
    /// Resolves the message encoding of the body according to RFC 3023 Appendix F.2.
    /// </summary>
    private MessageEncodingType ResolveBodyEncoding(EventToProcess messageToProcess, BodyToProcess bodyToProcess, IDictionary<string, string> contextProperties, int? messageTypeId, StringBuilder warnings) {

        // The helper weighs the context, the XML declaration, the end point and the message type,
        // and calls the two lookups only when it needs them.
        var resolution = MessageBodyEncodingHelper.Resolve(
            contextProperties,
            GetXmlDeclarationEncoding(messageToProcess, bodyToProcess),
            messageToProcess.EndPointId,
            messageTypeId,
            GetEndPointEncoding,
            _messageTypeManager.GetMessageEncodingType);

        // Warnings are collected only when a builder is given; CreateMessageTypeIfNotExists passes
        // none.
        if (warnings != null) {
            // Adds the helper's resolution warnings for this event and body.
            foreach (var warning in MessageBodyEncodingHelper.GetResolutionWarnings(resolution, messageToProcess.EventId, bodyToProcess.BodyId)) {
                // Collected for the combined warning.
                warnings.AppendLine(warning);
            }

            // A declared encoding that is not supported is only logged at debug level, when the
            // body stays as stored.
            if (resolution.UnsupportedXmlDeclarationEncoding != null && !MessageBodyEncodingHelper.NeedsTranscoding(resolution.MessageEncodingType)) {
                _logger.LogDebug("The XML declaration of body {BodyId} of EventId='{EventId}' names the encoding '{XmlDeclarationEncoding}', which is not supported; the body is processed as stored.", bodyToProcess.BodyId, messageToProcess.EventId, resolution.UnsupportedXmlDeclarationEncoding);
            }
        }

        // The encoding used to decode the body.
        return resolution.MessageEncodingType;
    }

    /// <summary>
    /// Gets the encoding name the XML declaration at the start of the body names, if any (RFC 3023 Appendix F.2 rule 2).
    /// </summary>
    private XmlDeclarationEncoding GetXmlDeclarationEncoding(EventToProcess messageToProcess, BodyToProcess bodyToProcess) {

        // The cached reader for this body.
        var streamReader = GetMessageStreamReader(messageToProcess, bodyToProcess);

        // No body means no declaration.
        if (streamReader == null) {
            // None stands for no declared encoding.
            return XmlDeclarationEncoding.None;
        }

        // Looks for a declared encoding in the first 1024 read from the body.
        return MessageEncodingManager.DetectXmlDeclarationEncoding(MessageBodyEncodingHelper.ReadHead(streamReader, 1024));
    }

    /// <summary>
    /// Message encoding of an end point, if assigned (RFC 3023 Appendix F.2 rule 4).
    /// </summary>
    private MessageEncodingType? GetEndPointEncoding(int endPointId) {

        // Cached for 1 minute per end point id.
        return _cache.GetOrAdd(
            $"EndPointEncoding_{endPointId}",
            () => _endPointManager.GetById(endPointId)?.MessageEncodingType,
            DateTimeOffset.Now.AddMinutes(1));
    }

    /// <summary>
    /// Get Search Field Expressions from configuration.
    /// </summary>
    /// <param name="searchFields">All Search Fields with values based on Message type</param>
    /// <param name="searchFieldExpressionTypeId">All Search Fields and respective Search Field Expressions for to be extracted from message</param>
    protected virtual List<SearchFieldExpression> GetSearchFieldExpressions(IList<SearchField> searchFields, int searchFieldExpressionTypeId, int messageTypeId) {
        // Get flat list with all searchfieldexpressions in them.
        return searchFields.SelectMany(sf => sf.SearchFieldExpressions.Where(sfe =>
                                           sfe.SearchFieldExpressionType.SearchFieldExpressionTypeId == searchFieldExpressionTypeId &&
                                           (sfe.IsGlobal || sfe.MessageTypes.Any(mt => mt.MessageTypeId == messageTypeId))))
                            .ToList();
    }

    /// <summary>
    /// The parsed policy is cached for 5 minutes. A missing, blank or unparsable parameter gives
    /// the default policy.
    /// </summary>
    private LogStatusCodeAutoSyncPolicy GetLogStatusCodeAutoSyncPolicy() {
        // Cached under the parameter key with a "_Parsed" suffix.
        return _cache.GetOrAdd(SystemParameterKeys.LogStatusCodeAutoSyncPolicy + "_Parsed", () => {
            // May be null.
            var parameter = _systemParameterManager.GetByKey(SystemParameterKeys.LogStatusCodeAutoSyncPolicy);

            // No value gives the default policy.
            if (parameter == null || string.IsNullOrWhiteSpace(parameter.Value)) {
                // Default policy.
                return new LogStatusCodeAutoSyncPolicy();
            }

            // Parse errors fall back to the default.
            try {
                // JSON null also gives the default.
                var policy = JsonConvert.DeserializeObject<LogStatusCodeAutoSyncPolicy>(parameter.Value)
                    ?? new LogStatusCodeAutoSyncPolicy();

                // A Validate exception takes the same fallback.
                policy.Validate();
                // Returned and cached.
                return policy;
            }
            catch (Exception ex) {
                // Logged once per cache window, because the fallback is cached too.
                _logger.LogError(ex, "Failed to parse System Parameter '{SystemParameterKey}'. Falling back to default Upsert behavior.", SystemParameterKeys.LogStatusCodeAutoSyncPolicy);
                // Default policy.
                return new LogStatusCodeAutoSyncPolicy();
            }
        }, DateTimeOffset.Now.AddMinutes(5));
    }

    /// <summary>
    /// Writes a warning and an audit entry when an incoming status code is ignored in favour of an
    /// existing one.
    /// </summary>
    private void LogLogStatusCodeAutoSyncConflict(LogAuditHelper logAuditHelper, int logAgentId, string originalMessageTypeName, LogStatusCode existingLogStatusCode, LogStatusCode incomingLogStatusCode) {
        // A blank name shows as "(missing)".
        var messageTypeName = string.IsNullOrWhiteSpace(originalMessageTypeName) ? "(missing)" : originalMessageTypeName;
        // The text names the agent, message type and status, and both types and descriptions.
        var logText = $"Ignored LogStatusCode auto-sync for LogAgentId='{logAgentId}', MessageType='{messageTypeName}', LogStatus='{incomingLogStatusCode.LogStatus}' because policy '{LogStatusCodeAutoSyncMode.CreateMissingOnly}' keeps the existing mapping. ExistingType='{existingLogStatusCode.LogStatusCodeType}', IncomingType='{incomingLogStatusCode.LogStatusCodeType}', ExistingDescription='{existingLogStatusCode.Description}', IncomingDescription='{incomingLogStatusCode.Description}'.";

        // Logged as a warning.
        _logger.LogWarning(logText);
        // Audit entry with Success status at Warning level.
        _auditManager.Save(logAuditHelper.CreateLog(logText, LogAuditStatus.Success, LogAuditLevel.Warning));
    }

    /// <summary>
    /// Builds a LogStatusCode from the LogLevel context value and the event description, then
    /// creates, keeps or ignores it according to the auto-sync policy for the message type.
    /// </summary>
    internal void LogLevel(long logAgentValueId, long logStatusId, string originalMessageTypeName, IDictionary<string, string> contextProperties, LogAuditHelper logAuditHelper) {
        // Without the LogLevel key nothing happens.
        if (contextProperties.TryGetValue("ExtendedProperties/1.0#LogLevel", out var logLevel)) {

            try {

                // Get LogAgent
                var logAgent = _logAgentManager.GetByLogAgentValueId(logAgentValueId);

                // An unknown agent is skipped silently.
                if (logAgent != null) {

                    // An agent without an id is skipped as well.
                    if (logAgent.LogAgentId != null) {
                        // Parsed ignoring letter case; an unknown name throws and is handled by
                        // the catch.
                        var logStatusCodeType = Enum.Parse<LogStatusCodeType>(logLevel, true);
                        // The description is optional.
                        bool eventDescriptionResult = contextProperties.TryGetValue("ExtendedProperties/1.0#EventDescription", out var eventDescription);

                        // Empty when missing.
                        if (!eventDescriptionResult)
                            eventDescription = string.Empty;

                        // The LogStatus context value wins over the id passed in.
                        var logStatus = contextProperties.GetLongValueFromDictionary(DefaultContextProperties.LogStatus) ?? logStatusId;

                        // A new status code, active and not deleted.
                        var logStatusCode = new LogStatusCode {
                            LogStatusCodeType = logStatusCodeType,
                            Description = eventDescription,
                            IsActive = true,
                            IsDeleted = false,
                            URL = string.Empty,
                            LogStatus = logStatus,
                        };

                        // Cached policy.
                        var logStatusCodeAutoSyncPolicy = GetLogStatusCodeAutoSyncPolicy();
                        // Mode for this message type name.
                        var messageTypeAutoSyncMode = logStatusCodeAutoSyncPolicy.GetModeForMessageType(originalMessageTypeName);
                        // The existing code is looked up only in CreateMissingOnly mode; otherwise
                        // it stays null.
                        var existingLogStatusCode = messageTypeAutoSyncMode == LogStatusCodeAutoSyncMode.CreateMissingOnly
                            ? _logStatusCodeManager.GetByLogAgentAndLogStatus(logAgent.LogAgentId.Value, logStatus)
                            : null;

                        // Decides from the mode, the existing code and the incoming code.
                        var autoSyncDecision = LogStatusCodeAutoSyncBehavior.Resolve(messageTypeAutoSyncMode, existingLogStatusCode, logStatusCode);

                        // Acts on the decision.
                        switch (autoSyncDecision.Action) {
                            // Nothing is written.
                            case LogStatusCodeAutoSyncAction.Ignore:
                                // No action.
                                break;
                            // Creates the code, or updates it when it exists.
                            case LogStatusCodeAutoSyncAction.Upsert:
                                // Tagged with this event's correlation id.
                                _logStatusCodeManager.CreateIfNotExists(logAgent.LogAgentId.Value, logStatusCode, logAuditHelper.CorrelationId.Value);
                                // Done.
                                break;
                            // Creates the code only when it does not exist.
                            case LogStatusCodeAutoSyncAction.CreateMissingOnly:
                                // Tagged with this event's correlation id.
                                _logStatusCodeManager.CreateMissingOnly(logAgent.LogAgentId.Value, logStatusCode, logAuditHelper.CorrelationId.Value);
                                // Done.
                                break;
                            // The existing code stays.
                            case LogStatusCodeAutoSyncAction.KeepExisting:
                                // A warning only when the decision asks for one and an existing
                                // code was found.
                                if (autoSyncDecision.ShouldWarn && existingLogStatusCode != null) {
                                    // Writes the conflict warning and audit entry.
                                    LogLogStatusCodeAutoSyncConflict(logAuditHelper, logAgent.LogAgentId.Value, originalMessageTypeName, existingLogStatusCode, logStatusCode);
                                }
                                // Done.
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) {

                // Covers the agent lookup, the parse and the writes; any failure is logged and
                // audited.
                var logText = $"Unable to create LogStatusCode from context property 'ExtendedProperties/1.0#LogLevel' with value '{logLevel}'.";

                // Logged with the exception.
                _logger.LogError(ex, logText);

                // Audit entry at Failed level.
                this._auditManager.Save(
                    logAuditHelper.CreateLog(logText, LogAuditStatus.Failed, LogAuditLevel.Failed));
            }
        }
    }

    #endregion
}
