// Stands in for Microsoft.Web.Administration.ServerManager (IIS configuration, Windows with IIS only): every member that reaches IIS throws.
namespace Microsoft.Web.Administration;

public sealed class ServerManager : IDisposable
{
	/// <summary>
	/// The constructor always throws here, whereas the real one gives a manager of the local IIS
	/// configuration.
	/// </summary>
	public ServerManager() => throw NotSupported();

	public static ServerManager OpenRemote(string serverName) => throw NotSupported();

	public ApplicationPoolCollection ApplicationPools => throw NotSupported();

	public SiteCollection Sites => throw NotSupported();

	public void CommitChanges() => throw NotSupported();

	public Configuration GetWebConfiguration(string siteName) => throw NotSupported();

	public Configuration GetApplicationHostConfiguration() => throw NotSupported();

	public void Dispose()
	{ }

	internal static PlatformNotSupportedException NotSupported() => new("IIS administration needs Windows with IIS (Microsoft.Web.Administration).");
}
