/*
 * Renders the distance between two date strings as readable text.
 */
using Gallerel.Libraries.Common.Generic;
using System;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public class SearchTimeSpan
    {
        public string FromDate { get; set; }
        public string ToDate { get; set; }

        public string Duration
        {
            get
            {
                // Parsing happens on each read and throws for null or unreadable dates.
                DateTime dtFrom = DateTime.Parse(FromDate);
                DateTime dtToDate = DateTime.Parse(ToDate);
                // Duration() drops the sign, so swapped dates read the same.
                return TimeSpans.ToReadableString((dtFrom - dtToDate).Duration());
            }
        }
    }
}
