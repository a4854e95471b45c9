namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Scoped user log volume summary for a named configuration block.</summary>
/// <param name="Count">Number of user log entries in the scoped window.</param>
/// <param name="FirstSeen">Earliest <c>LogDateTime</c> in scope when any rows exist.</param>
/// <param name="LastSeen">Latest <c>LogDateTime</c> in scope when any rows exist.</param>
public record LogPointRollupDto(long Count, DateTime? FirstSeen, DateTime? LastSeen);
