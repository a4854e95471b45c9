/*
 * Expression kinds for the older schema: RegEx, RegExMatches, XPath, JsonPath.
 */
namespace Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public enum ExpressionType16
	{
		RegEx,
		RegExMatches,
		XPath,
		JsonPath
	}
}
