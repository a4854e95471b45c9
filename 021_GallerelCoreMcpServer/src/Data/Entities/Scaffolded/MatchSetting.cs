using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Value a resource is matched on; Include says whether a match includes it.
/// </summary>
public class MatchSetting
{
    public int Id { get; set; }

    public bool Include { get; set; }

    public string? MatchValue { get; set; }
}
