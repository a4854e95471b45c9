/*
 * Carries a job's general details; dates are held both as DateTime and as preformatted text, and
 * nothing here keeps the two in step.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SqlJobGeneralViewModel
    {
        public string JobCategory { get; set; }
        public string JobDescription { get; set; }
        public string Owner { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string FormattedCreated { get; set; }
        public string FormattedModified { get; set; }
    }
}
