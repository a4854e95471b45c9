/*
 * A single entity name listed in a broker's exclusion lists.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class ExcludeName
{
    public string Name { get; set; }
}
