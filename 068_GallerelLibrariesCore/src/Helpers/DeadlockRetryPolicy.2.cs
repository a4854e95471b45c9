using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.Core.Helpers
{
    /// <summary>
    /// Retries writers that chose this process as a deadlock victim. The same writes always retry safely: every
    /// one is an MERGE-UPSERT keyed on a unique index, so a replay can not create a duplicate.
    /// Kept independent of <see cref="Interfaces.BaseManager"/>'s policy because it is also reachable from the
    /// DAL, which must not depend on Core.
    /// </summary>
    public static class DeadlockRetryPolicy
    {
        // SQL Server 1205: "Transaction (Process ID) was deadlocked on ... resources with other processes".
        private const int DeadlockVictimErrorNumber = 1205;

        public static RetryPolicy Instance { get; } = Policy
            .Handle<SqlException>(IsDeadlockVictim)
            .OrInner<SqlException>(IsDeadlockVictim)
            .WaitAndRetry(new List<TimeSpan>()
            {
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(3),
                TimeSpan.FromSeconds(6),
                TimeSpan.FromSeconds(15)
            });

        private static bool IsDeadlockVictim(SqlException exception)
        {
            return exception.Number == DeadlockVictimErrorNumber;
        }
    }
}
