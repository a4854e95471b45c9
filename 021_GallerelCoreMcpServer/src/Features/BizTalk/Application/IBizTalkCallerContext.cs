namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Provides the caller identity used for ADO.NET Kerberos impersonation.</summary>
/// <remarks>
/// BizTalk databases (BAM, Tracking, MessageBox) must use Windows integrated security because
/// Kerberos authentication is required. The MCP server sets this value from the authenticated
/// HTTP request's Windows identity before invoking any BizTalk repository method, so that a
/// SQL connection can be opened under the caller's identity.
/// </remarks>
public interface IBizTalkCallerContext
{
    /// <summary>The Windows domain account name for the current request, e.g. <c>DOMAIN\user</c>.</summary>
    string DomainUserName { get; }
}
