/*
 * Bundles one environment, a list of atoms and the settings service for an environment details
 * view.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class EnvironmentDetailsViewModel
{
    public BoomiEnvironment Environment { get; set; }

    public List<Atom> Atoms { get; set; }

    public ISettingsService<SettingsModel> SettingsService { get; set; }
}
