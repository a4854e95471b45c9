/*
 * Ingests batches of log events into the log database. Incoming LogEvent records become Event
 * rows: their bodies are decompressed from GZip and recompressed with the DTASpyCompressor in
 * parallel, and their contexts are filtered and compressed. Before the batch is written, each
 * event's log agent, endpoint and message type are found or created so their ids can be filled in.
 * The whole batch is then written through the events context inside a read-committed transaction
 * that is retried on deadlock. Helper managers are created on first use with the same connection
 * string and user.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core.Exceptions;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Messaging;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Packager;
using Gallerel.Libraries.StaticLoggerFactory;
using Gallerel.Libraries.Utils;



namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// This is the Internal Log Manager. External class can only do logging using the HTTP Interface.
    /// </summary>
    public class ExternalLogManager : BaseManager
    {
        /// <summary>
        /// Passed with domainUser to every helper manager that GetManager creates.
        /// </summary>
        private readonly string connectionString;
        private readonly string domainUser;
        /// <summary>
        /// Backing fields for the helper manager properties; each stays null until its property is
        /// first read.
        /// </summary>
        private MessageDataManager privateMessageDataManager;
        private MessageContextManager privateMessageContextManager;
        private EventManager privateEventManager;
        private LogPointManager privateLogPointManager;
        private MessageTypeManager privateMessageTypeManager;
        private EndPointManager privateEndPointManager;
        private LogAgentManager privateLogAgentManager;
        private SystemParameterManager privateSystemParameterManager;
        /// <summary>
        /// Built from the connection string by the two-argument constructor; the three-argument
        /// constructor replaces it with the supplied context.
        /// </summary>
        private readonly DAL.Log.Events _eventsContext;
        /// <summary>
        /// One compressor instance is shared by all iterations of the parallel loop in
        /// CompressBodiesAndContexts.
        /// </summary>
        private readonly DTASpyCompressor _compressor;

        /// <summary>
        /// Each of these properties creates its manager on the first read and returns the same
        /// instance afterwards.
        /// </summary>
        internal MessageDataManager MessageDataManager => GetManager<MessageDataManager>(ref privateMessageDataManager);

        internal MessageContextManager MessageContextManager => GetManager<MessageContextManager>(ref privateMessageContextManager);

        internal EventManager EventManager => GetManager<EventManager>(ref privateEventManager);

        internal LogPointManager LogPointManager => GetManager<LogPointManager>(ref privateLogPointManager);

        internal MessageTypeManager MessageTypeManager => GetManager<MessageTypeManager>(ref privateMessageTypeManager);

        internal EndPointManager EndPointManager => GetManager<EndPointManager>(ref privateEndPointManager);

        internal LogAgentManager LogAgentManager => GetManager<LogAgentManager>(ref privateLogAgentManager);

        internal SystemParameterManager SystemParameterManager => GetManager<SystemParameterManager>(ref privateSystemParameterManager);

        /// <summary>
        /// Initializes a new instance of <see cref="ExternalLogManager"/> class and with username of current Windows or App Identity.
        /// </summary>
        /// <param name="databaseConnectionString">.</param>
        /// <param name="domainUser">.</param>
        public ExternalLogManager(string databaseConnectionString, string domainUser)
            : base(databaseConnectionString, domainUser)
        {
            connectionString = databaseConnectionString;
            this.domainUser = domainUser;
            _compressor = new DTASpyCompressor();
            // This default context is still built when the three-argument constructor is used,
            // because that constructor chains here before overwriting it.
            _eventsContext = new DAL.Log.Events(connectionString, domainUser);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ExternalLogManager"/> class and with username of current Windows or App Identity.
        /// </summary>
        /// <param name="databaseConnectionString">.</param>
        /// <param name="domainUser">.</param>
        /// <param name="eventsContext">.</param>
        public ExternalLogManager(string databaseConnectionString, string domainUser, Events eventsContext)
                                    : this(databaseConnectionString, domainUser)
        {
            // Runs after the chained constructor, so this assignment is the one that sticks.
            _eventsContext = eventsContext;
        }

        /// <summary>
        /// Creates T by reflection with the (connection string, user) pair, so T needs a public
        /// constructor taking two strings or Activator throws at runtime. The ref parameter writes
        /// the new instance into the caller's backing field, so later reads reuse it.
        /// </summary>
        private T GetManager<T>(ref T privateManager)
        {
            if (privateManager == null)
            {
                var obj = Activator.CreateInstance(typeof(T), new object[] { connectionString, domainUser });
                privateManager = (T)obj;
            }

            return privateManager;
        }

        /// <summary>
        /// Looks up the agent under a cache key built from AgentSourceId, creating it in the
        /// database on a miss and caching it for 365 days. A null result removes the key so the
        /// next call queries the database again, and then fails. Every failure, including that one,
        /// is rethrown as LogAPIException carrying the agent value id.
        /// </summary>
        private LogAgent GetAddOrGetLogAgent(Event externalEvent, Guid correlationId)
        {
            try
            {
                var cacheKey = $"LogAgentManager_ValueId_{externalEvent.AgentSourceId}";

                // The factory only runs when the key is not already cached.
                var logAgentFromCacheOrDatabase = _cache.GetOrAdd(cacheKey,
                            () => LogAgentManager.CreateIfNotExistsByValueIdInternal(externalEvent.AgentSourceId, GetGuid(correlationId)),
                            DateTimeOffset.Now.AddDays(365));

                if (logAgentFromCacheOrDatabase != null)
                {
                    return logAgentFromCacheOrDatabase;
                }

                // Invalidate Cache
                _cache.Invalidate(cacheKey);

                throw new Exception("Log Agent is not in the Cache. There is most likely a problem with the config database.");
            }
            catch (Exception ex)
            {
                throw new LogAPIException($"Unable to fetch the Log Agent for Log Event, Agent Value Id: {externalEvent.AgentSourceId}", ex);
            }
        }

        /// <summary>
        /// Handles a logging ingest. Everything is logged in a transaction.
        /// </summary>
        /// <param name="events"></param>
        /// <param name="bodies"></param>
        /// <param name="contexts"></param>
        /// <param name="correlationId"></param>
        /// <returns>List of Event Ids and Messages Ids</returns>
        public List<(Guid MessageGuid, long EventId)> Log(List<Event> events, List<MessageDataPart> bodies, List<MessageDataPart> contexts, Guid correlationId)
        {
            // Normalised once so every manager call and the agent lookup below receive the same
            // value.
            correlationId = GetGuid(correlationId);

            // Ensure that foreign keys is available for bath procedure call
            foreach (var item in events)
            {
                // Locate existing Log Agent using the Value Id
                var logAgent = GetAddOrGetLogAgent(item, correlationId);

                // The integer direction is cast straight to Direction, and the endpoint type is
                // passed with only its id set.
                var endPoint = EndPointManager.CreateIfNotExists(item.EndpointName, item.EndpointUri, (Direction)item.EndpointDirection, new EndPointType() { EndPointTypeId = item.EndpointTypeId }, logAgent, correlationId);

                var messageType = MessageTypeManager.CreateIfNotExists(item.OriginalMessageTypeName, correlationId);

                // Ids are copied only when the lookup returned a value with an id; otherwise the
                // event keeps whatever id it already had.
                if (messageType != null)
                {
                    if (messageType.MessageTypeId.HasValue)
                    {
                        item.MessageTypeId = messageType.MessageTypeId.Value;
                    }
                }

                if (endPoint != null)
                {
                    if (endPoint.EndPointId.HasValue)
                    {
                        item.EndpointId = endPoint.EndPointId.Value;
                    }
                }

                // Events that arrive without a processing user are attributed to the manager's
                // current user.
                if (string.IsNullOrEmpty(item.ProcessingUser))
                {
                    item.ProcessingUser = _currentUser;
                }
            }

            // Retry in case of Deadlock
            return DeadlockRetryPolicy.Instance.Execute(() =>
            {
                // Each retry attempt opens its own scope. If Log throws, the scope is disposed
                // without Complete and rolls back. The agent, endpoint and message type lookups
                // above run only once, outside the retried block.
                using (var scope = TransactionScopeFactory.CreateReadCommitted(TransactionScopeOption.Required))
                {
                    var data = _eventsContext.Log(events, bodies, contexts);

                    scope.Complete();

                    return data;
                }
            });
        }

        /// <summary>
        /// Handles the log ingest.
        /// </summary>
        /// <param name="logEvents"></param>
        /// <param name="correlationId"></param>
        /// <returns></returns>
        public List<(Guid MessageGuid, long EventId)> Log(List<LogEvent> logEvents, Guid correlationId)
        {
            // Converts and compresses first, then hands the results to the batch overload above.
            var (events, bodies, contexts) = CompressBodiesAndContexts(logEvents);

            return Log(events, bodies, contexts, correlationId);
        }

        /// <summary>
        /// CompressBodiesAndContexts passes 0 for both counts and later overwrites them for events
        /// that have bodies.
        /// </summary>
        private Event ConvertLogEventToEvent(LogEvent e, int? numberOfMessageBodies, long? totalSize)
        {
            var eventDirection = GetEventDirection(e.EventDirection);

            var item = new Event()
            {
                LogDateTime = e.LogDateTime,
                AgentSourceId = e.LogAgentValueId,
                EndpointName = e.EndPointName,
                EndpointUri = e.EndPointUri,
                EndpointTypeId = (int)e.EndPointTypeId,
                EndpointDirection = (int)e.EndPointDirection,
                OriginalMessageTypeName = e.OriginalMessageTypeName,
                EventDirection = eventDirection,
                NumberOfMessageBodies = numberOfMessageBodies,
                EventNumber = e.EventNumber
            };

            // Blank or whitespace-only text is stored as null rather than as an empty string.
            item.LogText = string.IsNullOrWhiteSpace(e.LogText) ? null : e.LogText;
            item.LogStatusId = (long)e.LogStatus;
            // A missing activity id is stored as Guid.Empty.
            item.ServiceInstanceActivityId = e.ServiceInstanceActivityId ?? Guid.Empty;
            item.SequenceNo = e.SequenceNo;
            item.ProcessingMachineName = e.ProcessingMachineName;
            item.ProcessName = e.ProcessName;
            item.ProcessingModuleName = e.ProcessingModuleName;
            item.ProcessingModuleType = e.ProcessingModuleType;
            item.ApplicationInterchangeId = e.ApplicationInterchangeId;
            item.LocalInterchangeId = e.LocalInterchangeId;
            item.ProcessingTime = e.ProcessingTime;
            // Every newly ingested event starts as not analysed.
            item.ProcessingState = ProcessingState.NotAnalyzed;
            item.ProcessingUser = e.ProcessingUser;
            item.Size = totalSize;

            return item;
        }

        /// <summary>
        /// Removes noisy context properties that match the configured context property filters.
        /// The compiled filters are cached. If the removal fails, the context is left as it is.
        /// </summary>
        public void RemoveContextPropertiesUsingSP(IDictionary<string, string> contextProperties)
        {
            // A null or empty dictionary returns before the filter parameter is read or parsed.
            if (contextProperties == null || contextProperties.Count == 0)
            {
                return;
            }

            // The filters are parsed once from the system parameter value and cached under the
            // parameter key plus "_Compiled". The parameter value may be null when the key has no
            // row.
            try
            {
                // Get compiled filters from cache
                var compiledFilters = _cache.GetOrAdd(
                    SystemParameterKeys.ContextPropertiesFilters + "_Compiled",
                    () => ContextPropertiesFilterSet.Parse(SystemParameterManager.GetByKey(SystemParameterKeys.ContextPropertiesFilters)?.Value));

                // Entries are removed from the passed dictionary in place, so the caller's context
                // object is changed.
                compiledFilters.RemoveMatching(contextProperties);
            }
            catch (Exception)
            {
                // Removal of context properties is non-critical — ignore and continue with unmodified context
            }
        }

        /// <summary>
        /// Works in two phases. A sequential pass converts events and gives each a sequential
        /// MessageGuid, keeping input order. A parallel pass then builds body and context parts
        /// into ConcurrentBags. The parts come back in no fixed order and are tied to their events
        /// only by MessageGuid.
        /// </summary>
        private (List<Event> Event, List<MessageDataPart> Bodies, List<MessageDataPart> Contexts) CompressBodiesAndContexts(List<LogEvent> logEvents)
        {
            var bodies = new ConcurrentBag<MessageDataPart>();
            var contexts = new ConcurrentBag<MessageDataPart>();
            var data = new List<(Event Event, LogEvent LogEvent)>();

            foreach (var e in logEvents)
            {
                var item = ConvertLogEventToEvent(e, 0, 0);

                // Assigned before the parallel pass so every body and context part can reference
                // its event's guid.
                item.MessageGuid = SequentialGuid.NewSequentialGuid();

                data.Add((item, e));
            }

            // Each iteration changes only its own Event, so the events need no locking; shared
            // output goes through the bags.
            Parallel.ForEach(data, (item) =>
            {
                var pEvent = item.Event;
                var e = item.LogEvent;

                var messageDataInserted = false;

                var bodiesToCompress = GetEventBodies(e, out long totalSize);

                // Uses total size rather than the list count. An event whose only body is an empty
                // Body array produces no body parts, even though GetEventBodies returned one
                // entry.
                if (totalSize > 0)
                {
                    // BodyId is the position in the list and PartIndex is always 0. For example,
                    // two bodies give parts with BodyId 0 and 1. Size is the length of the
                    // received GZip bytes, not of the recompressed result.
                    for (int i = 0; i < bodiesToCompress.Count; i++)
                    {
                        // Compress bodies when received uncompressed from agents.
                        bodies.Add(new MessageDataPart(pEvent.MessageGuid.Value)
                        {
                            MessageBody = _compressor.CompressMessage(GZipCompressor.Decompress(bodiesToCompress[i])),
                            BodyId = i,
                            PartIndex = 0,
                            LogDateTime = pEvent.LogDateTime,
                            Size = bodiesToCompress[i].Length,
                            IsFragmented = false,
                            LogAgentSourceId = pEvent.AgentSourceId,
                        });
                    }

                    messageDataInserted = true;

                    // Replaces the zeros set during conversion.
                    pEvent.NumberOfMessageBodies = bodiesToCompress.Count;
                    pEvent.Size = totalSize;
                }

                // Filtering runs on the event's own dictionary before it is compressed, so removed
                // properties are never stored.
                if (e.Context != null)
                {
                    // Remove noisy context properties
                    RemoveContextPropertiesUsingSP(e.Context);

                    contexts.Add(new MessageDataPart(pEvent.MessageGuid.Value)
                    {
                        // Compress context when received as a properties dictionary from agents.
                        MessageBody = _compressor.CompressContext(e.Context),
                        LogDateTime = pEvent.LogDateTime,
                        LogAgentSourceId = pEvent.AgentSourceId
                    });

                    messageDataInserted = true;
                }

                // An event with neither bodies nor context loses its MessageGuid and is stored
                // without message data.
                if (!messageDataInserted)
                {
                    pEvent.MessageGuid = null; // No body or context
                }
            });

            // Events are returned in input order; bodies and contexts are returned in bag order.
            return ([.. data.Select(i => i.Event)], [.. bodies], [.. contexts]);
        }

        /// <summary>
        /// Converts by the underlying numeric value; a null input stays null.
        /// </summary>
        private EventDirection? GetEventDirection(LogEventEventDirection? inEventDirection)
        {
            EventDirection? outEventDirection = null;

            if (inEventDirection.HasValue)
            {
                outEventDirection = (EventDirection)inEventDirection.Value;
            }

            return outEventDirection;
        }

        /// <summary>
        /// Body is included whenever it is not null, even if empty, while entries in Bodies are
        /// skipped when null or empty. For example, a 10-byte Body and Bodies of [null, 5 bytes, 0
        /// bytes] give two arrays and a totalSize of 15.
        /// </summary>
        private List<byte[]> GetEventBodies(LogEvent e, out long totalSize)
        {
            var result = new List<byte[]>();

            totalSize = 0;

            if (e.Body != null)
            {
                result.Add(e.Body);

                totalSize += e.Body.LongLength;
            }

            if (e.Bodies != null)
            {
                foreach (var item in e.Bodies)
                {
                    if (item != null && item.LongLength > 0)
                    {
                        result.Add(item);

                        totalSize += item.LongLength;
                    }
                }
            }

            return result;
        }
    }
}
