/*
 * Filter text used in exclusion lists; new entries start enabled.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class ExcludeFilter
{
    public string Filter { get; set; }
    public bool Enabled { get; set; } = true;
}
