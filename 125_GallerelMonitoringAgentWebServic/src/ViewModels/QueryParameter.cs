/*
 * Copies a query parameter into a display form. It adds the item's position, a last-item flag and
 * the display name of its time zone.
 */
using System;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices.ViewModels
{
    public class QueryParameter : QueryParam
    {
        public QueryParameter(Models.QueryParam queryParameter)
        {
            IsUTC = queryParameter.IsUTC;
            IsDateTime = queryParameter.IsDateTime;
            Format = queryParameter.Format;
            Name = queryParameter.Name;
            Value = queryParameter.Value;
            TimeZoneId = queryParameter.TimeZoneId;
        }

        /// <summary>
        /// The name is looked up on every read. FindSystemTimeZoneById throws for a null or unknown
        /// TimeZoneId, so this works only when a valid time zone id is set.
        /// </summary>
        public string TimeZoneName => TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId).DisplayName;

        public int Index { get; internal set; }
        /// <summary>
        /// Index and IsLast are set by the web service view model while it fills its list.
        /// </summary>
        public bool IsLast { get; internal set; }
    }
}
