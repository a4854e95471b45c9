/*
 * One logging exclude filter of the settings (LogSettings.LoggingExcludeFilters and
 * ResourceGroupSettings.LoggingExcludeFilters): a RegEx pattern matched against a workflow's names by
 * LoggingExcludeFilterMatcher; its Description names it in logs and in the excluded run's message.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings;

public class LoggingExcludeFilter
{
    public bool Enabled { get; set; } = true;

    public string Filter { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}
