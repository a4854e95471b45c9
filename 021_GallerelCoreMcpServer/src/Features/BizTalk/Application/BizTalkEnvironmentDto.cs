namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Response envelope returned when the BizTalk capability gate is not satisfied.
/// Covers: feature not enabled, SQL Server read role not granted, no BizTalk environments
/// configured or accessible to the caller, or SQL Server connection failure.
/// Clients should treat this similarly to <c>IntegrationEnvironmentModeRequiredResponse</c>:
/// a structured, non-transport error with a human-readable recovery hint.
/// </summary>
/// <param name="Message">Human-readable diagnostic message describing why BizTalk tools are unavailable.</param>
/// <param name="Hint">Suggested action for the caller (e.g. ask an administrator to configure a BizTalk environment).</param>
public record BizTalkCapabilityUnavailableResponse(string Message, string Hint);

/// <summary>
/// Response envelope returned when <c>gallerel_discover_biztalk_status</c> finds multiple
/// configured BizTalk environments and no <c>environmentName</c> was provided.
/// Clients must re-call with one of the listed <c>logAgentValueId</c> values.
/// </summary>
/// <param name="Message">Server-generated instruction for the user.</param>
/// <param name="AvailableEnvironments">Discovered BizTalk environments the user must choose from.</param>
public record BizTalkDisambiguationResponse(
    string Message,
    List<BizTalkEnvironmentSummary> AvailableEnvironments);

/// <summary>
/// Application record representing one distinct BizTalk environment as seen by a user.
/// NOT a SQL Server connection string holder. Never carries database passwords.
/// </summary>
/// <param name="LogAgentValueId">Environment identifier. Used as <c>resourceId</c> for all BizTalk management tools.</param>
/// <param name="LogAgentName">Raw log-agent name as configured in Gallerel (e.g. "<c>LogAgent-BIZTALKProd</c>").</param>
/// <param name="EnvironmentDisplayName">Human-readable display name.</param>
/// <param name="MgmtServerName">SQL Server hostname for the BizTalkMgmtDb.</param>
/// <param name="MgmtDatabaseName">BizTalkMgmtDb database name (typically "BizTalkMgmtDb").</param>
/// <param name="DTAServerName">SQL Server hostname for the BizTalkDTADb.</param>
/// <param name="DTADatabaseName">BizTalkDTADb database name (typically "BizTalkDTADb").</param>
public record BizTalkEnvironmentDto(
    long LogAgentValueId,
    string LogAgentName,
    string EnvironmentDisplayName,
    string MgmtServerName,
    string MgmtDatabaseName,
    string DTAServerName,
    string DTADatabaseName);
