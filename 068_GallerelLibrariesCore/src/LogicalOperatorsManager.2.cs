/*
 * Returns all logical operators, cached for five minutes under a fixed key without the class
 * prefix; a LogicalOperators context is created only when the cache needs filling.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class LogicalOperatorsManager : BaseManager
	{
		public LogicalOperatorsManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
		{
		}

		public IList<LogicalOperator> GetAll()
		{
			var cacheKey = "cnfg_LogicalOperators_SelectAll";

			return this._cache.GetOrAdd(cacheKey, () => new LogicalOperators(this._connectionString).SelectAll(), DateTimeOffset.Now.AddMinutes(5));
		}
	}
}
