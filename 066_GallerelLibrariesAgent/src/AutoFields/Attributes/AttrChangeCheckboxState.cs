/*
 * Builds an ngChange expression that copies one data property into another. For source A and
 * target B it yields "$data.B=$data.A".
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes;

public class AttrChangeCheckboxState : IAttribute
{
	public AttrChangeCheckboxState(string sourceProperty, string targetProperty)
	{
		this.NgChange = "$data." + targetProperty + "=$data." + sourceProperty;
	}

	[JsonPropertyName("ngChange")]
	public string NgChange { get; set; }
}
