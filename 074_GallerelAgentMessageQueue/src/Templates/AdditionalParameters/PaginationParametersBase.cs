/*
 * Shared query parameters for message listing, with defaults of page 1, 25 items and peeking from
 * 1.
 */
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;

public class PaginationParametersBase
{
    [FromQuery] public int? Page { get; set; } = 1;

    public int? NumberOfItems { get; set; } = 25;

    [FromQuery] public string Tab { get; set; } = string.Empty;

    [FromQuery] public long? StartPeekFrom { get; set; } = 1;
}
