/*
 * Sort direction: ascending is 0 and descending is 1.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public enum Order
{
	ASC = 0,
	DESC = 1
}
