/*
 * Plain data holders for log entries and for one page of them, with the page carrying item and
 * page totals.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Diagnostics
{
    public class LogMessage
    {
        public DateTime date { get; set; }
        public string level { get; set; }
        public string appname { get; set; }
        public string logger { get; set; }
        public int thread { get; set; }
        public string ndc { get; set; }
        public string message { get; set; }
        public string exception { get; set; }
    }

    public class LogMessages
    {

        /// <summary>
        /// Starts with an empty, non-null list and zero totals, so callers can add messages without
        /// a null check. Nothing keeps the totals in step with the list.
        /// </summary>
        public LogMessages()
        {
            this.Messages = new List<LogMessage>();
            this.TotalNumberOfItems = 0;
            this.TotalNumberOfPages = 0;
        }

        public List<LogMessage> Messages { get; set; }
        public int TotalNumberOfItems { get; set; }

        public int TotalNumberOfPages { get; set; }
    }
}
