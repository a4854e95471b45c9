using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Azure.Templates.AdditionalParameters;

/// <summary>
/// When searching, limit number of returned rows to search results,
/// </summary>
[AdditionalParameters("Storage - Queue_List")]
public class SQLPaginationParameters : PaginationParametersBase
{
    /// <summary>
    /// Page results
    /// </summary>
    /// <value>The page.</value>
    [FromQuery]
    public int Page { get; set; } = 1;
}
