using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Link row between a stylesheet and a message type. GetItemId returns the row's own id, not either
/// foreign id.
/// </summary>
public class StylesheetsInMessageTypes : ConfigCreatedChangedItem
{
	/// <summary>
	/// Gets or sets the id.
	/// </summary>
	public int? StylesheetsInMessageTypesId { get; set; }

	/// <summary>
	/// Gets or sets the stylesheet id.
	/// </summary>
	public int? StylesheetId { get; set; }

	/// <summary>
	/// Gets or sets the message type id.
	/// </summary>
	public int? MessageTypeId { get; set; }

	/// <summary>
	/// Gets or sets the message type name.
	/// </summary>
	public string MessageTypeName { get; set; }

	/// <summary>
	/// Returns the item type.
	/// </summary>
	public override ConfigItemTypes GetConfigItemType()
	{
		return ConfigItemTypes.StylesheetsInMessageTypes;
	}

	/// <summary>
	/// Returns item ID.
	/// </summary>
	public override int? GetItemId()
	{
		return this.StylesheetsInMessageTypesId;
	}
}
