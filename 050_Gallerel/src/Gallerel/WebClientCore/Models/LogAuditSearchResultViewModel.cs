/*
 * One page of log audit results, with paging counts and display settings.
 */
using Gallerel.Libraries.Model.Log;

namespace Gallerel.WebClientCore.Models;

public class LogAuditSearchResultViewModel
{
    public List<LogAudit> LogAudits { get; set; }
    public long TotalNumberOfItemsAvailable { get; set; }
    public int NumberOfItemsFound { get; set; }
    public int Page { get; set; }
    public int NumberOfItems { get; set; }
    /// <summary>
    /// These three setters are internal, so only code in this assembly can set the copy URL, the
    /// correlation id and the modal flag.
    /// </summary>
    public string CopyApiUrl { get; internal set; }
    public string CorrelationId { get; internal set; }
    public bool IsInModal { get; internal set; }
    public string Name { get; set; }
}
