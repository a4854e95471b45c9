/*
 * Comment on a suspended instance. Both formatted properties drop the offset through
 * Created.DateTime, one in round-trip "o" form and one in the current culture's format.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    public class Comment
    {
        public Guid SuspendedInstanceId { get; set; }
        public string Text { get; set; }
        public string CreatedBy { get; set; }
        public DateTimeOffset Created { get; set; }
        public string CreatedFormatted => Created.DateTime.ToString("o");
        public string CreatedFormattedUTC => Created.DateTime.ToString();
    }
}
