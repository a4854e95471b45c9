/*
 * Hides a field while a checkbox is truthy. Checkbox X gives ngHide "$data.X".
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeHideOnCheckbox : IAttribute
{
	public AttributeHideOnCheckbox(string checkbox)
	{
		this.NgHide = "$data." + checkbox;
	}

	[JsonPropertyName("ngHide")]
	public string NgHide { get; set; }
}
