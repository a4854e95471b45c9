using System;
using System.Collections.Generic;

using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Api.v4.LogAuditSearch;

/// <summary>
/// DTO to hold properties for LogAudit search.
/// </summary>
public partial class LogAuditSearchJson
{
    /// <summary>
    /// From Datestamp
    /// </summary>
    public DateTimeOffset? From { get; set; }

    /// <summary>
    /// To DateStamp
    /// </summary>
    public DateTimeOffset? To { get; set; }

    /// <summary>
    /// Representaiton of one or more User in LogAudit.
    /// </summary>
    public List<string> Users { get; set; }

    /// <summary>
    /// <see cref="NumericalLogAuditLevel"/>
    /// </summary>
    public List<int> Levels { get; set; }

    /// <summary>
    /// LogAudit.Operation
    /// </summary>
    public string Operation { get; set; }
    /// <summary>
    /// One or more feature functions
    /// </summary>
    public List<string> Functions { get; set; }
    /// <summary>
    /// Representation of one or more source i.e URI, Url, Gallerel.Logging.Service with arguments.
    /// </summary>
    public List<string> Sources { get; set; }
    /// <summary>
    /// Correlation ID filter - returns entries matching the optional CorrelationId column only. <see cref="CorrelationId"/>
    /// </summary>
    public Guid? CorrelationId { get; set; }
    /// <summary>
    /// Free-text ordering for the audit search. No format is checked here, so whatever reads it
    /// must validate the text before using it in a query.
    /// </summary>
    public string OrderBy { get; set; }
    /// <summary>
    /// Number of Items per Page
    /// </summary>
    public int NumberOfItems { get; set; }
    /// <summary>
    /// Current Page
    /// </summary>
    public int Page { get; set; }
}
