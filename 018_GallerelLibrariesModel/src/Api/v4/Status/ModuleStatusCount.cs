using int32 = System.Int32;

namespace Gallerel.Libraries.Model.Api.v4.Status;

/// <summary>
/// A status to count indicator for a specific module in Gallerel such as: dashboard, shuttle.
/// </summary>
public class ModuleStatusCount
{
	/// <summary>
	/// Total number of parts with status INFORMATION.
	/// </summary>
	public int32 Information { get; set; }

	/// <summary>
	/// Total number of parts with status WARNING.
	/// </summary>
	public int32 Warning { get; set; }

	/// <summary>
	/// Total number of parts with status ERROR.
	/// </summary>
	public int32 Error { get; set; }

	/// <summary>
	/// Total number of parts with status CRITICAL.
	/// </summary>
	public int32 Critical { get; set; }
}
