/*
 * The outcome of distributing an alarm: the history entries written and any exception raised along
 * the way.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models
{
    public class AlarmDistribution
    {
        public List<AlarmHistory> History { get; set; }

        /// <summary>
        ///     Exception that occurred during the alarm distribution process.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
