/*
 * Settings for a connection's global size check, with an Enabled flag and per-database overrides
 * that start as an empty list.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SizeCheck : SizeBase
  {
    public SizeCheck()
    {
      SpecificSizeChecks = new List<SpecificSizeCheck>();
    }

    public bool Enabled { get; set; }

    public List<SpecificSizeCheck> SpecificSizeChecks { get; set; }
  }
}
