// Stands in for Microsoft.Web.Administration's application-pool types (ApplicationPool, its collection, process model and enums).
namespace Microsoft.Web.Administration;

public sealed class ApplicationPool : ConfigurationElement
{
	public string Name { get; set; } = "";
	public string ManagedRuntimeVersion { get; set; } = "";
	public bool Enable32BitAppOnWin64 { get; set; }
	public ManagedPipelineMode ManagedPipelineMode { get; set; }
	public StartMode StartMode { get; set; }
	public ApplicationPoolProcessModel ProcessModel { get; } = new();

	/// <summary>
	/// State, Start and Stop always throw PlatformNotSupportedException here; the real members read
	/// or change the running pool through IIS.
	/// </summary>
	public ObjectState State => throw ServerManager.NotSupported();

	public void Start() => throw ServerManager.NotSupported();

	public void Stop() => throw ServerManager.NotSupported();
}

public sealed class ApplicationPoolProcessModel : ConfigurationElement
{
	public ProcessModelIdentityType IdentityType { get; set; }
	public string UserName { get; set; } = "";
	public string Password { get; set; } = "";
}

public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
{
	public ApplicationPool this[string name] => throw ServerManager.NotSupported();

	public ApplicationPool Add(string name) => throw ServerManager.NotSupported();
}

public enum ManagedPipelineMode
{
	Integrated = 0,
	Classic = 1
}

public enum StartMode
{
	AlwaysRunning = 1
}

public enum ProcessModelIdentityType
{
	SpecificUser = 3
}

public enum ObjectState
{
	Starting,
	Started,
	Stopping,
	Stopped,
	Unknown
}
