/*
 * Bundles an atom, an environment and the settings service for an atom details view.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class AtomDetailsViewModel
{
    public Atom Atom { get; set; }

    public BoomiEnvironment Environment { get; set; }

    public ISettingsService<SettingsModel> SettingsService { get; set; }
}
