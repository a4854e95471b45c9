/*
 * A per-database size check override built on SizeBase, naming its database and marked IsNew when
 * created.
 */
using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SpecificSizeCheck : SizeBase
  {
    public SpecificSizeCheck()
    {
      IsNew = true;
    }

    public string DatabaseName { get; set; }

    public string Description { get; set; }

    public bool IsNew { get; set; }
  }
}
