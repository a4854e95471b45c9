/*
 * Holds one discovered environment: its log agent, display name, and management and DTA server and
 * database names.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.WebAPICore.Services
{
    public record BizTalkDiscoveryEnvironmentDto(
        long LogAgentValueId,
        string LogAgentName,
        string EnvironmentDisplayName,
        string MgmtServerName,
        string MgmtDatabaseName,
        string DTAServerName,
        string DTADatabaseName,
        int LogAgentSourceId = 0);
}
