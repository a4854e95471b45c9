/*
 * Gathers what a process details view shows: the process, folder path, atom, environment, schedule
 * and its status flag, execution records and settings. Failed and in-process executions each get
 * their own ExecutionsRecordsDetailsViewModel.
 */
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class ProcessDetailsViewModel
{
    /// <summary>
    /// Both sub-models are created up front, so callers can fill them without null checks.
    /// </summary>
    public ProcessDetailsViewModel()
    {
        FailedExecutionsViewModel = new ExecutionsRecordsDetailsViewModel();
        InProcessExecutionsViewModel = new ExecutionsRecordsDetailsViewModel();
    }

    public Process Process { get; set; }

    public string FolderFullPath { get; set; }

    public Atom Atom { get; set; }

    public BoomiEnvironment Environment { get; set; }

    public ProcessSchedule Schedule { get; set; }

    public bool ScheduleStatus { get; set; }

    /// <summary>
    /// The setter is internal, so only code in this assembly can assign it.
    /// </summary>
    public List<ExecutionRecord> ProcessExecutionsRecorde { get; internal set; }

    public ExecutionsRecordsDetailsViewModel FailedExecutionsViewModel { get; set; }

    public ExecutionsRecordsDetailsViewModel InProcessExecutionsViewModel { get; set; }

    public ISettingsService<SettingsModel> SettingsService { get; set; }
}
