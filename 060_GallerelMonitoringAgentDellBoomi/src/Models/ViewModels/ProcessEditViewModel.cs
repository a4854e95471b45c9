/*
 * Edit form state for a process's monitoring settings. It holds inherited time spans, trend
 * evaluation, retry counts and clear date-time options. The process, folder path, atom and
 * environment are included alongside for context.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class ProcessEditViewModel : TimeSpanThreshold
{
    public string Name { get; set; }

    public bool IsNew { get; set; }

    public Process Process { get; set; }

    public string FolderFullPath { get; set; }

    public Atom Atom { get; set; }

    public BoomiEnvironment Environment { get; set; }

    public bool EnabledTrendErrorEvaluation { get; set; }

    #region PurgelFailedDateTime

    public bool EnableClearDateTime { get; set; }

    public bool IgnoreFailedExecutions { get; set; }

    public string ClearDateTimeFormatted { get; set; }

    /// <summary>
    /// Non-nullable, unlike ClearDateTime in BoomiProcessSpecific, so an unset value reads as
    /// DateTimeOffset.MinValue.
    /// </summary>
    public System.DateTimeOffset ClearDateTime { get; set; }

    #endregion PurgelFailedDateTime

    public int NumberOfRetries { get; set; }

    public int TotalTimeForRetrying { get; set; }
}
