/*
 * The two Logic Apps kinds, stored as 0 and 1.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public enum LogicAppsType
{
	Consumption = 0,
	Standard = 1
}
