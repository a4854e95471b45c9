/*
 * Holds one page of log audit entries with the total number available, the number found, and the
 * Page and NumberOfItems values. It also carries a copyable API URL, a correlation id, a modal
 * flag and a name; the setters of the URL, id and flag are internal to this assembly.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Log;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class LogAuditSearchResultViewModel
    {
        public List<LogAudit> LogAudits { get; set; }
        public long TotalNumberOfItemsAvailable { get; set; }
        public int NumberOfItemsFound { get; set; }
        public int Page { get; set; }
        public int NumberOfItems { get; set; }


        public string CopyApiUrl { get; internal set; }
        public string CorrelationId { get; internal set; }
        public bool IsInModal { get; internal set; }
        public string Name { get; set; }
    }
}
