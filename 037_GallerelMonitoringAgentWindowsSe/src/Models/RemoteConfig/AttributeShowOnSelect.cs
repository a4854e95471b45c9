/*
 * An IAttribute holding an ngShow comparison string and a required flag, which is set true on
 * construction.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.RemoteConfig;

using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

public class AttributeShowOnSelect : IAttribute
{
	public AttributeShowOnSelect(string select, string selectValue)
	{
		// Both values are inserted unquoted: select "Mode" and selectValue "2" give "$data.Mode ==
		// 2".
		ngShow = "$data." + select + " == " + selectValue;
		required = true;
	}

	public string ngShow { get; set; }

	public bool required { get; set; }
}
