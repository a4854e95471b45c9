/*
 * Identifies a BizTalk environment by log agent, with server and database names for management and
 * DTA.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public record BizTalkEnvironmentRecord(
    long LogAgentValueId,
    string LogAgentName,
    string EnvironmentDisplayName,
    string MgmtServerName,
    string MgmtDatabaseName,
    string DTAServerName,
    string DTADatabaseName);
