// Stands in for Microsoft.Web.Administration's site types (Site, Application, VirtualDirectory, Binding and their collections).
using System.Net;

namespace Microsoft.Web.Administration;

public sealed class Site : ConfigurationElement
{
	public string Name { get; set; } = "";
	public long Id { get; set; }
	public ApplicationCollection Applications { get; } = new();
	public BindingCollection Bindings { get; } = new();
	/// <summary>
	/// State always throws here, whereas the real property reports whether the site is started or
	/// stopped.
	/// </summary>
	public ObjectState State => throw ServerManager.NotSupported();
}

public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
{
	/// <summary>
	/// Looking up a site by name throws here, as do the lookups and Add methods of the collections
	/// below, where the real ones return or create elements.
	/// </summary>
	public Site this[string name] => throw ServerManager.NotSupported();
}

public sealed class Application : ConfigurationElement
{
	public string Path { get; set; } = "";
	public string ApplicationPoolName { get; set; } = "";
	public string EnabledProtocols { get; set; } = "";
	public VirtualDirectoryCollection VirtualDirectories { get; } = new();
}

public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
{
	public Application this[string path] => throw ServerManager.NotSupported();

	public Application Add(string path, string physicalPath) => throw ServerManager.NotSupported();
}

public sealed class VirtualDirectory : ConfigurationElement
{
	public string Path { get; set; } = "";
	public string PhysicalPath { get; set; } = "";
}

public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
{
	public VirtualDirectory Add(string path, string physicalPath) => throw ServerManager.NotSupported();
}

public sealed class Binding : ConfigurationElement
{
	public string Protocol { get; set; } = "";
	public string Host { get; set; } = "";
	public IPEndPoint? EndPoint { get; set; }
	public string BindingInformation { get; set; } = "";
}

public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding>
{
}
