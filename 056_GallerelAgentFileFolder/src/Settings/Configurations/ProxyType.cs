namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Defines the available proxy options for connecting to external resources.
/// </summary>
public enum ProxyType
{
	/// <summary>
	/// No proxy will be used for the connection.
	/// </summary>
	None,

	/// <summary>SOCKS version 4 proxy.</summary>
	Socks4,

	/// <summary>SOCKS version 5 proxy.</summary>
	Socks5,

	/// <summary>HTTP or HTTPS proxy.</summary>
	Http
}
