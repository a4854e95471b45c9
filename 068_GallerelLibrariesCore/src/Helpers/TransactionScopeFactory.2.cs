using System.Transactions;

namespace Gallerel.Libraries.Core.Helpers
{
    /// <summary>
    /// Creates TransactionScopes that use Read Committed isolation instead of the provider
    /// default Serializable. The config writers below explicitly lock every row they
    /// check-then-write (SELECT ... WITH (UPDLOCK, HOLDLOCK)), so Repeatable Read holds
    /// exactly where it is needed while still allowing writes to unrelated tables that
    /// must not wait on those range locks (lock waits are the root cause of cascading SQL
    /// deadlocks under concurrent config writes). WITH (NOLOCK) reads are unaffected.
    /// </summary>
    public static class TransactionScopeFactory
    {
        /// <summary>
        /// For a Required scope that joins an ambient transaction, the ambient isolation level is used.
        /// </summary>
        public static TransactionScope CreateReadCommitted(TransactionScopeOption scopeOption = TransactionScopeOption.Required)
        {
            // Only Required joins an ambient transaction. Its isolation level is reused, because a
            // nested scope with a different level would throw.
            var ambient = scopeOption == TransactionScopeOption.Required ? Transaction.Current : null;
            var options = new TransactionOptions()
            {
                IsolationLevel = ambient?.IsolationLevel ?? IsolationLevel.ReadCommitted,
                Timeout = TransactionManager.DefaultTimeout
            };

            return new TransactionScope(scopeOption, options);
        }

        /// <summary>
        /// Runs <paramref name="work"/> inside a Read Committed transaction scope that only
        /// completes (commits) when <paramref name="work"/> returns without throwing;
        /// disposing the scope without completing rolls everything back. For a void body
        /// return a placeholder, e.g. new { }.
        /// </summary>
        public static T InReadCommittedTransaction<T>(System.Func<T> work)
        {
            // An exception from work skips Complete, so disposing the scope rolls back.
            using (var scope = CreateReadCommitted())
            {
                var result = work();
                scope.Complete();

                return result;
            }
        }
    }
}
