/*
 * Holds one log event together with a numeric id and a creation time; it is a plain container with
 * no logic or validation of its own.
 */
using Gallerel.Libraries.Contracts.LogRestApi;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.LogAgent.PickupService.Models
{
    /// <summary>
    /// Model class for PostgreSQL event.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by controller.")]
    public class PostgreSQL_LogEvent
    {
        public long Id { get; set; }

        /// <summary>
        /// No DateTimeKind is enforced, so callers decide whether this is local or UTC.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Nothing here prevents this from being null.
        /// </summary>
        public LogEvent LogEvent { get; set; }
    }
}
