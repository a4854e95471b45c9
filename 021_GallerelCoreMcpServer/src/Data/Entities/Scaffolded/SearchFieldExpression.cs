using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Expression that extracts a search field value.
/// </summary>
public class SearchFieldExpression
{
    public int SearchFieldExpressionId { get; set; }
}
