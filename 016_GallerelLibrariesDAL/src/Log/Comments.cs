/*
 * Writes and reads comments attached to log events through stored procedures. Every call names the
 * log server and database that hold the event, so one config connection can reach events in any
 * log database. Single inserts and reads handle one event at a time. The bulk path calls its
 * procedure once per log database, passing that database's event ids together. Each insert records
 * the current user from the base class as the author, plus the caller's correlation id.
 */
using System.Data;
using System.Data.Common;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Interfaces;

namespace Gallerel.Libraries.DAL.Log;

public class Comments : DataAccess
{
    public Comments(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public object TransactionScopeOptions { get; private set; }

    public void Insert(Gallerel.Libraries.Model.Log.Comment comment, string server, string database,
        Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@eventId", comment.EventId, DbType.Guid);
        p.Add("@text", comment.Text);
        p.Add("@domainUser", currentUser);

        p.Add("@logServerName", server, DbType.String);
        p.Add("@logDatabaseName", database, DbType.String);
        p.Add("@correlationId", correlationId);

        Execute(p, "Log_Comments_Insert");
    }

    public void BulkInsert(BulkComments bulkComments, Guid correlationId)
    {
        // Suppress runs the inserts outside any ambient transaction, so they are not enlisted in a
        // caller's transaction and are not rolled back with it.
        using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
        {
            foreach (var databaseEventIds in bulkComments.DatabaseEventIds)
            {
                var p = new DynamicParameters();
                p.Add("@logServerName", databaseEventIds.Database.Server);
                p.Add("@logDatabaseName", databaseEventIds.Database.Database);
                // All event ids for this database go in one call, so the number of calls equals
                // the number of databases, not the number of events.
                p.AddGuidTable(databaseEventIds.EventIds, "eventIds");
                p.Add("@text", bulkComments.Text);
                p.Add("@domainUser", currentUser);
                p.Add("@correlationId", correlationId);

                Execute(p, "Log_Comments_BulkInsert");
            }

            // Complete only closes the scope. Under Suppress there is no transaction for it to
            // commit.
            scope.Complete();
        }
    }


    public List<Gallerel.Libraries.Model.Log.Comment> SelectAllByEventId(Guid eventId, string server, string database)
    {
        var p = new DynamicParameters();
        p.Add("@eventId", eventId);
        p.Add("@logServerName", server, DbType.String);
        p.Add("@logDatabaseName", database, DbType.String);

        using (var connection = CreateConnection())
        {
            // ToList reads every row before the using block disposes the connection; a lazy
            // sequence returned here would be read after the connection had closed.
            return connection.Query<Gallerel.Libraries.Model.Log.Comment>("Log_Comments_SelectByEventId", p,
                    commandType: CommandType.StoredProcedure)
                .ToList();
        }
    }
}
