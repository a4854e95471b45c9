namespace Gallerel.Agent.FileFolder.Exceptions;

/// <summary>
/// Defines the SMB authentication technique used for accessing UNC file shares.
/// Impersonation is the preferred approach when Kerberos-style authentication
/// is available and allowed by the remote file server configuration.
/// </summary>
public enum SmbAuthenticationMode
{
	/// <summary>
	/// Use Windows impersonation to run file operations as the configured service user.
	/// </summary>
	Impersonation,

	/// <summary>
	/// Use explicit <see cref="System.Net.NetworkCredential"/> values for SMB authentication.
	/// </summary>
	NetworkCredential
}
