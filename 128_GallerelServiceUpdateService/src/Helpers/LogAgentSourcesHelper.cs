/*
 * Reads and saves log agent sources in SQL Server. Each source can be paired with at most one
 * BizTalk log agent row, held in a second table keyed by LogAgentSourceId. Reads use a LEFT JOIN,
 * and SqlMapToLogAgentSource reads its columns by position, so a source with no agent row comes
 * back without a BizTalkLogAgent. Save runs three steps in order: it upserts the source (learning
 * its new id on insert), then upserts or deletes the agent row under that id, then reads the
 * result back. Every method opens and closes its own connection, so the steps of Save do not share
 * a transaction.
 */
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Utils.Extensions;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class LogAgentSourcesHelper
    {
        /// <summary>
        /// Upserts one source, matched by id. LogAgentSourceId is not in the insert list, so the
        /// table supplies it, and a new row starts active and not deleted. The trailing SELECT of
        /// SCOPE_IDENTITY() returns the id generated by this batch's insert.
        /// AddOrUpdateLogAgentSource reads it only for sources that had no id.
        /// </summary>
        private const string logAgentSourceMerge = @"MERGE [LogAgentSources] LAS USING(SELECT @logAgentSourceId) AS SPS([LogAgentSourceId]) ON LAS.[LogAgentSourceId] = SPS.[LogAgentSourceId]
WHEN MATCHED THEN UPDATE SET LAS.[LogAgentValueId] = @logAgentValueId, LAS.[Name]=@name, LAS.[Description] = @description
WHEN NOT MATCHED THEN INSERT([LogAgentValueId],[Name],[Description],[IsActive],[IsDeleted], [CreatedBy], [Created], [ChangedBy], [Changed]) 
VALUES(@logAgentValueId, @name, @description, 1, 0,  SYSTEM_USER, SYSUTCDATETIME(), SYSTEM_USER, SYSUTCDATETIME());
DECLARE @id INT
SET @id = SCOPE_IDENTITY()
SELECT @id";


        /// <summary>
        /// Upserts the agent row for a source, matched on LogAgentSourceId rather than
        /// BizTalkLogAgentId. The update branch also resets IsDeleted to 0 and stamps ChangedBy and
        /// Changed. The insert branch stamps both the created and the changed columns.
        /// </summary>
        private const string bizTalkLogAgentMerge = @"MERGE [BizTalkLogAgents] BLA USING(SELECT @logAgentSourceId) AS SPS([LogAgentSourceId]) ON BLA.[LogAgentSourceId] = SPS.[LogAgentSourceId]
WHEN MATCHED THEN UPDATE SET BLA.[MgmtDatabaseName]=@mgmtDatabaseName,BLA.[MgmtServerName]=@mgmtServerName,BLA.[DTADatabaseName]=@dTADatabaseName,BLA.[DTAServerName]=@dTAServerName,BLA.[SyncEndPointsPollingInterval]=@syncEndPointsPollingInterval,BLA.[SyncEndPointsTracking]=@syncEndPointsTracking,BLA.[CopyTrackedEventsAndDataPollingInterval]=@copyTrackedEventsAndDataPollingInterval,BLA.[MaxNumberOfEvents]=@maxNumberOfEvents,BLA.[MaxNumberOfDataRows]=@maxNumberOfDataRows,BLA.[IsActive]=@isActive,BLA.[IsDeleted]=0, [ChangedBy]=SYSTEM_USER, [Changed]=SYSUTCDATETIME()
WHEN NOT MATCHED THEN INSERT([LogAgentSourceId],[MgmtDatabaseName],[MgmtServerName],[DTADatabaseName],[DTAServerName],[SyncEndPointsPollingInterval],[SyncEndPointsTracking],[CopyTrackedEventsAndDataPollingInterval],[MaxNumberOfEvents],[MaxNumberOfDataRows],[IsActive],[IsDeleted],[CreatedBy],[Created],[ChangedBy],[Changed]) 
VALUES(@logAgentSourceId, @mgmtDatabaseName, @mgmtServerName, @dTADatabaseName, @dTAServerName, @syncEndPointsPollingInterval, @syncEndPointsTracking, @copyTrackedEventsAndDataPollingInterval, @maxNumberOfEvents, @maxNumberOfDataRows, @isActive, 0, SYSTEM_USER, SYSUTCDATETIME(),SYSTEM_USER,SYSUTCDATETIME());
";

        /// <summary>
        /// SqlMapToLogAgentSource reads these columns by position: ordinals 0 to 4 are the source
        /// and 5 to 15 are the agent. Any reordering or added column must be mirrored there. The
        /// LEFT JOIN keeps sources that have no agent row, and their BizTalk columns come back
        /// NULL.
        /// </summary>
        private const string logAgentSourceSelect = @"SELECT LAS.[LogAgentSourceId]
,LAS.[LogAgentValueId]
,LAS.[Name]
,LAS.[Description]
,LAS.[IsDeleted] 
,BLA.[BizTalkLogAgentId]
,BLA.[IsActive]
,BLA.[MgmtDatabaseName]
,BLA.[MgmtServerName]
,BLA.[DTADatabaseName]
,BLA.[DTAServerName]
,BLA.[SyncEndPointsPollingInterval]
,BLA.[SyncEndPointsTracking]
,BLA.[CopyTrackedEventsAndDataPollingInterval]
,BLA.[MaxNumberOfEvents]
,BLA.[MaxNumberOfDataRows]
FROM [LogAgentSources] LAS LEFT JOIN [BizTalkLogAgents] BLA ON BLA.[LogAgentSourceId] = LAS.[LogAgentSourceId] WHERE LAS.[LogAgentSourceId] = @logAgentSourceId";
        /// <summary>
        /// Uses the same columns as logAgentSourceSelect but returns all sources. The CASE puts
        /// sources that have an agent row (key not NULL gives 0) before those without one (gives
        /// 1), and sorts each group by Name.
        /// </summary>
        private const string logAgentSourcesSelect = @"SELECT LAS.[LogAgentSourceId]
,LAS.[LogAgentValueId]
,LAS.[Name]
,LAS.[Description]
,LAS.[IsDeleted] 
,BLA.[BizTalkLogAgentId]
,BLA.[IsActive]
,BLA.[MgmtDatabaseName]
,BLA.[MgmtServerName]
,BLA.[DTADatabaseName]
,BLA.[DTAServerName]
,BLA.[SyncEndPointsPollingInterval]
,BLA.[SyncEndPointsTracking]
,BLA.[CopyTrackedEventsAndDataPollingInterval]
,BLA.[MaxNumberOfEvents]
,BLA.[MaxNumberOfDataRows]
FROM [LogAgentSources] LAS LEFT JOIN [BizTalkLogAgents] BLA ON BLA.[LogAgentSourceId] = LAS.[LogAgentSourceId] ORDER BY CASE WHEN BLA.[BizTalkLogAgentId] IS NULL THEN 1 ELSE 0 END, LAS.[Name]";
        /// <summary>
        /// Looks up the source by logAgentSource.LogAgentSourceId alone and ignores the argument's
        /// other fields. Returns null when no row matches. If the join yields several rows, each
        /// one overwrites obj, so the last row read is returned.
        /// </summary>
        public static LogAgentSource GetValue(string connectionString, LogAgentSource logAgentSource)
        {
            LogAgentSource obj = null;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = logAgentSourceSelect;
                    command.Parameters.Add("@logAgentSourceId", System.Data.SqlDbType.Int).Value = logAgentSource.LogAgentSourceId;

                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                obj = SqlMapToLogAgentSource(rdr);
                            }
                        }
                        rdr.Close();
                    }
                    catch (SqlException)
                    {
                        // Rethrows without wrapping, so callers see the original SqlException; the
                        // finally still closes the connection.
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return obj;
        }


        /// <summary>
        /// Returns every source in the order logAgentSourcesSelect sorts them. An empty table gives
        /// an empty list rather than null.
        /// </summary>
        internal static List<LogAgentSource> GetValues(string connectionString)
        {
            List<LogAgentSource> logAgentSourceList = new List<LogAgentSource>();
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (var command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = logAgentSourcesSelect;


                    try
                    {
                        cn.Open();
                        SqlDataReader rdr = command.ExecuteReader();
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                LogAgentSource logAgentSource = SqlMapToLogAgentSource(rdr);

                                logAgentSourceList.Add(logAgentSource);
                            }
                        }
                        rdr.Close();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return logAgentSourceList;
        }

        /// <summary>
        /// Builds one LogAgentSource from the reader's current row, using the fixed ordinals shared
        /// by both SELECT constants. Name and IsDeleted are read with GetString and GetBoolean, so
        /// a NULL in either column throws.
        /// </summary>
        private static LogAgentSource SqlMapToLogAgentSource(SqlDataReader reader)
        {
            LogAgentSource logAgentSource = new LogAgentSource();
            logAgentSource.LogAgentSourceId = reader.GetInt32(0);
            logAgentSource.LogAgentValueId = reader.GetInt64(1);
            logAgentSource.Name = reader.GetString(2);
            logAgentSource.Description = reader.GetNullOrString(3);
            logAgentSource.IsDeleted = reader.GetBoolean(4);

            // Ordinal 5 is BizTalkLogAgentId. NULL there means the LEFT JOIN found no agent row,
            // so BizTalkLogAgent keeps the new object's default. When the key is present, IsActive
            // and the interval and limit columns are read with non-null getters, so a NULL in any
            // of them throws.
            if (!reader.IsDBNull(5))
            {
                logAgentSource.BizTalkLogAgent = new BizTalkLogAgent()
                {
                    BizTalkLogAgentId = reader.GetInt32(5),
                    IsActive = reader.GetBoolean(6),
                    MgmtDatabaseName = reader.GetNullOrString(7),
                    MgmtServerName = reader.GetNullOrString(8),
                    DTADatabaseName = reader.GetNullOrString(9),
                    DTAServerName = reader.GetNullOrString(10),
                    SyncEndPointsPollingInterval = reader.GetInt32(11),
                    SyncEndPointsTracking = reader.GetBoolean(12),
                    CopyTrackedEventsAndDataPollingInterval = reader.GetInt32(13),
                    MaxNumberOfEvents = reader.GetInt32(14),
                    MaxNumberOfDataRows = reader.GetInt32(15)
                };
            }
            return logAgentSource;
        }

        /// <summary>
        /// Saves the source first because the agent MERGE is keyed by the source id, which a new
        /// source only gets from that first step. The argument is changed in place:
        /// AddOrUpdateLogAgentSource writes the new id onto the same instance.
        /// </summary>
        public static LogAgentSource Save(string connectionString, LogAgentSource logAgentSource)
        {
            logAgentSource = AddOrUpdateLogAgentSource(connectionString, logAgentSource);

            // A non-null agent is upserted under the source id, which is new if the source was
            // just inserted.
            if (logAgentSource.BizTalkLogAgent != null)
            {
                AddOrUpdateBizTalkAgent(connectionString, logAgentSource);
            }
            else
            {
                // sätts logAgentSource.BizTalkLogAgent null in av användaren, och logAgentSource.LogAgentSourceId redan finns
                if (logAgentSource.LogAgentSourceId.HasValue)
                {
                    // This branch is also reached for a source inserted moments ago, because the
                    // insert has already filled in its id.
                    RemoveBizTalkAgent(connectionString, logAgentSource);
                }
            }
            // Rereads the row so the caller gets the values as stored, including the agent's
            // BizTalkLogAgentId, rather than the object it passed in.
            return GetValue(connectionString, logAgentSource);
        }

        /// <summary>
        /// Deletes every agent row for the source id. A source with no agent row is left unchanged
        /// and raises no error.
        /// </summary>
        private static void RemoveBizTalkAgent(string connectionString, LogAgentSource logAgentSource)
        {
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = "DELETE FROM [BizTalkLogAgents] WHERE LogAgentSourceId = @logAgentSourceId";
                    command.Parameters.Add("@logAgentSourceId", System.Data.SqlDbType.Int).Value = logAgentSource.LogAgentSourceId;

                    try
                    {
                        cn.Open();
                        int affected = command.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the source MERGE and returns the same instance it was given. That instance now
        /// carries the new id if a row was inserted.
        /// </summary>
        private static LogAgentSource AddOrUpdateLogAgentSource(string connectionString, LogAgentSource logAgentSource)
        {

            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = logAgentSourceMerge;
                    
                    // An unsaved source is sent as -1. When no row has that id, the MERGE takes
                    // the insert branch.
                    command.Parameters.Add("@logAgentSourceId", System.Data.SqlDbType.Int).Value = logAgentSource.LogAgentSourceId.HasValue ? logAgentSource.LogAgentSourceId.Value : -1;
                    command.Parameters.Add("@logAgentValueId", System.Data.SqlDbType.Int).Value = logAgentSource.LogAgentValueId;
                    command.Parameters.Add("@name", System.Data.SqlDbType.VarChar).Value = logAgentSource.Name;
                    command.Parameters.Add("@description", System.Data.SqlDbType.VarChar).Value = logAgentSource.Description ?? "";

                    try
                    {
                        cn.Open();
                        // For an existing id only the update matters, so the SELECT result is not
                        // read.
                        if (logAgentSource.LogAgentSourceId.HasValue)
                        {
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            // @id is declared INT in the batch, so the scalar comes back as an int
                            // and the cast to int? succeeds. The id is copied onto the caller's
                            // object, which the later steps of Save key on.
                            int? insertedId = (int?)command.ExecuteScalar();
                            if (insertedId.HasValue) logAgentSource.LogAgentSourceId = insertedId;
                        }
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
            return logAgentSource;
        }

        /// <summary>
        /// Upserts logAgentSource.BizTalkLogAgent under logAgentSource.LogAgentSourceId, so the
        /// source must already have an id. Save ensures this by calling AddOrUpdateLogAgentSource
        /// first. Server and database names are sent as varchar(128).
        /// </summary>
        private static void AddOrUpdateBizTalkAgent(string connectionString, LogAgentSource logAgentSource)
        {

            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = cn;
                    command.CommandType = CommandType.Text;
                    command.CommandText = bizTalkLogAgentMerge;
                    command.Parameters.Add("@logAgentSourceId", System.Data.SqlDbType.Int).Value = logAgentSource.LogAgentSourceId;
                    command.Parameters.Add("@mgmtDatabaseName", System.Data.SqlDbType.VarChar, 128).Value = logAgentSource.BizTalkLogAgent.MgmtDatabaseName;
                    command.Parameters.Add("@mgmtServerName", System.Data.SqlDbType.VarChar, 128).Value = logAgentSource.BizTalkLogAgent.MgmtServerName;
                    command.Parameters.Add("@dTADatabaseName", System.Data.SqlDbType.VarChar, 128).Value = logAgentSource.BizTalkLogAgent.DTADatabaseName;
                    command.Parameters.Add("@dTAServerName", System.Data.SqlDbType.VarChar, 128).Value = logAgentSource.BizTalkLogAgent.DTAServerName;
                    command.Parameters.Add("@syncEndPointsPollingInterval", System.Data.SqlDbType.Int).Value = logAgentSource.BizTalkLogAgent.SyncEndPointsPollingInterval;
                    command.Parameters.Add("@syncEndPointsTracking", System.Data.SqlDbType.Bit).Value = logAgentSource.BizTalkLogAgent.SyncEndPointsTracking;
                    command.Parameters.Add("@copyTrackedEventsAndDataPollingInterval", System.Data.SqlDbType.Int).Value = logAgentSource.BizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval;
                    command.Parameters.Add("@maxNumberOfEvents", System.Data.SqlDbType.Int).Value = logAgentSource.BizTalkLogAgent.MaxNumberOfEvents;
                    command.Parameters.Add("@maxNumberOfDataRows", System.Data.SqlDbType.Int).Value = logAgentSource.BizTalkLogAgent.MaxNumberOfDataRows;
                    command.Parameters.Add("@isActive", System.Data.SqlDbType.Bit).Value = logAgentSource.BizTalkLogAgent.IsActive;


                    try
                    {
                        cn.Open();
                        int affected = command.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                        throw;
                    }
                    finally
                    {
                        cn.Close();
                    }
                }
            }
        }
    }
}
