using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.IBM.Templates.AdditionalParameters;

/// <summary>
/// Handle pagination, as IBM MQ is REALLY SLOW when querying for messages in a queue.
/// </summary>
[AdditionalParameters("Local Queue_ListMessages")]
public class ListMessagesPaginationParameters : PaginationParametersBase
{
    
}

/// <summary>
/// Defaults apply when the query omits a value: page 1 with 25 items, and peeking starts at
/// position 1.
/// </summary>
public class PaginationParametersBase
{    
    /// <summary>
    /// How many items per page.
    /// </summary>
    public int? NumberOfItems { get; set; } = 25;

    /// <summary>
    /// Current page.
    /// </summary>
    [FromQuery]
    public int? Page { get; set; } = 1;

    /// <summary>
    /// OPTIMIZATION: Start CursorDestructiveGetProcessor from this position
    /// </summary>
    [FromQuery]
    public long? StartPeekFrom { get; set; } = 1;

    /// <summary>
    /// Tab has no default beyond the empty string and is bound from the query like the paging
    /// values.
    /// </summary>
    [FromQuery]
    public string Tab { get; set; } = string.Empty;
}
