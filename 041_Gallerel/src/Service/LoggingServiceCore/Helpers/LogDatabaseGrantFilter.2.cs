using Microsoft.Data.SqlClient;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Decides which SQL logins LoggingService must NOT grant access to Log databases it provisions.
/// </summary>
public static class LogDatabaseGrantFilter
{
    /// <summary>
    /// Literal SQL login name of the SQL Server system administrator login.
    /// </summary>
    public const string SystemAdministratorLogin = "sa";

    /// <summary>
    /// Whether a grant must NOT be made to a serviceUser: LoggingService itself,
    /// System Administrator (sa), or the SQL login configured to create Log databases.
    /// </summary>
    /// <param name="serviceUser">The login name that would be granted access.</param>
    /// <param name="currentDomainUser">The account LoggingService runs as.</param>
    /// <param name="creatingConnectionString">The connection string resolved for creating Log databases.</param>
    public static bool ShouldSkip(string serviceUser, string currentDomainUser, string creatingConnectionString)
    {
        // The name is trimmed once here; IsSame trims the other side, so "  SA " still matches sa.
        string trimmedServiceUser = serviceUser.Trim();

        // Matching ignores case, so "Sa" or "SA" also counts as the system administrator login.
        return IsSame(trimmedServiceUser, currentDomainUser)
            || IsSame(trimmedServiceUser, SystemAdministratorLogin)
            || IsSame(trimmedServiceUser, GetCreatingSqlLogin(creatingConnectionString));
    }

    /// <summary>
    /// The SQL login used by a connection string: <c>User ID</c> when SQL authentication is used.
    /// <see langword="null"/> when Integrated Security is used or when the connection string cannot be parsed.
    /// </summary>
    /// <param name="connectionString">A SQL Server ADO.NET connection string.</param>
    public static string? GetCreatingSqlLogin(string? connectionString)
    {
        // Null, empty or whitespace means no creating SQL login is known, so no login is excluded
        // for it.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return null;
        }

        SqlConnectionStringBuilder builder;
        try
        {
            // The builder throws ArgumentException on a malformed string or unknown keyword; that
            // is treated as "no login" rather than failing the grant decision.
            builder = new SqlConnectionStringBuilder(connectionString);
        }
        catch (ArgumentException)
        {
            return null;
        }

        // With Integrated Security the User ID is ignored by SQL Server, so it is not reported as
        // the creating login.
        return !builder.IntegratedSecurity && !string.IsNullOrWhiteSpace(builder.UserID)
            ? builder.UserID
            : null;
    }

    private static bool IsSame(string name, string? principal)
    {
        // A null or blank principal never matches, so an unknown current user or creating login
        // excludes nothing.
        return !string.IsNullOrWhiteSpace(principal)
            && string.Equals(name, principal.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
