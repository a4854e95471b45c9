/*
 * Groups the history rows of one job run. The row with StepId 0 is the run's outcome and rows with
 * a positive StepId are its steps, both taken from the stored sequence on each read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.ViewModels;

public class JobHistoryGroupViewModel
{
    [JsonPropertyName("groupNumber")]
    public int GroupNumber { get; set; }

    /// <summary>
    /// Single throws unless exactly one row has StepId 0, so each group must hold exactly one
    /// outcome row.
    /// </summary>
    [JsonPropertyName("outcome")]
    public JobHistoryViewModel Outcome => JobHistory.Single(j => j.StepId == 0);

    [JsonPropertyName("steps")]
    public List<JobHistoryViewModel> Steps => JobHistory.Where(j => j.StepId > 0).ToList();

    [JsonIgnore]
    private IEnumerable<JobHistoryViewModel> JobHistory { get; set; }

    /// <summary>
    /// Constructor:
    /// </summary>
    /// <param name="jobHistory"></param>
    /// <param name="groupNumber"></param>
    public JobHistoryGroupViewModel(IEnumerable<JobHistoryViewModel> jobHistory, int groupNumber)
	{
        JobHistory = jobHistory;
        GroupNumber = groupNumber;
    }
}
