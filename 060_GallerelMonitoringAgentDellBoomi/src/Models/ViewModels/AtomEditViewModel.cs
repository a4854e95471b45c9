/*
 * Holds edit form values for an atom; purge days and restart minutes are kept as strings.
 */
namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

public class AtomEditViewModel
{
    public string AtomName { get; set; }

    public string PurgeHistoryDays { get; set; }

    public bool PurgeImmediate { get; set; }

    public string ForceRestartTime { get; set; }
}
