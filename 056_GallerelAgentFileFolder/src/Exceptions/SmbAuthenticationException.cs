using Gallerel.Agent.FileFolder.Helpers;

namespace Gallerel.Agent.FileFolder.Exceptions;

/// <summary>
/// Represents an SMB authentication, credential, or remote logon failure with SMB context attached.
/// </summary>
public sealed class SmbAuthenticationException : InvalidOperationException
{
    private SmbAuthenticationException(
        string message,
        SmbAuthenticationMode mode,
        string account,
        int nativeErrorCode,
        Exception innerException)
        : base(message, innerException)
    {
        Mode = mode;
        Account = account;
        NativeErrorCode = nativeErrorCode;
    }

    /// <summary>Gets the authentication model used for the failed SMB operation.</summary>
    public SmbAuthenticationMode Mode { get; }

    /// <summary>Gets the authentication account or logon context, when known.</summary>
    public string Account { get; }

    /// <summary>Gets the native Win32 error code returned by the SMB operation.</summary>
    public int NativeErrorCode { get; }

    /// <summary>Translates a Win32 error into an SMB authentication exception with customer-facing context.</summary>
    public static SmbAuthenticationException FromWin32Error(
        SmbAuthenticationMode mode,
        string account,
        int nativeErrorCode)
    {
        var innerException = new System.ComponentModel.Win32Exception(nativeErrorCode);
        var message = SmbAuthenticationErrorText.Describe(
            mode,
            account,
            nativeErrorCode,
            innerException.Message);

        return new SmbAuthenticationException(
            message,
            mode,
            SmbAuthenticationErrorText.FormatAccount(account),
            nativeErrorCode,
            innerException);
    }
}
