namespace Gallerel.Libraries.Model.Config;

using Interfaces;
using Types;

public class SystemParameter : Parameter
{
	/// <summary>
	/// Gets or sets the system parameter id.
	/// </summary>
	public int? SystemParameterId { get; set; }

	/// <summary>
	/// Gets item id.
	/// </summary>
	/// <returns>The item ID.</returns>
	public override int? GetItemId()
	{
		// Config identity is SystemParameterId, which is null on a new instance.
		return this.SystemParameterId;
	}

	public override ConfigItemTypes GetConfigItemType()
	{
		return ConfigItemTypes.SystemParameter;
	}
}
