/*
 * Takes two consecutive ids from lastId: the source gets lastId and the target gets lastId plus
 * one.
 */
namespace Gallerel.WebClientCore.Models;

public class SourceTarget
{
   public SourceTarget(long lastId)
   {
      this.SourceUUID = lastId++;
      this.TargetUUID = lastId++;
   }

   public long SourceUUID { get; set; }
   public long TargetUUID { get; set; }
}
