/*
 * Supplies, through IValues, the display labels for the evaluation-type codes. It holds the full
 * set plus two subsets, and keys keep the same label in every dictionary.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers
{
    public class StaticValues : IValues
    {
        /// <summary>
        /// Codes 0 to 3, covering none, fixed, percentage and whichever condition is met first.
        /// </summary>
        public Dictionary<int, string> EvaluationType = new Dictionary<int, string>
        {
            { 0, "No evaluation" },
            { 1, "Fixed threshold" },
            { 2, "Percentage-based" },
            { 3, "First condition met" }
        };

        /// <summary>
        /// Only the "none" and fixed-threshold options.
        /// </summary>
        public Dictionary<int, string> SimpleEvaluationType = new Dictionary<int, string>
        {
            { 0, "No evaluation" },
            { 1, "Fixed threshold" }
        };

        /// <summary>
        /// Only the "none" and percentage options; the key is 2, not 1, so it matches the full
        /// list.
        /// </summary>
        public Dictionary<int, string> SimpleEvaluationTypePercent = new Dictionary<int, string>
        {
            { 0, "No evaluation" },
            { 2, "Percentage-based" }
        };
    }
}
