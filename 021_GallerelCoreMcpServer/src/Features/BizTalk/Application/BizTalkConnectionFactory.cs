/*
 * Builds SQL Server connection strings for a BizTalk environment, one for its management database
 * and one for its DTA database. Both public methods reject a null environment and hand off to a
 * single builder. The builder always requires encryption with certificate validation and tags the
 * connection with a separate application name. Credentials come from the bound options: a SQL
 * login when user and password are both set, otherwise Windows integrated authentication.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

public sealed class BizTalkConnectionFactory : IBizTalkConnectionFactory
{
    /// <summary>
    /// The two names let management and DTA sessions be told apart on the server, for example in
    /// session listings.
    /// </summary>
    private const string ApplicationName    = "Gallerel.Core.McpServer.BizTalk";
    private const string DtaApplicationName = "Gallerel.Core.McpServer.BizTalk.DTA";
    private readonly BizTalkSqlOptions _options;

    public BizTalkConnectionFactory(IOptions<BizTalkSqlOptions> options)
    {
        _options = options.Value;
    }

    public string CreateConnectionString(BizTalkEnvironmentRecord environment)
    {
        ArgumentNullException.ThrowIfNull(environment);
        return BuildConnectionString(environment.MgmtServerName, environment.MgmtDatabaseName, ApplicationName);
    }

    public string CreateDtaConnectionString(BizTalkEnvironmentRecord environment)
    {
        ArgumentNullException.ThrowIfNull(environment);
        return BuildConnectionString(environment.DTAServerName, environment.DTADatabaseName, DtaApplicationName);
    }

    private string BuildConnectionString(string dataSource, string initialCatalog, string applicationName)
    {
        var builder = new SqlConnectionStringBuilder
        {
            DataSource             = dataSource,
            InitialCatalog         = initialCatalog,
            Encrypt                = SqlConnectionEncryptOption.Mandatory,
            TrustServerCertificate = false,
            ApplicationName        = applicationName
        };

        // If only one of user or password is set, HasCredentials is false, integrated security is
        // used, and the partial value is ignored.
        if (_options.HasCredentials)
        {
            builder.UserID   = _options.UserId;
            builder.Password = _options.Password;
        }
        else
        {
            builder.IntegratedSecurity = true;
        }

        return builder.ConnectionString;
    }
}
