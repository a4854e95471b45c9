/*
 * Shows a field only when both checkboxes are truthy. A and B give "$data.A && $data.B", followed
 * by two trailing spaces.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttributeShowOnCheckboxesAND : IAttribute
{
	public AttributeShowOnCheckboxesAND(string checkbox1, string checkbox2)
	{
		ngShow = $"$data.{checkbox1} && $data.{checkbox2}  ";
	}

	public string ngShow { get; set; }
}
