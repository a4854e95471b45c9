/*
 * Adds optional start and end match rules to the shared log file settings.
 */
namespace Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit;

public class LogFileEvent : LogFileBase
{
    public RegexMatch? StartMatch { get; set; }
    public RegexMatch? EndMatch { get; set; }
}
