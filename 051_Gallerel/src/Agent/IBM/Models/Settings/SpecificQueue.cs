/*
 * A QuotaTimeLimit for one queue, identified by an optional name and description.
 */
namespace Gallerel.Agent.IBM.Models.Settings;

public class SpecificQueue : QuotaTimeLimit
{
    public string? Name { get; set; }
    public string? Description { get; set; }
}
