namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Bound from the BizTalk:Sql section. If only one of UserId or Password is set, the other is
/// ignored and Windows authentication is used.
/// </summary>
public sealed class BizTalkSqlOptions
{
    public const string SectionName = "BizTalk:Sql";

    /// <summary>
    /// SQL login username. Leave empty for Windows Integrated Authentication.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// SQL login password. Leave empty for Windows Integrated Authentication.
    /// </summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Returns <c>true</c> when explicit SQL credentials are configured instead of Windows Integrated Authentication.
    /// </summary>
    public bool HasCredentials => !string.IsNullOrWhiteSpace(UserId) && !string.IsNullOrWhiteSpace(Password);
}
