/*
 * Carries pipeline run rows plus a look-back note; Runs stays null until assigned within this
 * assembly.
 */
using System.Collections.Generic;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;

namespace Gallerel.Agent.Azure
{
    public class PipelineFailedRunsViewModel : BaseViewModel
    {
        public List<PipelineRunsViewModel> Runs { get; internal set; }
        public string LookBackInTimeNote { get; set; }
    }
}
