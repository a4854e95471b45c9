/*
 * Holds the suffix that marks a resource name as failed runs.
 */
namespace Gallerel.Agent.AzureLogicApps.Models;

public static class AzureLogicAppResourceNames
{
    public const string APPEND_FOR_LOGICAPPFAILEDRUNS = " - [Failed Runs]";
}
