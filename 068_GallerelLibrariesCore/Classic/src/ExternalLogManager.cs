// Classic (net48) side of 068's ExternalLogManager: logs one event with its body and context, through the procedures 016's Events, MessageData and MessageContexts call.
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Packager;

namespace Gallerel.Libraries.Core
{
    public class ExternalLogManager
    {
        private readonly string _connectionString;
        private readonly string _domainUser;
        private readonly DTASpyCompressor _compressor = new DTASpyCompressor();

        public ExternalLogManager(string databaseConnectionString, string domainUser)
        {
            _connectionString = databaseConnectionString;
            _domainUser = domainUser;
        }

        /// <summary>
        /// Inserts the event (Log_Events_Insert), then its body as body 0 (Log_MessageData_Insert) and its
        /// context into the active log database (Log_MessageContext_Update), both compressed as the
        /// batch path compresses them and tied to the event by a new message guid. Returns the event id
        /// the insert answers with.
        /// </summary>
        public Guid? Log(Event e, byte[] body, IDictionary<string, string> context)
        {
            if (string.IsNullOrEmpty(e.OriginalMessageTypeName)) e.OriginalMessageTypeName = "Unknown";
            e.MessageGuid = body != null || context != null ? Guid.NewGuid() : (Guid?)null;
            if (body != null)
            {
                e.NumberOfMessageBodies = 1;
                e.Size = body.Length;
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                var eventId = connection.Query<Guid?>("Log_Events_Insert", EventParameters(e), commandType: CommandType.StoredProcedure).FirstOrDefault();

                if (body != null)
                {
                    var p = new DynamicParameters(new { messageGuid = e.MessageGuid, bodyId = 0, messageBody = _compressor.CompressMessage(body), size = (long?)body.Length, logAgentValueId = e.AgentSourceId });
                    p.Add("@logDateTime", e.LogDateTime, DbType.DateTimeOffset);
                    connection.Execute("Log_MessageData_Insert", p, commandType: CommandType.StoredProcedure);
                }

                if (context != null)
                {
                    var logDatabase = new LogDatabasesManager(_connectionString, _domainUser).SelectActiveLogDatabase();
                    connection.Execute("Log_MessageContext_Update", new { messageGuid = e.MessageGuid, messageContext = _compressor.CompressContext(context), logDatabaseName = logDatabase?.Database, logServerName = logDatabase?.Server }, commandType: CommandType.StoredProcedure);
                }

                return eventId;
            }
        }

        /// <summary>
        /// Logs the event as Log(e, body, context) does, for one job of the caller (093's pickups); Log_Events_Insert
        /// takes no correlation id, so the id stays with the caller's own log lines.
        /// </summary>
        public Guid? Log(Event e, byte[] body, IDictionary<string, string> context, Guid correlationId) => Log(e, body, context);

        private DynamicParameters EventParameters(Event e)
        {
            var parameters = new DynamicParameters(new
            {
                agentSourceId = e.AgentSourceId, e.EventNumber, logText = e.LogText, logStatusId = e.LogStatusId, receiptStatusId = e.ReceiptStatusId,
                serviceInstanceActivityId = e.ServiceInstanceActivityId, serviceInstanceSequenceNo = e.SequenceNo, processingMachineName = e.ProcessingMachineName,
                processName = e.ProcessName, processingModuleName = e.ProcessingModuleName, processingModuleType = e.ProcessingModuleType, processingTime = e.ProcessingTime,
                applicationInterchangeId = e.ApplicationInterchangeId, localInterchangeId = e.LocalInterchangeId, endPointURI = e.EndpointUri, endPointName = e.EndpointName,
                endPointDirection = e.EndpointDirection, endPointId = e.EndpointId, eventDirection = e.EventDirection, messageGuid = e.MessageGuid, size = e.Size,
                processingState = e.ProcessingState, originalMessageTypeName = e.OriginalMessageTypeName, user = _domainUser
            });
            parameters.Add("@logDateTime", e.LogDateTime, DbType.DateTimeOffset);
            if (e.NumberOfMessageBodies.HasValue) parameters.Add("@numberOfMessageBodies", e.NumberOfMessageBodies.Value);
            return parameters;
        }
    }
}
