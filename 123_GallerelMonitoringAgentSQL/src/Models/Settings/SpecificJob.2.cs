/*
 * Settings for one monitored job, with timing inherited from TimeDuration. A new instance is
 * marked IsNew and allows zero failures unless these values are configured.
 */
using System;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
  public class SpecificJob : TimeDuration
  {
    public SpecificJob()
    {
      IsNew = true;

      NumberOfAllowedFails = 0;
    }

    public bool IsNew { get; set; }

    public int ApplicationId { get; set; }

    public int NumberOfAllowedFails { get; set; }

    public string JobName { get; set; }

    public string SQLDescription { get; set; }

    public string Description { get; set; }

    public bool ExpectedState { get; set; }
  }
}
