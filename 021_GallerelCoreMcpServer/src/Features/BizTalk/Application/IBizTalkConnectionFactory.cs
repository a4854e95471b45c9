namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Factory that materialises SQL Server connection strings for one BizTalk environment.
/// </summary>
/// <remarks>
/// Both connection strings use Windows integrated security (Kerberos) — SQL Server username/password
/// authentication is not supported.
/// </remarks>
public interface IBizTalkConnectionFactory
{
    /// <summary>
    /// Returns an ADO.NET connection string for the environment's BizTalk database.
    /// </summary>
    string CreateConnectionString(BizTalkEnvironmentRecord environment);

    /// <summary>
    /// Returns an ADO.NET connection string scoped to the environment's BizTalk Tracking (DTA) database.
    /// </summary>
    string CreateDtaConnectionString(BizTalkEnvironmentRecord environment);
}
