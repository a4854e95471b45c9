/*
 * Provides two fixed category codes as static read-only properties, with no instance state.
 */
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public class LogFileEventsCategories
    {
        /// <summary>
        /// Each getter returns a literal, so the codes 1 and 2 never change.
        /// </summary>
        public static Int32 LogFileEvents
        {
            get
            {
                return 1;
            }
        }
        public static Int32 LogFileContent
        {
            get
            {
                return 2;
            }
        }
    }
}
