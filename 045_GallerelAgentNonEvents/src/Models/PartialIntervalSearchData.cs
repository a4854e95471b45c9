/*
 * Start and end of an interval plus an outside-interval flag, all settable only inside this
 * assembly.
 */
namespace Gallerel.Agent.NonEvents.Models;

public class PartialIntervalSearchData
{
    public DateTime StartInterval { get; internal set; }
    public DateTime EndInterval { get; internal set; }
    public bool OutSideInterval { get; internal set; }
}
