/*
 * Passes log point merges and lookups to a LogPoints context; merges go through
 * TransactionScopeFactory's read-committed helper, while lookups go straight to the context.
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;

public class LogPointManager : BaseManager
{
    private readonly LogPoints logPointContext;
    /// <summary>
    /// Builds a LogPoints context from the same connection string and user, then chains to the
    /// constructor that accepts one.
    /// </summary>
    public LogPointManager(string connectionString, string currentUser) : this(connectionString, currentUser, new LogPoints(connectionString, currentUser))
    {
    }

    public LogPointManager(string connectionString, string currentUser, LogPoints logPoints) : base(connectionString, currentUser)
    {
        logPointContext = logPoints;
    }

    public List<LogPoint> Merge(List<LogPoint> logPoints)
    {
        // The merge runs as a callback inside InReadCommittedTransaction, and the list it returns
        // is what the caller receives.
        return TransactionScopeFactory.InReadCommittedTransaction(() =>
        {
            return logPointContext.Merge(logPoints);
        });
    }

    public List<LogPoint> GetByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId)
    {
        return logPointContext.SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId);
    }

    /// <summary>
    /// This is the same lookup with a LogPointsQuery added; the context fills totalNumberOfItems
    /// alongside the returned list.
    /// </summary>
    public List<LogPoint> GetByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId, LogPointsQuery query, out int totalNumberOfItems)
    {
        return logPointContext.SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId, query, out totalNumberOfItems);
    }
    public List<LogPoint> GetByMetrics(List<Metric> metrics)
    {
        return logPointContext.SelectByMetrics(metrics);
    }
}
