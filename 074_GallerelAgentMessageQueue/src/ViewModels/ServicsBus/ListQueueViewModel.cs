/*
 * Holds a queue name and last-access time and formats that time two ways, showing an empty string
 * when no time has been set.
 */
using System;

namespace Gallerel.Agent.MessageQueue.ViewModels.ServicsBus
{
    public class ListQueueViewModel
    {
        public string Name { get; set; }

        public DateTimeOffset LastAccessedAtDateTime { get; set; }

        public string LastAccessedAt
        {
            get
            {
                // A default DateTimeOffset has DateTime.MinValue, so an unset time shows as an
                // empty string instead of a year-1 date.
                if (LastAccessedAtDateTime.DateTime == DateTime.MinValue)
                    return "";

                // Uses the current culture's format and keeps the stored offset.
                return LastAccessedAtDateTime.ToString();
            }
        }

        public string LastAccessedAtUTC
        {
            get
            {
                if (LastAccessedAtDateTime.DateTime == DateTime.MinValue)
                    return "";

                // On a DateTimeOffset, "u" converts to UTC first and then writes yyyy-MM-dd
                // HH:mm:ssZ.
                return LastAccessedAtDateTime.ToString("u");
            }
        }

        public string LinkToAzurePortal { get; set; }
    }
}
