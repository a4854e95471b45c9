/*
 * Gives a source and a target two consecutive ids.
 */
namespace Gallerel.WebClientCore.Models;

public class SourceTarget
{
    public SourceTarget(long lastId)
    {
        // The postfix increments work on a copy: lastId 10 gives source 10 and target 11, and the
        // caller's variable stays 10.
        this.SourceUUID = lastId++;
        this.TargetUUID = lastId++;
    }

    public long SourceUUID { get; set; }
    public long TargetUUID { get; set; }
}
