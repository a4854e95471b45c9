/*
 * Reads and writes message-log rows through stored procedures on SQL Server. It fetches message
 * contexts and bodies by message GUID, loads batches of unprocessed events grouped with their
 * bodies, and copies tracked data in batches. Reads build SqlParameter lists, most of which name
 * the target log server and database, take a connection from CreateConnection, run one procedure
 * and map either the first row or every row. Any failure is rethrown as a new Exception that names
 * the message or database. Tracked-data copying runs in two steps: a query outside any ambient
 * transaction fills a DataTable, then InsertTrackedData hands that table to an insert procedure
 * inside a required transaction and returns counts plus the newest insertion time, which the
 * caller passes back in as the start of the next batch. The class adds no fields of its own; the
 * current user it gets from the base class is sent as @domainUser by the tracking and delete
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.BizTalkLogAgent;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using DataTable = System.Data.DataTable;

namespace Gallerel.Libraries.DAL.Log;

public class MessageData : DataAccess
{
    public MessageData(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public DateTimeOffset SelectLastFromBizTalk(long logAgentValueId)
    {
        return DateTimeOffset.MinValue;
    }

    /// <summary>
    ///     Get a message from log database by message id GUID
    /// </summary>
    public byte[] SelectMessageContext(Guid messageGUID, LogDatabase logDatabase, out bool isCompressed)
    {
        // Any exception from building parameters, connecting or reading is caught below and
        // rethrown wrapped, so callers see one exception type whose inner exception holds the real
        // cause.
        try
        {
            // The out parameter is set before any work so it is already false on every return path
            // that ends in null, whether the context column is null or no row is returned.
            isCompressed = false;
            var p = new List<SqlParameter>
            {
                new()
                {
                    ParameterName = "@messageGUID",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = messageGUID
                },
                new()
                {
                    ParameterName = "@logServerName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Server
                },
                new()
                {
                    ParameterName = "@logdatabaseName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Database
                }
            };
            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageData_SelectMessage", p))
                {
                    // Only the first row counts: the loop body returns on its first pass, so later
                    // rows are never read.
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // The column is checked for both a CLR null and DBNull; either case yields
                        // a null result with isCompressed left false.
                        if (reader["MESSAGECONTEXT"] == null ||
                            reader["MESSAGECONTEXT"] == DBNull.Value)
                        {
                            return null;
                        }

                        // IsCompressed is unboxed straight to bool, so this column must be a
                        // non-null bit whenever a context is present; a DBNull here throws
                        // InvalidCastException, which the catch wraps.
                        isCompressed = (bool)reader["IsCompressed"];
                        return (byte[])reader["MESSAGECONTEXT"];
                    }
                }
            }

            // Reached when the procedure returns no rows at all.
            return null;
        }
        catch (Exception e)
        {
            throw new Exception(string.Format(
                "Failed to get message with id '{0}' from log database {1} on database server{2}.", messageGUID,
                logDatabase.Database, logDatabase.Server), e);
        }
    }

    /// <summary>
    ///     Get a message from log database by message id GUID
    /// </summary>
    public byte[] SelectMessageContext(Guid messageGUID, string server, string database)
    {
        try
        {
            // Calls the same procedure as the LogDatabase overload, but takes the server and
            // database as plain strings and does not report the compression flag, so the caller
            // gets the raw bytes with no way of telling whether they are compressed.
            var p = new List<SqlParameter>
            {
                new()
                {
                    ParameterName = "@messageGUID",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = messageGUID
                },
                new()
                {
                    ParameterName = "@logServerName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = server
                },
                new()
                {
                    ParameterName = "@logDatabaseName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = database
                }
            };
            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageData_SelectMessage", p))
                {
                    // As in the other overload, only the first row is read and the method returns
                    // from inside the loop.
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader["MESSAGECONTEXT"] == null ||
                            reader["MESSAGECONTEXT"] == DBNull.Value)
                        {
                            return null;
                        }

                        return (byte[])reader["MESSAGECONTEXT"];
                    }
                }
            }

            return null;
        }
        catch (Exception e)
        {
            throw new Exception(
                $"Failed to get message with Message Guid: '{messageGUID}' from the Log database: ", e);
        }
    }

    /// <summary>
    ///     Fetches one part of a message body for a specified message context
    /// </summary>
    /// <param name="bodyId">Body Id, default 0 which is the main message body</param>
    /// <param name="messageGUID">message GUID (context)</param>
    /// <returns>message body, null if not found</returns>
    public byte[] SelectMessageBody(Guid messageGUID, LogDatabase logDatabase, int bodyId = 0)
    {
        try
        {
            // The @bodyId value picks which body to return; because of the default of 0, a call
            // with only a GUID and a LogDatabase lands in this overload rather than the partIndex
            // one.
            var p = new List<SqlParameter>
            {
                new()
                {
                    ParameterName = "@messageGUID",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = messageGUID
                },
                new()
                {
                    ParameterName = "@bodyId",
                    SqlDbType = SqlDbType.Int,
                    Value = bodyId
                },
                new()
                {
                    ParameterName = "@logServerName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Server
                },
                new()
                {
                    ParameterName = "@logdatabaseName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Database
                }
            };
            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageData_SelectMessage", p))
                {
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // A DBNull body yields null instead of a failed cast; a missing row falls
                        // through to the null return below the catch.
                        if (reader.IsDBNull("MessageBody"))
                        {
                            return null;
                        }

                        return (byte[])reader["MessageBody"];
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(
                $"Failed to get message with id '{messageGUID}' from log database {logDatabase.Database} on database server{logDatabase.Server}.",
                e);
        }

        // Only reached when the reader had no rows, since every row path returns inside the try.
        return null;
    }

    /// <summary>
    ///     Fetches one part of a message body for a specified message context and partIndex (parts index always starts from 0)
    /// </summary>
    /// <param name="messageGUID">message GUID (context)</param>
    /// <param name="partIndex">The part index for a message part</param>
    /// <returns>message body, null if not found</returns>
    public byte[] SelectMessageBody(Guid messageGUID, int partIndex, LogDatabase logDatabase)
    {
        try
        {
            // Differs from the bodyId overload in argument order (GUID, int, LogDatabase) and in
            // calling a separate procedure that selects by part index.
            var p = new List<SqlParameter>
            {
                new()
                {
                    ParameterName = "@messageGUID",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = messageGUID
                },
                new()
                {
                    ParameterName = "@partIndex",
                    SqlDbType = SqlDbType.Int,
                    Value = partIndex
                },
                new()
                {
                    ParameterName = "@logServerName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Server
                },
                new()
                {
                    ParameterName = "@logdatabaseName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Database
                }
            };
            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageData_SelectMessageByMessageIdAndPartIndex",
                           p))
                {
                    // The first row's MessageBody is returned as is; with no rows, control falls
                    // out of the using blocks to the null return.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return (byte[])reader["MessageBody"];
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(
                $"Failed to get message with id '{messageGUID}' from log database '{logDatabase.Database}' at log server '{logDatabase.Server}'.",
                e);
        }

        return null;
    }

    /// <summary>
    ///     Selects the rows in the messageprocessing table that hasn't been processed
    /// </summary>
    /// <param name="messageCount">How many events should be retrieved? 1 to 100, more is not supported.</param>
    public virtual Dictionary<Guid, EventToProcess> SelectMessagesToProcess(int messageCount,
        LogDatabase logDatabase)
    {
        // Created outside the try so the method can return it even when the reader yields nothing;
        // an empty dictionary means no unprocessed events.
        var eventDictionary = new Dictionary<Guid, EventToProcess>();
        try
        {
            var p = new List<SqlParameter>(); // numberOfItems
            var param1 = new SqlParameter("@numberOfItems", SqlDbType.Int);
            var paramSender = new SqlParameter("@logServerName", SqlDbType.VarChar);
            var paramDatabase = new SqlParameter("@logdatabaseName", SqlDbType.VarChar);
            paramSender.Value = logDatabase.Server;
            paramDatabase.Value = logDatabase.Database;
            param1.Value = messageCount;
            p.Add(param1);
            p.Add(paramSender);
            p.Add(paramDatabase);

            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageProcessing_SelectUnprocessed", p))
                {
                    // The base-class timeout is set explicitly because this procedure can return
                    // many body rows per call.
                    command.CommandTimeout = DefaultCommandTimeoutSeconds;

                    using (var reader = command.ExecuteReader())
                    {
                        EventToProcess currentEvent = null;
                        // The procedure returns one row per event and body pair, and rows of the
                        // same event must come back one after another. For example, rows (E1, body
                        // 0), (E1, body 1), (E2, no body) give E1 with two bodies and E2 with
                        // BodiesToProcess left null.
                        while (reader.Read())
                        {
                            var eventId = (Guid)reader["EventId"];
                            // A new event starts whenever the EventId differs from the previous
                            // row's. If an EventId shows up again after a different one, a fresh
                            // object is built, the ContainsKey check keeps it out of the
                            // dictionary, and the bodies attached to it are not returned.
                            if (currentEvent == null || currentEvent.EventId != eventId)
                            {
                                // Event-level columns are read only from the first row of each
                                // event; later rows of the same event add bodies only. Nullable
                                // numeric columns go through the ParseNullable helpers, while the
                                // enum and non-null columns are cast directly and must not be
                                // DBNull.
                                currentEvent = new EventToProcess
                                {
                                    EventId = eventId,
                                    LogDateTime = (DateTimeOffset)reader["LogDateTime"],
                                    MessageGUID = (Guid?)reader["MessageGUID"],
                                    LogAgentValueId = (long)reader["LogAgentValueId"],
                                    LogStatusId = (long)reader["LogStatusId"],
                                    OriginalMessageTypeName = (string)reader["OriginalMessageTypeName"],
                                    LogDatabase = logDatabase,
                                    TotalSize = ParseNullableLong(reader["TotalSize"]),
                                    EndPointId = ParseNullableInt(reader["EndPointId"]),
                                    MessageTypeId = ParseNullableInt(reader["MessageTypeId"]),
                                    ProcessingState = (ProcessingState)reader["ProcessingState"],
                                    EventDirection =
                                        ParseNullableEventDirection(reader["EventDirection"]),
                                    EndPointDirection = (Direction)reader["EndPointDirection"]
                                };
                                // Interchange identifiers are optional and stay at their defaults
                                // when the column is null.
                                if (reader["ApplicationInterchangeId"] != null &&
                                    reader["ApplicationInterchangeId"] != DBNull.Value)
                                {
                                    currentEvent.ApplicationInterchangeId = (string)reader["ApplicationInterchangeId"];
                                }

                                if (reader["LocalInterchangeId"] != null &&
                                    reader["LocalInterchangeId"] != DBNull.Value)
                                {
                                    currentEvent.LocalInterchangeId = (Guid?)reader["LocalInterchangeId"];
                                }

                                // A context is attached only when bytes are present; IsCompressed
                                // is then read as a required bit.
                                if (reader["MessageContext"] != null &&
                                    reader["MessageContext"] != DBNull.Value)
                                {
                                    currentEvent.ContextToProcess = new ContextToProcess
                                    {
                                        Context = (byte[])reader["MessageContext"],
                                        IsCompressed = (bool)reader["IsCompressed"]
                                    };
                                }

                                // Keeps the first object seen for an EventId; see the note on
                                // grouping above.
                                if (!eventDictionary.ContainsKey(currentEvent.EventId))
                                {
                                    eventDictionary.Add(currentEvent.EventId, currentEvent);
                                }
                            }

                            // A row adds a body only when both BodyId and MessageBody are
                            // non-null. This also covers the shape where an event row comes
                            // without any body, for example from an outer join.
                            if (reader["BodyId"] != null &&
                                reader["BodyId"] != DBNull.Value && reader["MessageBody"] != null &&
                                reader["MessageBody"] != DBNull.Value)
                            {
                                // The list is created lazily, so an event with no body rows keeps
                                // a null BodiesToProcess rather than an empty list.
                                if (currentEvent.BodiesToProcess == null)
                                {
                                    currentEvent.BodiesToProcess = new List<BodyToProcess>();
                                }

                                // IsFragmented is unboxed directly and must be non-null whenever a
                                // body is present; Size may be null.
                                var body = new BodyToProcess
                                {
                                    BodyId = (int)reader["BodyId"],
                                    Body = (byte[])reader["MessageBody"],
                                    IsFragmented = (bool)reader["IsFragmented"],
                                    Size = ParseNullableLong(reader["Size"])
                                };
                                currentEvent.BodiesToProcess.Add(body);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(
                "Failed to select unprocessed events to be processed from Gallerel Log " +
                logDatabase.DatabaseOnServerToString() + ".", e);
        }

        return eventDictionary;
    }

    /// <summary>
    ///     Selects the rows in the messageprocessing table that hasn't been processed
    /// </summary>
    /// <param name="eventCount">How many events should be retrieved? 1 to 100, more is not supported.</param>
    public virtual Dictionary<Guid, EventToProcess> SelectEventsToBeCounted(int eventCount,
        LogDatabase logDatabase)
    {
        // Same grouping scheme as SelectMessagesToProcess, but only header columns are read and no
        // bodies or contexts are collected, so extra rows for the same event are skipped.
        var eventDictionary = new Dictionary<Guid, EventToProcess>();

        try
        {
            var p = new List<SqlParameter>(); // numberOfItems
            var param1 = new SqlParameter("@numberOfItems", SqlDbType.Int);
            var paramSender = new SqlParameter("@logServerName", SqlDbType.VarChar);
            var paramDatabase = new SqlParameter("@logdatabaseName", SqlDbType.VarChar);
            paramSender.Value = logDatabase.Server;
            paramDatabase.Value = logDatabase.Database;
            param1.Value = eventCount;
            p.Add(param1);
            p.Add(paramSender);
            p.Add(paramDatabase);

            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageProcessing_SelectToBeCounted", p))
                {
                    // Uses the same base-class timeout as the processing query.
                    command.CommandTimeout = DefaultCommandTimeoutSeconds;

                    using (var reader = command.ExecuteReader())
                    {
                        EventToProcess currentEvent = null;
                        while (reader.Read())
                        {
                            var eventId = (Guid)reader["EventId"];
                            // A new EventToProcess is built only on a change of EventId. Repeated
                            // rows for the current event do nothing, and a non-adjacent repeat is
                            // dropped by the ContainsKey check.
                            if (currentEvent == null || currentEvent.EventId != eventId)
                            {
                                currentEvent = new EventToProcess
                                {
                                    EventId = eventId,
                                    LogDateTime = (DateTimeOffset)reader["LogDateTime"],
                                    EndPointId = ParseNullableInt(reader["EndPointId"]),
                                    OriginalMessageTypeName = (string)reader["OriginalMessageTypeName"],
                                    LogAgentValueId = (long)reader["LogAgentValueId"],
                                    EndPointDirection = (Direction)reader["EndPointDirection"],
                                    EventDirection =
                                        ParseNullableEventDirection(reader["EventDirection"]),
                                    ProcessingState = (ProcessingState)reader["ProcessingState"],
                                    LogDatabase = logDatabase
                                };

                                if (!eventDictionary.ContainsKey(currentEvent.EventId))
                                {
                                    eventDictionary.Add(currentEvent.EventId, currentEvent);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(
                "Failed to select unprocessed events to be counted from Gallerel Log " +
                logDatabase.DatabaseOnServerToString() + ".", e);
        }

        return eventDictionary;
    }

    /// <summary>
    /// Convert.ToInt32 accepts any boxed numeric type, so smallint or bigint columns also work; a
    /// bigint above Int32.MaxValue throws OverflowException.
    /// </summary>
    private int? ParseNullableInt(object value)
    {
        if (value == null || value == DBNull.Value)
        {
            return null;
        }

        return Convert.ToInt32(value);
    }

    /// <summary>
    /// Like ParseNullableInt but widened to long, so int and bigint columns both convert without
    /// loss.
    /// </summary>
    private long? ParseNullableLong(object value)
    {
        if (value == null || value == DBNull.Value)
        {
            return null;
        }

        return Convert.ToInt64(value);
    }

    /// <summary>
    /// A null column maps to EventDirection.Unknown instead of null. Any other value is unboxed,
    /// which works only if the boxed type matches the enum's underlying type; for example, a
    /// tinyint column against an int-based enum throws InvalidCastException.
    /// </summary>
    private EventDirection ParseNullableEventDirection(object value)
    {
        if (value == null || value == DBNull.Value)
        {
            return EventDirection.Unknown;
        }

        return (EventDirection)value;
    }

    /// <summary>
    /// Returns the single value from Log_MessageData_SelectIsFragmentedMessage as a bool.
    /// </summary>
    public bool SelectIsMessageFragmented(Guid messageGUID, LogDatabase logDatabase)
    {
        try
        {
            var p = new List<SqlParameter>
            {
                new()
                {
                    ParameterName = "@messageGUID",
                    SqlDbType = SqlDbType.UniqueIdentifier,
                    Value = messageGUID
                },
                new()
                {
                    ParameterName = "@logServerName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Server
                },
                new()
                {
                    ParameterName = "@logDatabaseName",
                    SqlDbType = SqlDbType.VarChar,
                    Value = logDatabase.Database
                }
            };
            using (var connection = CreateConnection())
            {
                using (var command = GetSqlCommand(connection, "Log_MessageData_SelectIsFragmentedMessage", p))
                {
                    // ExecuteScalar returns the first column of the first row. If there is no row
                    // it returns null, and a DBNull value also fails the unboxing; either way the
                    // bool cast throws and the catch wraps it.
                    return (bool)command.ExecuteScalar();
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(
                $"Failed to get message with message id '{messageGUID}' in database '{logDatabase.Database}' on server '{logDatabase.Server}'",
                e);
        }
    }

    /// <summary>
    /// Copies one batch of tracked rows for a log agent: it reads up to maxNumberOfCopiedDataRows
    /// rows newer than lastTrackedData, then inserts them. Feeding the returned object into the
    /// next call moves the window forward.
    /// </summary>
    public DTACopyTrackedData CopyTrackedData(
        int maxNumberOfCopiedDataRows,
        long logAgentValueId,
        DTACopyTrackedData lastTrackedData,
        bool continueOnMissingParts,
        Guid correlationId)
    {
        // A null lastTrackedData or a null LastLogDateTime sends DBNull, so the first call in a
        // sequence has no lower time bound from this side.
        var lastDateTimeParameter = CreateParameterLastDateTimeForTrackedData(lastTrackedData);
        var parameters = new[]
        {
            new SqlParameter("@maxRows", SqlDbType.Int) { Value = maxNumberOfCopiedDataRows },
            new SqlParameter("@logAgentValueId", SqlDbType.Int) { Value = logAgentValueId },
            lastDateTimeParameter,
            new SqlParameter("@continueOnMissingParts", SqlDbType.Bit) { Value = continueOnMissingParts },
            new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId },
            new SqlParameter("@domainUser", SqlDbType.NVarChar, 256) { Value = currentUser }
        };
        DataTable bodyTrackingTableResult;

        // Suppress runs the read outside any ambient transaction, so the possibly long query is
        // not enlisted in the caller's transaction; the insert that follows gets its own scope.
        using (var scope = new TransactionScope(TransactionScopeOption.Suppress, TimeSpan.Zero))
        {
            bodyTrackingTableResult = Query(parameters, "Log_DTAGetTrackedData");
            scope.Complete();
        }

        // The DataTable read here is passed unchanged to the insert step; an empty table skips the
        // insert.
        return InsertTrackedData(logAgentValueId, correlationId, bodyTrackingTableResult);
    }

    private static SqlParameter CreateParameterLastDateTimeForTrackedData(DTACopyTrackedData lastTrackedData)
    {
        // The property pattern matches only a non-null object whose LastLogDateTime has a value,
        // which makes .Value safe in the true branch.
        return lastTrackedData is { LastLogDateTime: not null } 
            ? new SqlParameter("@lastDateTimeForTrackedData", SqlDbType.DateTime2) { Value = lastTrackedData.LastLogDateTime.Value }
            : new SqlParameter("@lastDateTimeForTrackedData", SqlDbType.DateTime2) { Value = DBNull.Value };
    }

    /// <summary>
    /// Turns a read batch into an insert and a summary. The counts and the newest InsertionDateTime
    /// are computed from the in-memory table before the insert runs, so they describe what was
    /// sent, not what the procedure stored.
    /// </summary>
    private DTACopyTrackedData InsertTrackedData(long logAgentValueId, Guid correlationId, DataTable bodyTrackingTableResult)
    {
        var result = new DTACopyTrackedData();

        // With nothing to copy, the result keeps default counts and a null LastLogDateTime, and no
        // insert procedure is called.
        if (!bodyTrackingTableResult.HasData())
        {
            return result;
        }

        result.InsertedRows = bodyTrackingTableResult.CountRows();
        // DataTable.Compute with an empty filter takes the maximum over every row. For example,
        // insertion times 10:00, 10:05 and 10:02 give 10:05, which the next call sends as
        // @lastDateTimeForTrackedData.
        result.LastLogDateTime = Convert.ToDateTime(bodyTrackingTableResult.Compute("MAX([InsertionDateTime])", string.Empty));
        // Counts the rows that carry body bytes; for example, three rows with one null imgPart
        // give InsertedRows 3 and InsertedBodies 2.
        result.InsertedBodies = bodyTrackingTableResult.Rows.Cast<DataRow>().Count(row => !row.IsNull("imgPart"));

        var p2 = new DynamicParameters();
        // The whole result table travels as one @data parameter, so its columns must match what
        // Log_DTAInsertTrackedData expects.
        p2.Add("@data", bodyTrackingTableResult, DbType.Object);
        p2.Add("@logAgentValueId", logAgentValueId);
        p2.Add("@correlationId", correlationId);
        p2.Add("@domainUser", currentUser);

        // Required joins the caller's ambient transaction if there is one, otherwise it starts a
        // new one. If Execute throws, Complete is skipped and disposing the scope rolls the insert
        // back.
        using (var scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.Zero))
        {
            Execute(p2, "Log_DTAInsertTrackedData");
            scope.Complete();
        }

        return result;
    }

    /// <summary>
    /// Same flow as CopyTrackedData but reads through Log_DTARetryGetTrackedData; the result goes
    /// through the same InsertTrackedData step.
    /// </summary>
    public DTACopyTrackedData RetryCopyTrackedData(int maxNumberOfCopiedDataRows, long logAgentValueId,
        DTACopyTrackedData lastTrackedData, bool continueOnMissingParts, Guid correlationId)
    {
        var lastDateTimeParameter = CreateParameterLastDateTimeForTrackedData(lastTrackedData);
        var parameters = new[]
        {
            new SqlParameter("@maxRows", SqlDbType.Int) { Value = maxNumberOfCopiedDataRows },
            new SqlParameter("@logAgentValueId", SqlDbType.Int) { Value = logAgentValueId },
            lastDateTimeParameter,
            new SqlParameter("@continueOnMissingParts", SqlDbType.Int) { Value = continueOnMissingParts ? 1 : 0 },
            new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId },
            new SqlParameter("@domainUser", SqlDbType.NVarChar, 256) { Value = currentUser }
        };
        DataTable bodyTrackingTableResult;

        using (var scope = new TransactionScope(TransactionScopeOption.Suppress, TimeSpan.Zero))
        {
            bodyTrackingTableResult = Query(parameters, "Log_DTARetryGetTrackedData");
            scope.Complete();
        }

        return InsertTrackedData(logAgentValueId, correlationId, bodyTrackingTableResult);
    }

    /// <summary>
    /// Stores one body row for a message, keyed by message GUID and body id; size is optional.
    /// </summary>
    public void Insert(Guid messageGuid, int bodyId, DateTimeOffset logDateTime, byte[] body, long? size, long logAgentValueId)
    {
        var p = new DynamicParameters();
        p.Add("@messageGuid", messageGuid);
        p.Add("@bodyId", bodyId);
        // The DbType is set explicitly so the offset part of logDateTime is kept when sent.
        p.Add("@logDateTime", logDateTime, DbType.DateTimeOffset);
        p.Add("@messageBody", body);
        // With no size, @size is still added, with a null value, so the parameter list is the same
        // in both branches.
        if (size.HasValue)
        {
            p.Add("@size", size.Value);
        }
        else
        {
            p.Add("@size", null);
        }

        p.Add("@logAgentValueId", logAgentValueId);

        Execute(p, "Log_MessageData_Insert");
    }

    /// <summary>
    /// Sets the stored size of one body, addressed by message GUID and body id in the named log
    /// database.
    /// </summary>
    public void Update(LogDatabase logDatabase, Guid messageGuid, int bodyId, long size)
    {
        var p = new DynamicParameters();
        p.Add("@logServerName", logDatabase.Server);
        p.Add("@logDatabaseName", logDatabase.Database);
        p.Add("@messageGuid", messageGuid);
        p.Add("@bodyId", bodyId);
        p.Add("@size", size);

        Execute(p, "Log_MessageData_Update");
    }

    /// <summary>
    /// Deletes message data rows whose events are missing. The log agents are passed as a list of
    /// ids, and days, server and database go in as scalar parameters.
    /// </summary>
    public void DeleteMessageDataRowsForMissingEvents(int days, List<LogAgent> logAgents, string server,
        string database, Guid correlationId)
    {
        var parameters = new List<SqlParameter>
        {
            new SqlParameter("@days", SqlDbType.Int) { Value = days },
            new SqlParameter("@logServerName", SqlDbType.VarChar) { Value = server },
            new SqlParameter("@logDatabaseName", SqlDbType.VarChar) { Value = database },
            new SqlParameter("@domainUser", SqlDbType.NVarChar) { Value = currentUser },
            new SqlParameter("@correlationId", SqlDbType.UniqueIdentifier) { Value = correlationId }
        };

        // Projects each LogAgent to its LogAgentValueId and adds them as a table parameter named
        // logAgentValueIds; when logAgents is null, the ?. operator passes a null sequence.
        LongArrayTableType.AddLongTable(parameters, logAgents?.Select(la => la.LogAgentValueId), "logAgentValueIds");

        // Suppress keeps the delete out of any ambient transaction, so it commits or fails on its
        // own no matter what the caller's transaction does.
        using (var scope = new TransactionScope(TransactionScopeOption.Suppress, TimeSpan.Zero))
        {
            using (var connection = CreateConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "Log_MessageData_DeleteForMissingEvents";
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddRange(parameters.ToArray());
                    // Allows up to 900 seconds, more than the 600 used by Query, for this delete.
                    command.CommandTimeout = 900;
                    command.ExecuteNonQuery();
                }
            }

            scope.Complete();
        }
    }

    /// <summary>
    /// Runs a stored procedure and loads its first result set into a new DataTable; with no rows
    /// the table is returned empty, not null.
    /// </summary>
    private DataTable Query(SqlParameter[] p, string procedureName)
    {
        var result = new DataTable();
        using (var connection = CreateConnection())
        {
            using (var command = new SqlCommand(procedureName, AsSqlConnection(connection)))
            {
                command.CommandType = CommandType.StoredProcedure;
                // AddRange attaches these SqlParameter instances to this command's collection, and
                // a SqlParameter cannot belong to two collections, which is why the copy methods
                // build a fresh array on each call.
                command.Parameters.AddRange(p);

                command.CommandTimeout = 600;
                using (var adapter = new SqlDataAdapter(command))
                {
                    // SqlDataAdapter.Fill reads every row into the table before the connection is
                    // disposed, so the caller can use the result after the connection has closed.
                    adapter.Fill(result);
                }
            }
        }

        return result;
    }
}
