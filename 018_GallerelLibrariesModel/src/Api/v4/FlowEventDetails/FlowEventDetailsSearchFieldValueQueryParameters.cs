/*
 * Arguments for fetching a page of one search field's values for an event from a given log
 * database, with a text filter.
 */
using Gallerel.Libraries.Model.Config;

using System;

namespace Gallerel.Libraries.Model.Api.v4.FlowEventDetails
{
    public class FlowEventDetailsSearchFieldValueQueryParameters
    {
        public Guid EventId { get;set;}

        public int SearchFieldId { get;set;}

        public LogDatabase LogDatabase { get;set;}

        public int NumberOfItems { get;set;}

        public int Page { get;set;}
        public string Filter { get;set;}
    }
}
