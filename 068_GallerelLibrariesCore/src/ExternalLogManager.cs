/*
 * Turns API log events into stored events. Each LogEvent becomes an Event with a sequential
 * message guid, and in parallel its bodies are unzipped and recompressed while its context is
 * filtered and compressed. Log then resolves each event's log agent, endpoint and message type,
 * creating them when missing. The log agent is cached per agent value id, and a foreign key error
 * triggers one retry after clearing the caches. The insert itself runs in a read-committed
 * transaction under the deadlock retry policy, and helper managers are created lazily from the
 * connection string unless injected.
 */
using System ;
using System.Linq ;
using System.Collections.Generic ;
using System.Threading.Tasks ;
using System.Transactions ;
using Microsoft.Data.SqlClient ;
using Microsoft.Extensions.Logging ;
using Gallerel.Libraries.Common.Generic ;
using Gallerel.Libraries.Contracts.LogRestApi ;
using Gallerel.Libraries.Core.Exceptions ;
using Gallerel.Libraries.Core.Extensions ;
using Gallerel.Libraries.Core.Helpers ;
using Gallerel.Libraries.Core.Interfaces ;
using Gallerel.Libraries.DAL.Log ;
using Gallerel.Libraries.Model.Api.v1_0 ;
using Gallerel.Libraries.Model.Config ;
using Gallerel.Libraries.Model.Config.Interfaces ;
using Gallerel.Libraries.Model.Log ;
using Gallerel.Libraries.Packager ;
using Gallerel.Libraries.StaticLoggerFactory ;
using Gallerel.Libraries.Utils ;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manager for Log (External) Rest API
    /// </summary>
    public class ExternalLogManager:BaseManager
    {
        /// <summary>
        /// Kept alongside the base class fields because GetManager passes these two values to each
        /// lazily created manager.
        /// </summary>
        private readonly string connectionString;
        private readonly string domainUser;

        #region Managers
 
        /// <summary>
        /// Backing fields stay null until their property is first read, unless the last constructor
        /// injects them.
        /// </summary>
        private MessageDataManager privateMessageDataManager ;

        /// <summary>
        /// Each property goes through GetManager, so the manager is built on first access and
        /// reused afterwards.
        /// </summary>
        internal MessageDataManager MessageDataManager
        {
            get
            {
                return GetManager(ref privateMessageDataManager) ;
            }
        }
        private EventManager privateEventManager ;

        internal EventManager EventManager
        {
            get
            {
                return GetManager(ref privateEventManager) ;
            }
        }
        private LogPointManager privateLogPointManager ;

        internal LogPointManager LogPointManager
        {
            get
            {
                return GetManager(ref privateLogPointManager) ;
            }
        }
        private MessageTypeManager privateMessageTypeManager ;

        internal MessageTypeManager MessageTypeManager
        {
            get
            {
                return GetManager(ref privateMessageTypeManager) ;
            }
        }
        private EndPointManager privateEndPointManager ;

        internal EndPointManager EndPointManager
        {
            get
            {
                return GetManager(ref privateEndPointManager) ;
            }
        }
        private LogAgentManager privateLogAgentManager ;

        internal LogAgentManager LogAgentManager
        {
            get
            {
                return GetManager(ref privateLogAgentManager) ;
            }
        }

        private SystemParameterManager privateSystemParameterManager ;
        internal SystemParameterManager SystemParameterManager {
            get {
                return GetManager(ref privateSystemParameterManager) ;
            }
        }

        /// <summary>
        /// Not readonly so that the second constructor can replace the instance the first one
        /// built.
        /// </summary>
        private Events _eventsContext;
        /// <summary>
        /// Shared by all parallel workers in CompressBodiesAndContexts, for both bodies and
        /// contexts.
        /// </summary>
        private readonly DTASpyCompressor _compressor;

        #endregion

        /// <summary>
        /// SQL Server error number that ResolveEndPoint catches to trigger its single retry.
        /// </summary>
        private const int ForeignKeyViolation = 547;

        /// <summary>
        /// Log Manager
        /// </summary>
        public ExternalLogManager(string databaseConnectionString, string domainUser):base(databaseConnectionString, domainUser)
        {
            connectionString = databaseConnectionString;
            this.domainUser = domainUser;
            _compressor = new DTASpyCompressor();

            _eventsContext = new Events(connectionString, domainUser);
        }

        public ExternalLogManager(string databaseConnectionString, string domainUser, Events eventsContext):this(databaseConnectionString, domainUser)
        {
            // Replaces the Events built by the chained constructor, so the caller's context is the
            // one Log writes through.
            _eventsContext = eventsContext;
        }

        public ExternalLogManager(string databaseConnectionString, string domainUser, Events eventsContext, LogAgentManager logAgentManager, EndPointManager endPointManager, MessageTypeManager messageTypeManager):this(databaseConnectionString, domainUser, eventsContext)
        {
            // With the backing fields filled, GetManager finds them non-null and never builds its
            // own; the remaining managers are still created lazily.
            privateLogAgentManager = logAgentManager;
            privateEndPointManager = endPointManager;
            privateMessageTypeManager = messageTypeManager;
        }

        /// <summary>
        /// Builds T with Activator.CreateInstance from the connection string and domain user, so
        /// every manager used this way needs a public constructor taking those two strings; the
        /// instance is stored back through ref so later calls reuse it.
        /// </summary>
        private T GetManager<T>(ref T privateManager)
        {
            if (privateManager == null)
            {
                // Skapa instansen med aktiverare...
                var privateManagerFromReflection = Activator.CreateInstance(typeof (T), connectionString, domainUser);
                privateManager = (T) privateManagerFromReflection;
            }

            return privateManager;
        }

        private LogAgent GetAddOrGetLogAgent(Event externalEvent, Guid correlationId)
        {
            try
            {
                // One cache entry per agent value id; for example, AgentSourceId 12 gives the key
                // LogAgentManager_ValueId_12, kept for 365 days from now.
                var managerCacheKey = $"LogAgentManager_ValueId_{externalEvent.AgentSourceId}";

                // The factory, which reads or creates the log agent in the database, runs only
                // when the key is missing from the cache.
                var cachedLogAgent = _cache.GetOrAdd(managerCacheKey, () =>
                                        LogAgentManager.CreateIfNotExistsByValueIdUncached(externalEvent.AgentSourceId, GetGuid(correlationId)),
                                        DateTimeOffset.Now.AddDays(365));

                if (cachedLogAgent != null) return cachedLogAgent;

                // A null result would otherwise stay cached for a year, so the entry is removed
                // before throwing and the next event queries the database again.
                _cache.Invalidate(managerCacheKey);
                throw new Exception("Log Agent is not in the Cache. There is most likely a problem with the config database.");
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the exception thrown just above, in a
                // LogAPIException that names the agent value id.
                throw new LogAPIException($"Unable to fetch the Log Agent for Log Event, Agent Value Id: {externalEvent.AgentSourceId}", ex);
            }
        }

        public List<(Guid MessageId, long LogAgentSourceId)> Log(List<Event> events, List<MessageDataPart> bodies, List<MessageDataPart> contexts, Guid correlationId)
        {
            // Reassigned so that all resolution calls below and the write use the value GetGuid
            // returns.
            correlationId = GetGuid(correlationId);

            #region Find the Log Agent(could hit db) , message typ, end point (hits db)

            // Resolution runs outside the transaction and the retry policy, one event at a time,
            // and changes the events in place; a failure here stops the whole batch before
            // anything is written.
            foreach (var externalEvent in events)
            {
                var endPoint = ResolveEndPoint(externalEvent, correlationId);

                var messageType = MessageTypeManager.CreateIfNotExists(externalEvent.OriginalMessageTypeName, correlationId);


                // Ids are copied only when both the resolved object and its id are present;
                // otherwise the event keeps whatever MessageTypeId or EndpointId it already had.
                if (messageType != null)
                {
                    if (messageType.MessageTypeId != null)
                        externalEvent.MessageTypeId = messageType.MessageTypeId.Value;
                }

                if (endPoint != null)
                {
                    if (endPoint.EndPointId != null)
                        externalEvent.EndpointId = endPoint.EndPointId.Value;
                }

                //Default to main logging user when ProcessingUser is null
                if (string.IsNullOrEmpty(externalEvent.ProcessingUser))
                    externalEvent.ProcessingUser = _currentUser;
            }
            #endregion

            // The lambda creates its own TransactionScope, so each retry starts a fresh
            // read-committed transaction; the ids resolved above are not recomputed.
            return Helpers.DeadlockRetryPolicy.Instance.Execute(() =>
            {
                using (var scope = TransactionScopeFactory.CreateReadCommitted(TransactionScopeOption.Required))
                {
                    var retval = _eventsContext.Log(events, bodies, contexts);
                    // Complete must come before the scope is disposed or the insert rolls back; an
                    // exception skips it, so the work is rolled back before the policy decides
                    // whether to retry.
                    scope.Complete();
                    return retval;
                }
            });
        }

        /// <summary>
        /// Resolves the endpoint for an event, recovering once on a foreign key SqlException
        /// (547) by invalidating the cached Log Agent and End Point entries and
        /// re-running the resolution.
        /// </summary>
        private EndPoint ResolveEndPoint(Event externalEvent, Guid correlationId)
        {
            // Local function, so the first attempt and the retry perform the same lookup: log
            // agent first, then the endpoint under that agent.
            EndPoint Resolve()
            {
                var logAgent = GetAddOrGetLogAgent(externalEvent, correlationId);

                return EndPointManager.CreateIfNotExists(
                    externalEvent.EndpointName,
                    externalEvent.EndpointUri,
                    (Direction) externalEvent.EndpointDirection,
                    new EndPointType() { EndPointTypeId = externalEvent.EndpointTypeId },
                    logAgent,
                    correlationId);
            }

            try
            {
                return Resolve();
            }
            catch (SqlException ex) when (ex.Number == ForeignKeyViolation)
            {
                // A foreign key rejected the referenced parent. Invalidate the cached
                // entries and retry once; if it fails again the exception is rethrown.
                LogAgentManager.InvalidateCache();
                // Both caches are cleared so that the second Resolve reads the log agent and
                // endpoint from the database again.
                EndPointManager.InvalidateCreateIfNotExistsCache();

                // Not wrapped in a try, so a second foreign key failure propagates out of Log.
                return Resolve();
            }
        }

        public List<(Guid MessageId, long LogAgentSourceId)> Log(List<LogEvent> logEvents, Guid correlationId)
        {
            // Conversion and compression need no database and happen first; Log then resolves ids
            // and writes.
            var (events, bodies, contexts) = CompressBodiesAndContexts(logEvents);

            return Log(events, bodies, contexts, correlationId);
        }

        private Event ConvertLogEventToEvent(LogEvent e, int? numberOfMessageBodies, long? totalSize)
        {
            // Enum values from the API are kept by number: directions and endpoint type are cast
            // straight to their stored types.
            var eventDirection = GetEventDirection(e.EventDirection);

            var event_ = new Event()
                             {
                                 LogDateTime = e.LogDateTime,
                                 AgentSourceId = e.LogAgentValueId,
                                 EndpointName = e.EndPointName,
                                 EndpointUri = e.EndPointUri,
                                 EndpointTypeId = (int)e.EndPointTypeId,
                                 EndpointDirection = (int) e.EndPointDirection,
                                 OriginalMessageTypeName = e.OriginalMessageTypeName,
                                 EventDirection = eventDirection,
                                 NumberOfMessageBodies = numberOfMessageBodies,
                                 EventNumber = e.EventNumber
                             };


            // Blank or whitespace-only text is stored as null rather than as an empty string.
            event_.LogText = (string.IsNullOrWhiteSpace(e.LogText)) ? default(string) : e.LogText;
            event_.LogStatusId = (long) e.LogStatus ;
            // A missing activity id becomes Guid.Empty.
            event_.ServiceInstanceActivityId = e.ServiceInstanceActivityId ?? Guid.Empty;
            event_.SequenceNo = e.SequenceNo;
            event_.ProcessingMachineName = e.ProcessingMachineName;
            event_.ProcessName = e.ProcessName;
            event_.ProcessingModuleName = e.ProcessingModuleName;
            event_.ProcessingModuleType = e.ProcessingModuleType;
            event_.ApplicationInterchangeId = e.ApplicationInterchangeId;
            event_.LocalInterchangeId = e.LocalInterchangeId;
            event_.ProcessingTime = e.ProcessingTime;
            // Every new event starts in the Started processing state, whatever the input says.
            event_.ProcessingState = ProcessingState.Started;
            event_.ProcessingUser = e.ProcessingUser;
            // Size and NumberOfMessageBodies take the passed values; CompressBodiesAndContexts
            // passes 0 and overwrites both once bodies are found.
            event_.Size = totalSize;

            return event_;
        }

        /// <summary>
        /// Trigger removal of Context "filters" in BizTalk context messages.
        /// If key will be removed depends on the ContextFiler parameter key named "ContextPropertiesFilters"
        /// </summary>
        public void RemoveContextPropertiesUsingSP(IDictionary<string, string> contextProperties)
        {
            // A null or empty context returns at once without touching the cache; any later
            // exception is swallowed, so filtering never stops the event from being logged.
            if (contextProperties == null || contextProperties.Count == 0) return;

            try
            {
                // The parsed filter set is cached under the parameter key plus "_Compiled", so the
                // system parameter is read and parsed only when the entry is missing; a missing
                // parameter passes null to Parse.
                var filterSet = _cache.GetOrAdd(
                    SystemParameterKeys.ContextPropertiesFilters + "_Compiled",
                    () => Helpers.ContextPropertiesFilterSet.Parse(SystemParameterManager.GetByKey(SystemParameterKeys.ContextPropertiesFilters)?.Value));

                // Matching keys are removed from the caller's dictionary in place, which is why
                // the context is compressed only after this call.
                filterSet.RemoveMatching(contextProperties);
            }
            catch (Exception) { }
        }

        private (List<Event> events, List<MessageDataPart> bodies, List<MessageDataPart> contexts ) CompressBodiesAndContexts(List<LogEvent> logEvents)
        {
            // ConcurrentBag is used because the parallel loop adds parts from several threads; the
            // returned lists are therefore not in event order, and each part is tied to its event
            // by MessageGuid.
            var bodies = new System.Collections.Concurrent.ConcurrentBag<MessageDataPart>();
            var contexts = new System.Collections.Concurrent.ConcurrentBag<MessageDataPart>();

            // Keeps each new Event next to its source LogEvent; unlike the bags, this list keeps
            // the input order.
            var events = new List<(Event, LogEvent)>();

            foreach (var e in logEvents)
            {
                var newEvent = ConvertLogEventToEvent(e, 0, 0);
                // The guid is assigned before the parallel loop so every body and context part can
                // reference it.
                newEvent.MessageGuid = (Guid)SequentialGuid.NewSequentialGuid();

                events.Add((newEvent, e));
            }

            // Each worker changes only its own Event and adds to the thread-safe bags.
            Parallel.ForEach(events, item =>
                                     {
                                         var currentEvent = item.Item1;
                                         var logEvent = item.Item2;

                                         var hasDataOrContext = false;

                                         long totalSize;
                                         var byteArrays = GetEventBodies(logEvent, out totalSize);

                                         // A total size of zero means no body part is stored, even
                                         // when an empty Body array was supplied.
                                         if (totalSize > 0)
                                         {
                                             for (int bodyIndex = 0; bodyIndex < byteArrays.Count; bodyIndex++)
                                             {
                                                 // Bodies arrive gzip-compressed: each is
                                                 // decompressed and recompressed with the
                                                 // DTASpyCompressor, Size records the received
                                                 // compressed length, and BodyId is the position in
                                                 // the list built by GetEventBodies.
                                                 bodies.Add(new MessageDataPart(currentEvent.MessageGuid.Value)
                                                 {
                                                     MessageBody =
                                                         _compressor.CompressMessage(
                                                             GZipCompressor.Decompress(byteArrays[bodyIndex])),
                                                     BodyId = bodyIndex,
                                                     PartIndex = 0,
                                                     LogDateTime = currentEvent.LogDateTime,
                                                     Size = byteArrays[bodyIndex].Length,
                                                     IsFragmented = false,
                                                     LogAgentSourceId = currentEvent.AgentSourceId
                                                 });
                                             }

                                             hasDataOrContext = true;
                                             // Example: a 100-byte Body plus Bodies holding a
                                             // 200-byte array, an empty array and null gives two
                                             // parts with BodyId 0 and 1, NumberOfMessageBodies 2
                                             // and Size 300.
                                             currentEvent.NumberOfMessageBodies = byteArrays.Count;
                                             currentEvent.Size = totalSize;
                                         }

                                         if (logEvent.Context != null)
                                         {
                                             RemoveContextPropertiesUsingSP(logEvent.Context);

                                             contexts.Add(new MessageDataPart(currentEvent.MessageGuid.Value)
                                             {
                                                 MessageBody = _compressor.CompressContext(logEvent.Context),
                                                 LogDateTime = currentEvent.LogDateTime,
                                                 LogAgentSourceId = currentEvent.AgentSourceId
                                             });
                                             hasDataOrContext = true;
                                         }

                                         // With neither body nor context the guid is cleared, so
                                         // the event goes to Log without a MessageGuid.
                                         if (hasDataOrContext == false)
                                             currentEvent.MessageGuid = default(Guid?);
                                     });

            // Events come back in input order; the bags are copied into lists.
            return (events.Select(i => i.Item1).ToList(),
                    bodies.ToList(),
                    contexts.ToList()
                    );
        }

        private EventDirection? GetEventDirection(LogEventEventDirection? inEventDirection)
        {
            EventDirection? eventDirection = null;

            if (inEventDirection != null)
            {
                // Cast by numeric value, so the two enums must keep matching values; null stays
                // null.
                eventDirection = (EventDirection) inEventDirection;
            }

            return eventDirection;
        }

        private List<byte[]> GetEventBodies(LogEvent e, out long totalSize)
        {
            var bodyByteArrays = new List<byte[]>();
            totalSize = 0;

            // Body is added even when empty, while entries in Bodies are skipped when null or
            // empty.
            if (e.Body != null)
            {
                bodyByteArrays.Add(e.Body);
                totalSize += e.Body.Length;
            }
            if (e.Bodies != null)
            {
                foreach (var body in e.Bodies)
                {
                    if (body != null && body.Length > 0)
                    {
                        bodyByteArrays.Add(body);
                        totalSize += body.Length;
                    }
                }
            }

            return bodyByteArrays;
        }
    }
}
