/*
 * Holds an account's display name, id, user name and environments, plus the settings service. Here
 * UseTokenAuthentication is a string, unlike the boolean in BoomiMonitoring.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class BoomiIntegrationViewModel
{
    public string DisplayName { get; set; }

    public string AccountId { get; set; }

    public string UserName { get; set; }

    public string UseTokenAuthentication { get; set; }

    public List<BoomiEnvironment> Environments { get; set; }

    public ISettingsService<SettingsModel> SettingsService { get; set; }
}
