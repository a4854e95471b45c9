using Gallerel.Agent.FileFolder.Exceptions;

namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Translates Windows logon and share access failures into actionable guidance.
/// </summary>
internal static class SmbAuthenticationErrorText
{
    /// <summary>
    /// Windows system error codes as surfaced by the native logon and share calls; the mapping in
    /// DescribeCause depends on these exact values.
    /// </summary>
    private const int ErrorAccessDenied = 5;
    private const int ErrorBadNetPath = 53;
    private const int ErrorBadNetName = 67;
    private const int ErrorInvalidPassword = 86;
    private const int ErrorSessionCredentialConflict = 1219;
    private const int ErrorLogonFailure = 1326;
    private const int ErrorAccountRestriction = 1327;
    private const int ErrorPasswordExpired = 1330;
    private const int ErrorAccountDisabled = 1331;
    private const int ErrorLogonTypeNotGranted = 1385;
    private const int ErrorPasswordMustChange = 1907;
    private const int ErrorAccountLockedOut = 1909;

    /// <summary>
    /// Builds the error text for a logon failure, naming the authentication mode and the cause, and quoting the account.
    /// </summary>
    public static string Describe(SmbAuthenticationMode mode, string account, int nativeErrorCode, string osMessage)
    {
        var modeText = DescribeMode(mode);
        var causeText = DescribeCause(mode, nativeErrorCode, osMessage);

        // The CRLF separates the summary from the cause so operators see the guidance on its own
        // line.
        return $"Could not login using {modeText} as '{FormatAccount(account)}'.\r\n{causeText}";
    }

    /// <summary>
    /// Quotes the account for error text, flagging an empty configuration with a clear placeholder.
    /// </summary>
    public static string FormatAccount(string account)
    {
        // Whitespace-only accounts count as unconfigured, so blank quotes never appear in the
        // message.
        return string.IsNullOrWhiteSpace(account) ? "(no account configured)" : account;
    }

    /// <summary>
    /// Finds a structured SMB authentication failure anywhere in the exception chain, so its native code and mode survive.
    /// </summary>
    /// <returns>The structured failure; otherwise null.</returns>
    public static SmbAuthenticationException? Find(Exception exception)
    {
        // The walk stops at the first match, so the outermost SMB authentication failure wins when
        // several are nested.
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is SmbAuthenticationException authenticationException)
            {
                return authenticationException;
            }
        }

        return null;
    }

    /// <summary>
    /// Describes a failure anywhere in its exception chain by preferring a structured SMB authentication failure.
    /// </summary>
    /// <returns>The most useful message to show for the failure.</returns>
    public static string DescribeFailure(Exception exception)
    {
        var authenticationException = Find(exception);
        if (authenticationException != null)
        {
            return authenticationException.Message;
        }

        // Without a structured failure, the first inner message is preferred as usually more
        // specific than the wrapper; deeper inner exceptions are ignored.
        return exception.InnerException?.Message ?? exception.Message;
    }

    private static string DescribeMode(SmbAuthenticationMode mode)
    {
        // Every mode other than Impersonation is reported as network credentials.
        return mode == SmbAuthenticationMode.Impersonation ? "impersonation" : "network credentials";
    }

    private static string DescribeCause(SmbAuthenticationMode mode, int nativeErrorCode, string osMessage)
    {
        // Switch arms are tried in order, so the guarded impersonation arm for 1385 must stay
        // above the unguarded one or it would never match.
        return nativeErrorCode switch
        {
            ErrorLogonTypeNotGranted when mode == SmbAuthenticationMode.Impersonation =>
                "The account is not granted the 'Log on locally' user right on the server where this agent runs. Grant 'Allow log on locally' on the agent server and check that the account is not listed under 'Deny log on locally', or turn off impersonation and use network credentials instead.",
            ErrorLogonTypeNotGranted =>
                "The account is not allowed to access the file server over the network. Grant the 'Access this computer from the network' user right on the file server and check the matching 'Deny' entry.",
            ErrorInvalidPassword or ErrorLogonFailure =>
                "The user name or password is incorrect. Verify the account and password in the configuration.",
            ErrorAccountDisabled =>
                "The account is disabled. Enable it, or configure a different account.",
            ErrorAccountLockedOut =>
                "The account is locked out. Unlock it, then verify the configured password so it does not lock again.",
            ErrorPasswordExpired or ErrorPasswordMustChange =>
                "The account password has expired. Set a new password and update it in the configuration.",
            ErrorAccountRestriction =>
                "The account is restricted from logging on. Common causes are a blank password, logon-hour restrictions, or a workstation restriction that excludes this server.",
            ErrorAccessDenied =>
                "Access was denied. The account authenticated but is not permitted to reach the share.",
            ErrorBadNetPath or ErrorBadNetName =>
                "The network path could not be reached. Verify the server name and share name, and that the share exists.",
            ErrorSessionCredentialConflict =>
                "Windows already holds a connection to this server under a different account. Disconnect the existing connection, or use the same account for every configuration pointing at this server.",
            _ => osMessage
        };
    }
}
