using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// Job History Group ViewModel.
    /// 
    /// A single group of outcomes and steps.
    /// 
    /// </summary>
    public class JobHistoryGroupViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JobHistoryGroupViewModel"/> class.
        /// </summary>
        /// <param name="jobHistory">The job history.</param>
        /// <param name="groupNumber">The group number.</param>
        public JobHistoryGroupViewModel(IEnumerable<JobHistoryViewModel> jobHistory, int groupNumber)
        {
            // The sequence is kept without being copied; Outcome and Steps enumerate it again on
            // every read.
            this.JobHistory = jobHistory;
            this.GroupNumber = groupNumber;
        }

        /// <summary>
        /// Gets or sets the number of the group.
        /// </summary>
        /// <value>The group number.</value>
        [JsonProperty("groupNumber")]
        public int GroupNumber { get; set; }

        /// <summary>
        /// Gets the outcome.
        /// </summary>
        /// <value>The outcome.</value>
        [JsonProperty("outcome")]
        public JobHistoryViewModel Outcome
        {
            get
            {
                // Each group must hold exactly one step-0 entry, which is the job outcome. If it
                // holds none or more than one, Single throws during serialization.
                return this.JobHistory.Single(j => j.StepId == 0);
            }
        }

        /// <summary>
        /// Gets the steps.
        /// </summary>
        /// <value>The steps.</value>
        [JsonProperty("steps")]
        public List<JobHistoryViewModel> Steps
        {
            get
            {
                // Entries with a step id above zero are the steps, kept in their source order.
                // Negative ids are left out of both lists.
                return JobHistory.Where(j => j.StepId > 0).ToList();
            }
        }

        /// <summary>
        /// Gets or sets the job history.
        /// </summary>
        /// <value>The job history.</value>
        [JsonIgnore]
        private IEnumerable<JobHistoryViewModel> JobHistory { get; set; }
    }
}
