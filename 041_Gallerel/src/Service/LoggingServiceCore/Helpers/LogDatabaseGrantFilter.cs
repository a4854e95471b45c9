/*
 * Decides whether a service account is left out of the access grants on a new Log database. Its
 * trimmed name is compared, ignoring case, with the current domain user, the sa login and the SQL
 * login parsed from the creating connection string, and any match means skip.
 */
using Microsoft.Data.SqlClient;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Decides which principals the Logging Service skips when it grants access to a newly created Log database.
/// </summary>
public static class LogDatabaseGrantFilter
{
    /// <summary>
    /// Principal name for System Administrator.
    /// </summary>
    public const string SystemAdministratorLogin = "sa";

    /// <summary>
    /// Is the service account the current domain user, the System Administrator or the SQL login of the creating connection string?
    /// </summary>
    public static bool ShouldSkip(string serviceUser, string currentDomainUser, string creatingConnectionString)
    {
        // Only the candidate is trimmed here; IsSame trims each principal, so " SA " still matches
        // "sa".
        var candidate = serviceUser.Trim();

        // The comparisons short-circuit, so the connection string is parsed only when the first
        // two do not match.
        return IsSame(candidate, currentDomainUser)
            || IsSame(candidate, SystemAdministratorLogin)
            || IsSame(candidate, GetCreatingSqlLogin(creatingConnectionString));
    }

    /// <summary>
    /// The SQL login the creating connection string authenticates as, or <c>null</c> when it uses integrated
    /// security (see <see cref="ShouldSkip"/>).
    /// </summary>
    public static string? GetCreatingSqlLogin(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return null;
        }

        try
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            // A connection using integrated security has no SQL login of its own, so null is
            // returned and that comparison in ShouldSkip cannot match.
            return !builder.IntegratedSecurity && !string.IsNullOrWhiteSpace(builder.UserID)
                ? builder.UserID
                : null;
        }
        catch (ArgumentException)
        {
            // A connection string the builder rejects counts as having no SQL login, so ShouldSkip
            // still answers instead of throwing.
            return null;
        }
    }

    private static bool IsSame(string name, string? principal)
    {
        // A null or blank principal never matches, so an absent domain user or SQL login never
        // causes a skip.
        return !string.IsNullOrWhiteSpace(principal)
            && string.Equals(name, principal.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }
}
