using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Data type of a search field.
/// </summary>
public class SearchFieldDataType
{
    public int SearchFieldDataTypeId { get; set; }
}
