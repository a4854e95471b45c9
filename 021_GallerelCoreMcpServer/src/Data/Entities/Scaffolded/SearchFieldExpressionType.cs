using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Kind of search field expression.
/// </summary>
public class SearchFieldExpressionType
{
    public int SearchFieldExpressionTypeId { get; set; }
}
