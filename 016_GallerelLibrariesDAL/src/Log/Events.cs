/*
 * Reads and changes event rows in log databases by running stored procedures on the configuration
 * database that DataAccess connects to. Each call passes the target log server and database names,
 * so one set of procedures serves many log databases. Most methods fill a Dapper DynamicParameters
 * set and hand it to base helpers such as Count, Execute, Query or their long-timeout forms.
 * SelectNumberOfUnprocessed and CopyTrackedEvents build ADO.NET commands instead. Every reindex
 * and delete procedure also receives a correlationId and the user given to the constructor.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using TimeSpan = System.TimeSpan;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Sql;

namespace Gallerel.Libraries.DAL.Log
{
    /// <summary>
    /// Holds no state of its own: each method receives the log database to act on as an argument
    /// or, in DeleteEvents, through each item's LogDatabaseId.
    /// </summary>
    public class Events : DataAccess
    {
        public Events(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Sql Command = [Log_Events_CountUnprocessed]
        /// </summary>
        /// <param name="messageTypeId"></param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public virtual int SelectNumberOfUnprocessed(int messageTypeId, LogDatabase logDatabase)
        {
            try
            {
                // These are plain SqlParameter objects because GetSqlCommand takes a SqlParameter
                // list, unlike the DynamicParameters sets used elsewhere in the class.
                var parameters = new List<SqlParameter>
                {
                    new("@messageTypeId", messageTypeId),
                    new("@logServerName", logDatabase.Server),
                    new("@logDatabaseName", logDatabase.Database)
                };

                using (DbConnection connection = CreateConnection())
                {
                    using (DbCommand cmd = GetSqlCommand(connection, "[Log_Events_CountUnprocessed]", parameters))
                    {
                        // Setting StoredProcedure makes the bracketed name run as a procedure call
                        // rather than as command text.
                        cmd.CommandType = CommandType.StoredProcedure;

                        // The unboxing cast requires a non-null int in the first column of the
                        // first row. No row (null), a NULL value (DBNull) or another numeric type
                        // such as bigint throws here, and the catch below rewraps it.
                        return (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception e)
            {
                // The inner exception is kept and its message copied into the new text, so callers
                // see both the log database and the configuration server in use.
                throw new Exception(
                    $"Failed to count unprocessed messages in the specified Log Database: '{logDatabase}', using configuration database '{DatabaseName}, on database server '{DatabaseServerName}'. \r\nException details: {e.Message}",
                    e);
            }
        }

        /// <summary>
        /// Sql Command = dbo.[Log_Events_ReindexEvent]
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        /// <WARNING>
        /// WARNING WARNING WARNING WARNING WARNING 
        /// 
        /// Parameters order important when calling with Method Execute and explicitly using DbCommand!!
        /// 
        /// </WARNING>
        public int ReindexEvent(Guid eventId, LogDatabase logDatabase, Guid correlationId)
        {
            int result;
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("@eventId", eventId, DbType.Guid);
                parameters.Add("@logServerName", logDatabase.Server, DbType.String);
                parameters.Add("@logDatabaseName", logDatabase.Database, DbType.String);
                // correlationId and domainUser carry no DbType, so Dapper infers the types from
                // the Guid and string values.
                parameters.Add("@correlationId", correlationId);
                parameters.Add("@domainUser", currentUser);

                // The int returned by the base Count helper for this procedure becomes the
                // method's result; failures from it are rewrapped below with the event id.
                result = Count(parameters, "Log_Events_ReindexEvent");
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Failed to reset the processed state for messages of provided EventId '{eventId}' in the Log database '{logDatabase.Database} on database server '{logDatabase.Server}'. \r\nException details: {e.Message}",
                    e);
            }

            return result;
        }

        /// <summary>
        /// Sql Command = dbo.[Log_Events_ReindexMessageType]
        /// </summary>
        /// <param name="messageTypeId"></param>
        /// <returns></returns>
        public int ReindexMessageType(int messageTypeId, LogDatabase logDatabase, DateTime? fromDate, DateTime? toDate, Guid correlationId)
        {
            try
            {
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("@messageTypeId", messageTypeId, DbType.Int32);
                parameters.Add("@logServerName", logDatabase.Server, DbType.String);
                parameters.Add("@logDatabaseName", logDatabase.Database, DbType.String);

                // The range is sent only when both ends are given. A single bound is dropped
                // rather than sent alone.
                if (fromDate.HasValue && toDate.HasValue)
                {
                    parameters.Add("@fromDate", fromDate, DbType.DateTime2);
                    parameters.Add("@toDate", toDate, DbType.DateTime2);
                }

                parameters.Add("@correlationId", correlationId);
                parameters.Add("@domainUser", currentUser);

                // Runs through the base class's long-timeout helper, where ReindexEvent uses plain
                // Count.
                return CountWithLongTimeout(parameters, "Log_Events_ReindexMessageType");
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Failed to reset processed state for messages of provided MessageTypeId '{messageTypeId}' in IMLog database '{logDatabase.Database} on database server '{logDatabase.Server}'. \r\nException details: {e.Message}",
                    e);
            }
        }

        /// <summary>
        /// As ReindexMessageType, limited to events processed before processedBefore; cancellable.
        /// </summary>
        public Task<int> ReindexMessageTypeAsync(int messageTypeId, LogDatabase logDatabase, DateTime? fromDate, DateTime? toDate, DateTimeOffset processedBefore, Guid correlationId, CancellationToken cancellationToken)
        {
            // There is no try block here. A null logDatabase throws NullReferenceException
            // synchronously while the parameters are built, before any Task exists. Query errors
            // are not rewrapped the way ReindexMessageType rewraps them.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@messageTypeId", messageTypeId, DbType.Int32);
            parameters.Add("@logServerName", logDatabase.Server, DbType.String);
            parameters.Add("@logDatabaseName", logDatabase.Database, DbType.String);

            if (fromDate.HasValue && toDate.HasValue)
            {
                parameters.Add("@fromDate", fromDate, DbType.DateTime2);
                parameters.Add("@toDate", toDate, DbType.DateTime2);
            }

            // processedBefore is the only parameter added beyond ReindexMessageType's set, and the
            // procedure name is the same. It is typed DateTimeOffset, so the offset is sent too.
            parameters.Add("@processedBefore", processedBefore, DbType.DateTimeOffset);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            // The Task is returned without await, so cancellation works only as far as
            // CountWithLongTimeoutAsync passes the token on.
            return CountWithLongTimeoutAsync(parameters, "Log_Events_ReindexMessageType", cancellationToken);
        }

        /// <summary>
        /// Sql Command = [Log_Events_SelectEncodingSourcesByMessageGuid]
        /// </summary>
        /// <param name="messageGuid"></param>
        /// <param name="logDatabase"></param>
        /// <returns></returns>
        public EventEncodingSources SelectEncodingSourcesByMessageGuid(Guid messageGuid, LogDatabase logDatabase)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@messageGuid", messageGuid, DbType.Guid);
            parameters.Add("@logServerName", logDatabase.Server, DbType.String);
            parameters.Add("@logDatabaseName", logDatabase.Database, DbType.String);

            using (DbConnection connection = CreateConnection())
            {
                // FirstOrDefault runs inside the using block, so the row is read before the
                // connection is disposed. It gives null when no encoding sources match the
                // message.
                return Query<EventEncodingSources>(parameters, "Log_Events_SelectEncodingSourcesByMessageGuid", connection, null).FirstOrDefault();
            }
        }

        /// <summary>
        /// Sql Command = [Log_Events_DeleteEvents]
        /// 
        /// Removed all rows for provided EventItems in the Log database.
        /// 
        /// These can be individual EventIds or MessageGuids.
        /// </summary>
        /// <param name="eventItems"></param>
        public void DeleteEvents(List<EventItem> eventItems, Guid correlationId)
        {
            // This accessor uses this instance's connection string and user, so the log database
            // lookups go to the same configuration database.
            LogDatabases dat = new LogDatabases(connectionString, currentUser);
            // Declared outside the try so the catch can name the database whose group was in
            // progress. It stays null if the failure comes before the first lookup, hence the
            // null-conditional access in the message.
            LogDatabase logDatabase = null;

            try
            {
                // Grouping by LogDatabaseId means each log database is looked up once and receives
                // one procedure call with all its ids; five items spread over databases 1 and 2
                // give two calls. An empty list makes no calls. No scope is opened here, so unless
                // the caller has one, a failure in a later group leaves earlier deletions in
                // place.
                foreach (var databaseEventItems in eventItems.GroupBy(e => e.LogDatabaseId))
                {
                    logDatabase = dat.SelectById(databaseEventItems.Key);

                    // Only each item's EventId goes into the Guid table-valued parameter named
                    // events.
                    var guidTableType = databaseEventItems.Select(e => e.EventId).ToList();

                    DynamicParameters parameters = new DynamicParameters();
                    parameters.AddGuidTable(guidTableType, "events");
                    parameters.Add("@logServerName", logDatabase.Server);
                    parameters.Add("@logDatabaseName", logDatabase.Database);
                    parameters.Add("@correlationId", correlationId);
                    parameters.Add("@domainUser", currentUser);

                    Execute(parameters, "Log_Events_DeleteEvents");
                }
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Failed to remove events in Gallerel Log database '{logDatabase?.Database}' on database server '{logDatabase?.Server}'. \r\nException details: {e.Message}",
                    e);
            }
        }

        /// <summary>
        /// Count All rows in Events table
        /// Sql Command = [Log_Events_CountAll]
        /// </summary>
        /// <returns></returns>
        public int CountAll(DateTime fromDateTime, DateTime toDateTime, LogDatabase logDatabase)
        {
            // Both bounds are always sent, with types inferred from the DateTime values.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@fromDateTime", fromDateTime);
            parameters.Add("@toDateTime", toDateTime);
            parameters.Add("@logServerName", logDatabase.Server);
            parameters.Add("@logDatabaseName", logDatabase.Database);

            return Count(parameters, "Log_Events_CountAll");
        }

        /// <summary>
        /// Sql Command = [Log_Events_UpdateProcessed].
        /// </summary>
        /// <returns></returns>
        public virtual void UpdateProcessedEvent(EventToProcess eventToProcess, DefaultContextPropertyValues defaultContextPropertyValues)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@eventId", eventToProcess.EventId);
            parameters.Add("@interchangeId", eventToProcess.LocalInterchangeId);
            parameters.Add("@applicationInterchangeId", eventToProcess.ApplicationInterchangeId);
            parameters.Add("@endPointId", eventToProcess.EndPointId);
            parameters.Add("@logText", defaultContextPropertyValues.LogText);
            parameters.Add("@logStatusId", defaultContextPropertyValues.LogStatus);
            parameters.Add("@messageTypeId", defaultContextPropertyValues.MessageTypeId);
            parameters.Add("@processingState", (int)defaultContextPropertyValues.ProcessingState);
            parameters.Add("@processingServerName", defaultContextPropertyValues.ProcessingServerName);
            parameters.Add("@processName", defaultContextPropertyValues.ProcessName);
            parameters.Add("@processingModuleName", defaultContextPropertyValues.ProcessingModuleName);
            parameters.Add("@processingModuleType", defaultContextPropertyValues.ProcessingModuleType);
            parameters.Add("@processingTime", defaultContextPropertyValues.ProcessingTime);
            parameters.Add("@serviceInstanceActivityId", defaultContextPropertyValues.ServiceInstanceActivityId);
            parameters.Add("@totalSize", eventToProcess.TotalSize);

            // A null and an empty body list both send 0, so the parameter is always present; three
            // bodies send 3.
            if (eventToProcess.BodiesToProcess != null && eventToProcess.BodiesToProcess.Count > 0)
            {
                parameters.Add("@numberOfMessageBodies", eventToProcess.BodiesToProcess.Count);
            }
            else
            {
                parameters.Add("@numberOfMessageBodies", 0);
            }

            parameters.Add("@eventDirection", eventToProcess.EventDirection);
            parameters.Add("@logServerName", eventToProcess.LogDatabase.Server);
            parameters.Add("@logdatabaseName", eventToProcess.LogDatabase.Database);
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "Log_Events_UpdateProcessed");
        }

        /// <summary>
        /// Sql Command = [Log_DTACopyTrackedEvents].
        /// </summary>
        /// <returns></returns>
        public DTACopyTrackedEvents CopyTrackedEvents(int maxNumberOfCopiedEventRows, String dateDiffUnit, Int64 logAgentValueId, DTACopyTrackedEvents lastTrackedEvents, Guid correlationId)
        {
            var returnValues = new DTACopyTrackedEvents();

            // The scope wraps the procedure in one transaction for up to 15 minutes. If anything
            // throws before Complete, disposing the scope rolls the work back, so no partial copy
            // is kept.
            using (TransactionScope scope = new(TransactionScopeOption.Required, TimeSpan.FromMinutes(15)))
            {
                // The connection is created inside the scope so that, when opened, it enlists in
                // the ambient transaction.
                using (DbConnection connection = CreateConnection())
                {
                    // A SqlCommand is built directly so that ExecuteReader yields a SqlDataReader
                    // for the nullable reads below.
                    using (SqlCommand cmd = new("Log_DTACopyTrackedEvents", AsSqlConnection(connection)))
                    {
                        // The 600-second command timeout is shorter than the 15-minute scope
                        // timeout.
                        cmd.CommandTimeout = 600; //10 minutes
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@batchSize", maxNumberOfCopiedEventRows);
                        cmd.Parameters.AddWithValue("@dateDiffUnit", dateDiffUnit);
                        cmd.Parameters.AddWithValue("@logAgentValueId", logAgentValueId);
                        cmd.Parameters.AddWithValue("@correlationId", correlationId);
                        cmd.Parameters.AddWithValue("@domainUser", currentUser);

                        if (lastTrackedEvents != null)
                        {
                            // The resume point is sent only when a previous result has a non-null,
                            // non-zero sequence number. In that case LastCreated must also have a
                            // value, or .Value throws InvalidOperationException. A null or zero
                            // sequence number leaves both parameters out, as on a first call with
                            // lastTrackedEvents null.
                            if (lastTrackedEvents.LastServiceInstanceSequenceNo != null && lastTrackedEvents.LastServiceInstanceSequenceNo.Value != 0)
                            {
                                cmd.Parameters.AddWithValue("@lastSeqNoForTrackedEvents", lastTrackedEvents.LastServiceInstanceSequenceNo.Value);
                                cmd.Parameters.AddWithValue("@lastDateTimeForTrackedEvents", lastTrackedEvents.LastCreated.Value);
                            }
                        }

                        // Only the first row is used, because the loop body always ends in break.
                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // A NULL first column leaves returnValues at its defaults, the same
                            // result as when no row comes back. Columns 1 and 2 may be NULL and
                            // are read as nullable values.
                            if (!reader.IsDBNull(0))
                            {
                                returnValues.InsertedEvents = reader.GetInt32(0);
                                returnValues.LastServiceInstanceSequenceNo = reader.GetNullableInt64(1);
                                returnValues.LastCreated = reader.GetNullableDateTime(2);
                            }

                            break
                                ;
                        }
                    }
                }

                // Reached only when the command and read did not throw; the transaction then
                // commits as the scope is disposed.
                scope.Complete();
            }

            // The result carries the LastServiceInstanceSequenceNo and LastCreated fields that
            // this method reads from lastTrackedEvents. If a row of 500, 1234 and a time is passed
            // back in, the next call sends 1234 and that time as the resume point.
            return returnValues;
        }

        /// <summary>
        /// Sends one event to Log_Events_Insert and returns the first Guid the procedure selects.
        /// It returns null when no row or a NULL comes back.
        /// </summary>
        public Guid? Insert(Event e)
        {
            var parameters = new DynamicParameters();
            // LogDateTime is typed DateTimeOffset so its offset reaches the procedure.
            parameters.Add("@logDateTime", e.LogDateTime, DbType.DateTimeOffset);
            parameters.Add("@agentSourceId", e.AgentSourceId);
            parameters.Add("@EventNumber", e.EventNumber);
            parameters.Add("@logText", e.LogText);
            parameters.Add("@logStatusId", e.LogStatusId);
            parameters.Add("@receiptStatusId", e.ReceiptStatusId);
            parameters.Add("@serviceInstanceActivityId", e.ServiceInstanceActivityId);
            parameters.Add("@serviceInstanceSequenceNo", e.SequenceNo);
            parameters.Add("@processingMachineName", e.ProcessingMachineName);
            parameters.Add("@processName", e.ProcessName);
            parameters.Add("@processingModuleName", e.ProcessingModuleName);
            parameters.Add("@processingModuleType", e.ProcessingModuleType);

            // Both branches of each nullable check add the parameter, with an explicit null when
            // there is no value. As a result processingTime, localInterchangeId, eventDirection,
            // messageGuid and size are always present.
            if (e.ProcessingTime.HasValue)
            {
                parameters.Add("@processingTime", e.ProcessingTime);
            }
            else
            {
                parameters.Add("@processingTime", null);
            }

            parameters.Add("@applicationInterchangeId", e.ApplicationInterchangeId);

            if (e.LocalInterchangeId.HasValue)
            {
                parameters.Add("@localInterchangeId", e.LocalInterchangeId.Value);
            }
            else
            {
                parameters.Add("@localInterchangeId", null);
            }

            parameters.Add("@endPointURI", e.EndpointUri);
            parameters.Add("@endPointName", e.EndpointName);
            parameters.Add("@endPointDirection", e.EndpointDirection);
            parameters.Add("@endPointId", e.EndpointId);

            if (e.EventDirection.HasValue)
            {
                parameters.Add("@eventDirection", e.EventDirection.Value);
            }
            else
            {
                parameters.Add("@eventDirection", null);
            }

            if (e.MessageGuid.HasValue)
            {
                parameters.Add("@messageGuid", e.MessageGuid.Value);
            }
            else
            {
                parameters.Add("@messageGuid", null);
            }

            // Unlike the other nullable fields, numberOfMessageBodies is left out entirely when it
            // has no value, so the procedure gets no such parameter at all.
            if (e.NumberOfMessageBodies.HasValue)
            {
                parameters.Add("@numberOfMessageBodies", e.NumberOfMessageBodies.Value);
            }

            if (e.Size.HasValue)
            {
                parameters.Add("@size", e.Size.Value);
            }
            else
            {
                parameters.Add("@size", null);
            }

            parameters.Add("@processingState", e.ProcessingState);

            parameters.Add("@originalMessageTypeName", e.OriginalMessageTypeName);
            
            // The current user goes under @user here, not under @domainUser as in the other
            // procedures.
            parameters.Add("@user", currentUser);

            using (DbConnection connection = CreateConnection())
            {
                // Dapper queries the connection directly here rather than through a base helper,
                // and FirstOrDefault runs before the connection is disposed.
                return connection.Query<Guid?>("Log_Events_Insert", parameters, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Execute SQL Command= [Log_MessageData_DeleteOldEventsAndData]
        /// </summary>
        public virtual void DeleteOldEventsAndData(string logServerName, string logDatabaseName, Guid correlationId)
        {
            // Takes the server and database names as strings rather than a LogDatabase, and lets
            // failures pass through without wrapping.
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@logServerName", logServerName);
            parameters.Add("@logDatabaseName", logDatabaseName);
            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            ExecuteWithLongTimeout(parameters, "Log_MessageData_DeleteOldEventsAndData");
        }

        /// <summary>
        /// Execute SQL Command= [Log_MessageData_DeleteOldEventsWithNoDataAndContext]
        /// </summary>
        public virtual void DeleteOldEventsWithNoDataAndContext(string logServerName, string logDatabaseName, List<LastDateTimeForTracked> lastDateTimeForTrackedBizTalk, Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@logServerName", logServerName);
            parameters.Add("@logDatabaseName", logDatabaseName);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            // The procedure name lives in one constant, so the error message names the same
            // procedure that was run.
            const string sql = "Log_MessageData_DeleteOldEventsWithNoDataAndContext";

            try
            {
                ExecuteWithLongTimeout(parameters, sql);
            }
            catch (Exception ex)
            {
                // Only the procedure name goes into the new message; the inner exception carries
                // the detail.
                throw new Exception("There is a problem to execute SP: '" + sql + "'.", ex);
            }
        }

        /// <summary>
        /// Execute SQL Command= [Log_MessageData_DeleteDuplicatedDataAndContext]
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        public void DeleteDuplicatedDataAndContext(string server, string database, Guid correlationId)
        {
            // Same parameter set as the other clean-up calls, run through the long-timeout helper
            // with no wrapping of failures.
            var parameters = new DynamicParameters();
            parameters.Add("@logServerName", server);
            parameters.Add("@logDatabaseName", database);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            ExecuteWithLongTimeout(parameters, "Log_MessageData_DeleteDuplicatedDataAndContext");
        }

        /// <summary>
        /// Inserts a batch in one call. Events, bodies and contexts travel as three table-valued
        /// parameters named events, bodies and contexts, and each row the procedure returns becomes
        /// one tuple.
        /// </summary>
        public virtual List<(Guid eventId, Int64 sequenceNo)> Log(List<Event> events, List<MessageDataPart> bodies, List<MessageDataPart> contexts)
        {
            var parameters = new DynamicParameters();
            parameters.AddEventsTable(events, "events");
            parameters.AddMessageDataPartsTable(bodies, "bodies");
            parameters.AddMessageDataPartsTable(contexts, "contexts");

            using DbConnection connection = CreateConnection();
            // Dapper fills value tuples by column position, so the first column must be the event
            // Guid and the second a 64-bit sequence number; the tuple's names play no part. ToList
            // reads every row before the using declaration disposes the connection at the end of
            // the method.
            return Dapper.SqlMapper.Query<(Guid eventId, Int64 sequenceNo)>(connection, "Log_Events_Insert_Batch", parameters, commandType: CommandType.StoredProcedure).ToList();
        }
    }
}
