namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Raw DB row used by readiness diagnosis. <see cref="BizTalkEnvironmentRecord"/> alone cannot tell
/// "environment not registered" apart from "environment exists but both flags are off" — the SQL query
/// behind <see cref="BizTalkEnvironmentRecord"/> already filters on both flags. This record exposes the
/// flags as-returned.
/// </summary>
public record BizTalkEnvironmentRawRecord(
    long LogAgentValueId,
    string LogAgentName,
    string EnvironmentDisplayName,
    string MgmtServerName,
    string MgmtDatabaseName,
    string DTAServerName,
    string DTADatabaseName,
    bool AgentIsActive,
    bool AgentIsDeleted,
    bool SourceIsActive,
    bool SourceIsDeleted);
