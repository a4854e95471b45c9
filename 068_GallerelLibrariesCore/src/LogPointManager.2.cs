/*
 * Forwards log point queries and merges to a LogPoints data context, wrapping Merge in a
 * read-committed transaction from TransactionScopeFactory so the whole merge runs at that
 * isolation level.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class LogPointManager : BaseManager
	{
		private readonly LogPoints logPointContext;

		public LogPointManager(string connectionString, string currentUser) : this(connectionString, currentUser, new LogPoints(connectionString, currentUser))
		{
		}

		/// <summary>
		/// Lets a caller supply the LogPoints context; the two-argument constructor builds one from
		/// the same connection string and user.
		/// </summary>
		public LogPointManager(string connectionString, string currentUser, LogPoints logPoints) : base(connectionString, currentUser)
		{
			this.logPointContext = logPoints;
		}

		public List<LogPoint> Merge(List<LogPoint> logPoints)
		{
			// Prevent: Transaction (Process ID 67) was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.
			// Dirty reads can give such issues..
			return TransactionScopeFactory.InReadCommittedTransaction(() =>
			{
				// The merged list returned by the context is passed back through the transaction
				// helper to the caller.
				return this.logPointContext.Merge(logPoints);
			});
		}

		public List<LogPoint> GetByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId)
		{
			return this.logPointContext.SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId);
		}

		public List<LogPoint> GetByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId, LogPointsQuery query, out int totalNumberOfItems)
		{
			// The paged overload also reports the total match count through the out parameter,
			// which the context sets.
			return this.logPointContext.SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId, query, out totalNumberOfItems);
		}

		public List<LogPoint> GetByMetrics(List<Metric> metrics)
		{
			return this.logPointContext.SelectByMetrics(metrics);
		}
	}
}
