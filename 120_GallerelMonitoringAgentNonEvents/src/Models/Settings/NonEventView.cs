/*
 * Non-event view settings on top of the shared view fields: a clear date kept as text, monthly
 * intervals and the time configuration.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class NonEventView : BaseView
    {
        public NonEventView()
        {
            // Full interval evaluation is on unless the settings switch it off.
            this.FullIntervalEvaluationEnabled = true;
        }
       
        public string ClearDate { get; set; }

        /// <summary>
        /// Set true if Full Interval is to be evaluated
        /// </summary>
        public bool FullIntervalEvaluationEnabled { get; set; }

        public List<MonthlyInterval> MonthlyIntervals { get; set; }

        public NonEventTimeConfiguration TimeConfiguration { get; set; }
    }
}
