/*
 * Reads and writes the status codes belonging to a log agent through stored procedures, mapping
 * each result row straight to a LogStatusCode. The two internal WithoutTransaction methods sync a
 * new list against an old one. InsertOrUpdate inserts codes whose id is absent from the old list
 * and updates those whose data differs. Delete removes old codes missing from the new list. They
 * start no transaction themselves, and each call opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.DAL.Config
{
    public class LogStatusCodes : DataAccess
    {
        public LogStatusCodes(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        public List<LogStatusCode> SelectByLogAgent(int logAgentId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@logAgentId", logAgentId);

            return Query(p, "cnfg_LogStatusCodes_SelectByLogAgentId");
        }

        public LogStatusCode SelectById(int logStatusCodeId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@logStatusCodeId", logStatusCodeId);

            // Returns null when no row matches.
            return Query(p, "cnfg_LogStatusCodes_SelectById").FirstOrDefault();
        }

        public LogStatusCode SelectByLogAgentIdAndLogStatus(int logAgentId, long logStatus)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@logAgentId", logAgentId);
            p.Add("@logStatus", logStatus);

            return Query(p, "cnfg_LogStatusCodes_SelectByLogAgentIdAndLogStatus").FirstOrDefault();
        }

        internal void WithoutTransaction_InsertOrUpdate(int logAgentId, List<LogStatusCode> logStatusCodes, List<LogStatusCode> oldLogStatusCodes, Guid correlationId)
        {
            // A null new list means nothing to insert or update; a null old list is treated as
            // empty, so every code is inserted.
            if (logStatusCodes == null)
                return;

            if (oldLogStatusCodes == null)
                oldLogStatusCodes = [];

            LogStatusCode_Data_Comparer logStatusCode_Data_Comparer = new LogStatusCode_Data_Comparer();

            foreach (LogStatusCode logStatusCode in logStatusCodes)
            {
                // Matching is by id, so a new code with a null id matches nothing and is inserted.
                // SingleOrDefault throws if the old list holds the id twice, and .Value throws if
                // an old code has no id.
                LogStatusCode oldLogStatusCode = oldLogStatusCodes.SingleOrDefault(lsc => lsc.LogStatusCodeId.Value == logStatusCode.LogStatusCodeId);

                if (oldLogStatusCode != null)
                {
                    // Codes that the data comparer judges unchanged cause no database call.
                    if (!logStatusCode_Data_Comparer.Equals(logStatusCode, oldLogStatusCode))
                        Update(logAgentId, logStatusCode, correlationId);
                }
                else
                {
                    Insert(logAgentId, logStatusCode, correlationId);
                }
            }
        }

        internal void WithoutTransaction_Delete(int logAgentId, List<LogStatusCode> logStatusCodes, List<LogStatusCode> oldLogStatusCodes, Guid correlationId)
        {
            if (oldLogStatusCodes == null || oldLogStatusCodes.Count == 0)
                return;

            // Old codes whose id has no match in the new list are deleted. Example: old ids 1, 2,
            // 3 and new ids 2, 3, 4 delete only 1, while 4 is left to InsertOrUpdate.
            List<LogStatusCode> deleteLogStatusCodes = oldLogStatusCodes.Except(logStatusCodes, new LogStatusCode_Id_Comparer()).ToList();

            foreach (LogStatusCode logStatusCode in deleteLogStatusCodes)
            {
                Delete(logStatusCode, correlationId);
            }
        }

        public LogStatusCode Insert(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(logAgentId, logStatusCode, correlationId);

            // Single throws unless the procedure returns exactly one row, the stored code.
            return Query(p, "cnfg_LogStatusCodes_Insert").Single();
        }

        public LogStatusCode Update(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultInsertUpdateParameters(logAgentId, logStatusCode, correlationId);

            // Update adds the id on top of the shared insert parameters to pick the row to change.
            p.Add("@logStatusCodeId", logStatusCode.LogStatusCodeId);

            return Query(p, "cnfg_LogStatusCodes_Update").Single();
        }

        private void Delete(LogStatusCode logStatusCode, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@logStatusCodeId", logStatusCode.LogStatusCodeId);
            // Every write carries the current user and the correlation id, so each change records
            // who made it and which correlation id groups it.
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            Execute(p, "cnfg_LogStatusCodes_Delete");
        }

        private DynamicParameters CreateDefaultInsertUpdateParameters(int logAgentId, LogStatusCode logStatusCode, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@logStatus", logStatusCode.LogStatus);
            p.Add("@logAgentId", logAgentId);
            p.Add("@logStatusCodeType", logStatusCode.LogStatusCodeType);
            p.Add("@description", logStatusCode.Description);
            p.Add("@url", logStatusCode.URL);
            // The cast makes member lookup use the IsActive defined on ConfigActiveDeletedItem
            // rather than any same-named member on LogStatusCode.
            p.Add("@isActive", ((ConfigActiveDeletedItem)logStatusCode).IsActive);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        private List<LogStatusCode> Query(DynamicParameters p, string procedureName)
        {
            using (var connection = CreateConnection())
            {
                // buffered: true reads all rows into the list before the connection is disposed at
                // the end of the using block.
                return connection.Query<LogStatusCode>(procedureName, p, commandType: CommandType.StoredProcedure, buffered: true).ToList();
            }
        }
    }
}
