/*
 * Pairs a list of execution records with the settings service, so views that render them can reach
 * SettingsModel values.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel;

public class ExcutionRecordsViewModel
{
    public ISettingsService<SettingsModel> SettingsService { get; set; }

    public List<ExecutionRecord> ExecutionRecords { get; set; }
}
