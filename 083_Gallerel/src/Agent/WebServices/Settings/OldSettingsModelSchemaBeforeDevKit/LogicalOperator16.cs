/*
 * Logical operators for the older settings schema: AND or OR.
 */
namespace Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit
{
	public enum LogicalOperator16
	{
		AND,
		OR
	}
}
