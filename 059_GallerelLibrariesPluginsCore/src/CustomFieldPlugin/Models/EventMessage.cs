/*
 * Wraps an Event with its context key-value pairs and search field values; the constructor creates
 * neither collection, so both start null.
 */
using System.Collections.Generic;


namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    public class EventMessage
    {
        public EventMessage()
        {
        }

        public Event Event
        {
            get;
            set;
        }
        public IDictionary<string, string> Context
        {
            get;
            set;
        }
        public IList<SearchFieldValue> SearchFieldValues
        {
            get;
            set;
        }
    }
}
