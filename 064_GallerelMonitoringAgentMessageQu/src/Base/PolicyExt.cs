namespace Gallerel.MonitoringAgent.MessageQueue.Base
{
    using System;
    using Polly;

    /// <summary>
    /// Policy builders that handle every exception except a given type.
    /// </summary>
    public static class PolicyExt
    {
        /// <summary>
        /// HandleExcept.
        /// </summary>
        /// <typeparam name="TException">General Type.</typeparam>
        /// <returns>A Policy Builder.</returns>        
        public static PolicyBuilder HandleExcept<TException>()
            where TException : Exception
        {
            // Handles every exception except TException. The `is` test also leaves out types
            // derived from TException, so those are never handled either.
            return Policy
                .Handle<Exception>(
                    exception =>
                        !(exception is TException));
        }

        /// <summary>
        /// HandleExcept.
        /// </summary>
        /// <typeparam name="TException">General Type.</typeparam>
        /// <param name="exceptionPredicate">exceptionPredicate.</param>
        /// <returns>A Policy Builder.</returns>        
        public static PolicyBuilder HandleExcept<TException>(
            Func<TException, bool> exceptionPredicate)
            where TException : Exception
        {
            // An exception of another type is always handled. A TException is handled only when
            // the predicate returns false, so the predicate picks out the TException cases to let
            // through.
            return Policy
                .Handle<Exception>(
                    exception =>
                        exception is TException
                            ? !(exception as TException != null &&
                                exceptionPredicate(exception as TException))
                            : true);
        }
    }

    /// <summary>
    /// Typed policy builders that handle every exception except a given type.
    /// </summary>
    /// <typeparam name="TResult">General type.</typeparam>
    public static class PolicyExt<TResult>
    {
        /// <summary>
        /// HandleExcept.
        /// </summary>
        /// <typeparam name="TException">General Type.</typeparam>
        /// <returns>A Policy Builder.</returns>        
        public static PolicyBuilder<TResult> Handle<TException>()
            where TException : Exception
        {
            // Typed twin of the non-generic builder, so it can also be used with result-returning
            // policies. TException and its derived types are left out of handling.
            return Policy<TResult>
                .Handle<Exception>(
                    exception =>
                        !(exception is TException));
        }

        /// <summary>
        /// HandleExcept.
        /// </summary>
        /// <typeparam name="TException">General Type.</typeparam>
        /// <param name="exceptionPredicate">exceptionPredicate.</param>
        /// <returns>A Policy Builder.</returns>        
        public static PolicyBuilder<TResult> Handle<TException>(
            Func<TException, bool> exceptionPredicate)
            where TException : Exception
        {
            // Same rule as the non-generic overload: other types are always handled, and a
            // TException is handled only when the predicate returns false.
            return Policy<TResult>
                .Handle<Exception>(
                    exception =>
                        exception is TException
                            ? !(exception as TException != null &&
                                exceptionPredicate(exception as TException))
                            : true);
        }
    }
}
