using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Link built from a search field value.
/// </summary>
public class SearchFieldLink
{
    public int SearchFieldLinkId { get; set; }
}
