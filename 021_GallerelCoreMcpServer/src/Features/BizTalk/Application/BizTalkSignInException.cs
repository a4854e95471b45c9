/*
 * Turns a refused SQL Server sign-in into an exception that names the BizTalk database and the
 * Windows account the process runs under. OpenAsync wraps SqlConnection.OpenAsync and uses
 * IsSignInFailure to recognise a refusal by its error number. It then rethrows through For, using
 * the account from CurrentAccount and keeping the original SqlException as the inner exception.
 */
using System.Runtime.Versioning;
using System.Security.Principal;
using Microsoft.Data.SqlClient;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application
{
    /// <summary>
    /// Says plainly that the Windows account behind the MCP Endpoint could not sign in to a BizTalk
    /// database.
    ///
    /// The BizTalk tools connect with Windows authentication only, so the MCP Endpoint's own Windows
    /// account is what must be granted read access to the database, before they are asked again.
    /// Without this, a refused sign-in reaches the caller as SQL Server's generic connection error:
    /// nothing names the account that was refused or the database it was refused on.
    /// </summary>
    public sealed class BizTalkSignInException : InvalidOperationException
    {
        // The SQL Server error numbers that mean a sign-in was refused.
        private static readonly HashSet<int> SignInErrorNumbers = new() { 18456, 18452 };

        /// <summary>
        /// The constructor is private, so instances come only from For, with its fixed wording.
        /// </summary>
        private BizTalkSignInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Whether the error is SQL Server refusing the sign-in, as opposed to the request being
        /// malformed, the object being missing, or the connection not being possible at all.
        /// </summary>
        public static bool IsSignInFailure(SqlException exception) =>
            IsSignInFailure(exception.Errors.Cast<SqlError>().Select(error => error.Number).Append(exception.Number));

        /// <summary>
        /// Returns true as soon as any number is in the set, and false for an empty sequence; the
        /// SqlException overload feeds in every entry of Errors plus the exception's own Number.
        /// </summary>
        public static bool IsSignInFailure(IEnumerable<int> sqlErrorNumbers) =>
            sqlErrorNumbers.Any(SignInErrorNumbers.Contains);

        /// <summary>
        /// Names the account and the database, and what has to change.
        /// </summary>
        public static BizTalkSignInException For(
            string databaseKind,
            string databaseName,
            string account,
            Exception innerException) =>
            new($"The MCP Endpoint's Windows account '{account}' could not sign in to the BizTalk {databaseKind} database '{databaseName}'. " +
                $"The BizTalk tools connect with Windows authentication only: give that account read access to the database, then ask again. Retrying without that change does not help.",
                innerException);

        /// <summary>
        /// Opens the connection, naming the sign-in refusal instead of letting it escape as
        /// SQL Server's generic connection error.
        /// </summary>
        public static async Task OpenAsync(SqlConnection connection, string databaseKind, string databaseName, CancellationToken ct)
        {
            try
            {
                await connection.OpenAsync(ct);
            }
            catch (SqlException error) when (IsSignInFailure(error))
            {
                // Because of the when filter, a SqlException that is not a sign-in refusal, and
                // any exception of another type, propagates unchanged.
                throw For(databaseKind, databaseName, CurrentAccount(), error);
            }
        }

        /// <summary>
        /// The account a BizTalk database would have to grant: the MCP Endpoint's own Windows
        /// identity, because that is what Windows authentication signs the connection in with.
        /// </summary>
        public static string CurrentAccount()
        {
            if (!OperatingSystem.IsWindows())
            {
                return Environment.UserDomainName + "\\" + Environment.UserName;
            }

            return WindowsAccount();
        }

        /// <summary>
        /// The platform attribute, together with the IsWindows check in the caller, puts the
        /// Windows-only WindowsIdentity call behind a guard that the platform analyzer recognises;
        /// the using statement disposes the identity once its name has been read.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string WindowsAccount()
        {
            using var identity = WindowsIdentity.GetCurrent();
            return identity.Name;
        }
    }
}
