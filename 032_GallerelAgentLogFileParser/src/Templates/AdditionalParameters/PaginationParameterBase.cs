using Gallerel.Agent.Core;

using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Agent.LogFileParser.Templates.AdditionalParameters;

[AdditionalParameters("Content File_ShowErrorReport")]
public class ContentFilePaginationParameters : PaginationParametersBase { }

[AdditionalParameters("Log File Events_ShowErrorReport")]
public class LogFileEventsPaginationParameters : PaginationParametersBase { }

public class PaginationParametersBase
{
    /// <summary>
    /// Not bound with [FromQuery] like the other properties, so page size stays 25 unless set
    /// elsewhere.
    /// </summary>
    public int NumberOfItems { get; set; } = 25;

    // Default: 1. The number of the page shown, starting from 1.
    [FromQuery]
    public int Page { get; set; } = 1;

    // Needed for Amazing Pagination Component support
    [FromQuery]
    public long StartPeekFrom { get; set; } = 1;

    // Needed for Amazing Pagination Component support
    [FromQuery]
    public string Tab { get; set; } = string.Empty;
}
