namespace Gallerel.Libraries.Common.Sql.DAL;

/// <summary>
/// Class SysdacInstance.
/// </summary>
internal class SysdacInstance
{
	/// <summary>
	/// Gets or sets the type_name.
	/// </summary>
	/// <value>The type_name.</value>
	public string? type_name { get; set; }
	/// <summary>
	/// Gets or sets the instance_id.
	/// </summary>
	/// <value>The instance_id.</value>
	public Guid instance_id { get; set; }
	/// <summary>
	/// Gets or sets the name of the instance.
	/// </summary>
	/// <value>The name of the instance.</value>
	public string? instance_name { get; set; }
	/// <summary>
	/// Gets or sets the type_version.
	/// </summary>
	/// <value>The type_version.</value>
	public string? type_version { get; set; }
	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	/// <value>The description.</value>
	public string? description { get; set; }
	/// <summary>
	/// Gets or sets the type_stream.
	/// </summary>
	/// <value>The type_stream.</value>
	public byte[]? type_stream { get; set; }
}
