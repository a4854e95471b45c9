using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v5;

/// <summary>
/// A Settings.
/// </summary>
public class Settings
{
	/// <summary>
	/// Gets or sets the CurrentUser.
	/// </summary>
	public Config.User CurrentUser { get; set; }

	/// <summary>
	/// Gets or sets the UserPermissions.
	/// </summary>
	public List<Config.Permission> UserPermissions { get; set; }

	/// <summary>
	/// Gets or sets the CustomerName for the Gallerel installation (License).
	/// </summary>
	public string CustomerName { get; set; }

	/// <summary>
	/// Gets or sets the Environment for the Gallerel Installation.
	/// </summary>
	public string Environment { get; set; }

	/// <summary>
	/// The Environment color, default darkred.
	/// </summary>
	public string EnvironmentColor { get; set; }
}
