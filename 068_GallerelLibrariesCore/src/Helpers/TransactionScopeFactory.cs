/*
 * Creates System.Transactions scopes that default to ReadCommitted but reuse an ambient
 * transaction's isolation level when they join it. This matters because TransactionScope rejects a
 * nested Required scope whose isolation differs from the ambient one. IsInAmbientTransaction lets
 * the deadlock retry policy skip retries inside a transaction. InReadCommittedTransaction wraps
 * one call in a single completed scope.
 */
using System.Transactions;
namespace Gallerel.Libraries.Core.Helpers
{
    /// <summary>
    /// Creates transaction scopes with ReadCommitted isolation (or the ambient
    /// transaction's isolation level) and the default transaction timeout.
    /// </summary>
    public static class TransactionScopeFactory
    {
        /// <summary>
        /// Creates a TransactionScope with ReadCommitted isolation level and
        /// the default transaction timeout.
        /// </summary>
        /// <param name="scopeOption">Transaction behavior (default: Required)</param>
        /// <returns>Configured TransactionScope ready for use in using block</returns>
        public static TransactionScope CreateReadCommitted(
            TransactionScopeOption scopeOption = TransactionScopeOption.Required)
        {
            // RequiresNew is a same-thread suspend/resume construct. It must never
            // inherit an ambient transaction, and RequiresNew actions cannot capture
            // Transaction.Current before a worker thread has entered the new scope.
            var ambientTransaction = scopeOption == TransactionScopeOption.Required
                ? Transaction.Current
                : null;

            // For Suppress and RequiresNew the ambient transaction is ignored, so ReadCommitted is
            // used.
            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = ambientTransaction?.IsolationLevel ?? IsolationLevel.ReadCommitted,
                Timeout = TransactionManager.DefaultTimeout
            };

            return new TransactionScope(scopeOption, transactionOptions);
        }

        /// <summary>
        /// Creates a TransactionScope suitable for asynchronous work that must
        /// keep the same ambient transaction across await boundaries.
        /// </summary>
        public static TransactionScope CreateReadCommittedAsyncFlow()
        {
            // Follows the same isolation rule as CreateReadCommitted but is always Required, so an
            // existing transaction is joined.
            var ambientTransaction = Transaction.Current;

            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = ambientTransaction?.IsolationLevel ?? IsolationLevel.ReadCommitted,
                Timeout = TransactionManager.DefaultTimeout
            };

            // Async flow lets Transaction.Current survive awaits that resume on another thread.
            // Without it, disposing the scope after such an await throws.
            return new TransactionScope(
                TransactionScopeOption.Required,
                transactionOptions,
                TransactionScopeAsyncFlowOption.Enabled);
        }

        /// <summary>
        /// True whenever any transaction is current, including one from a caller's outer scope.
        /// </summary>
        public static bool IsInAmbientTransaction => Transaction.Current != null;

        /// <summary>
        /// Creates a transaction scope, runs the given work inside it, and returns the result.
        /// Use this to avoid nested TransactionScope and prevent XACT_ABORTED errors.
        /// </summary>
        /// <typeparam name="T">The return type of the work function.</typeparam>
        /// <param name="work">The work to perform inside the transaction scope.</param>
        /// <returns>The result of the work function.</returns>
        public static T InReadCommittedTransaction<T>(Func<T> work)
        {
            // If work throws, Complete is skipped and disposing the scope aborts the transaction.
            // The exception then propagates to the caller.
            using var scope = CreateReadCommitted();
            var result = work();
            scope.Complete();
            return result;
        }
    }
}
