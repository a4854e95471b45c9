/*
 * Returns the logical operators list, cached for five minutes under a key starting with cnfg_
 * rather than the class name.
 */
namespace Gallerel.Libraries.Core;

using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

public class LogicalOperatorsManager(string databaseConnectionString, string currentUser) : BaseManager(databaseConnectionString, currentUser)
{


    /// <summary>
    ///     Loads the logical operators.
    /// </summary>
    /// <returns></returns>
    public IList<LogicalOperator> GetAll()
    {
        var cacheKey = "cnfg_LogicalOperators_SelectAll";

        // Load LogicalOperators from cache (5 minutes) or DB
        return this._cache.GetOrAdd(cacheKey, () =>
        {
            // The context is created inside the cache factory, so it is built and queried only on
            // a cache miss.
            var callDb = new LogicalOperators(this._connectionString);

            return callDb.SelectAll();
        }, DateTimeOffset.Now.AddMinutes(5));
    }
}
