using LazyCache;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core.Interfaces
{
    public abstract class BaseManager
    {
        protected readonly string _connectionString;
        protected readonly string _currentUser;
        protected readonly IAppCache _cache;
        protected readonly RetryPolicy policy;

        public BaseManager(string connectionString, string currentUser)
        {
            _connectionString = connectionString;
            _currentUser = currentUser;
            // The cache comes from a shared provider keyed by connection string, so managers on
            // the same database share entries and one manager's invalidation affects the others.
            _cache = new CachingService(CacheManager.Instance.GetCache(connectionString));

            // Retries only the listed SQL error numbers, which are treated as transient. Any other
            // SqlException fails at once.
            policy = Policy
                .Handle<Microsoft.Data.SqlClient.SqlException>(e =>
                    e.Number == 1205 || // Deadlock_victim
                    e.Number == -2 ||   // TimeoutException
                    e.Number == 64 ||
                    e.Number == 233 ||  // Connection Initialization Error
                    e.Number == 10053 || // Network or Socket error
                    e.Number == 10054 || // Network or Socket error (connection was forcibly closed by the remote host)
                    e.Number == 40197 || // Azure Service currently unavailable. The error is transient. Please retry the transaction after a little wait. 
                    e.Number == 40501 || // Azure Service is currently busy. Please retry the request after 10 seconds
                    e.Number == 40613    // Azure Databass unavailable
                    )
                .WaitAndRetry(new List<TimeSpan>()
                {
                    TimeSpan.FromSeconds(1), // Wait time in seconds for each retry
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(2),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(5),
                    TimeSpan.FromSeconds(10),
                    TimeSpan.FromSeconds(15)
                });
        }

        /// <summary>
        /// Keeps the caller's correlation id. A new sequential one is made only when none is given.
        /// </summary>
        protected static Guid GetGuid(Guid? correlationId = null)
        {

            if (!correlationId.HasValue)
            {
                correlationId = SequentialGuid.NewSequentialGuid();
            }

            return correlationId.Value;
        }
    }
}
