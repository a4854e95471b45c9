using System.Collections.Generic;
using Gallerel.Agent.Azure.Models.DataFactory;

namespace Gallerel.Agent.Azure.Models.ViewModels.DataFactory.Pipeline
{
    /// <summary>
    /// Class ThresholdsViewModel.
    /// Implements the <see cref="Gallerel.Agent.Azure.Models.DataFactory.SpecificDataFactoryConfiguration" />
    /// </summary>
    /// <seealso cref="Gallerel.Agent.Azure.Models.DataFactory.SpecificDataFactoryConfiguration" />
    public class ThresholdsViewModel : SpecificDataFactoryConfiguration
    {
        /// <summary>
        /// Gets the clear date time.
        /// </summary>
        public string ClearDateTime 
        { 
            get 
            { 
                // Returns null rather than an empty string when no clear time is set, so views can
                // test for absence.
                if (!this.ClearDateTimeUTC.HasValue)
                    return null;

                // The "u" format adds "Z" without converting, so ClearDateTimeUTC must already
                // hold a UTC value.
                return this.ClearDateTimeUTC.Value.ToString("u");
            } 
        }

        /// <summary>
        /// Gets the clear date time utc title.
        /// </summary>
        public string ClearDateTimeUTCTitle 
        { get 
            { 
                // Returns null when there is no clear time, matching ClearDateTime so both render
                // or neither does.
                if (!this.ClearDateTimeUTC.HasValue)
                    return null;

                // The "g" format follows the current culture and omits seconds, so it is fit only
                // for a hover title.
                return this.ClearDateTimeUTC.Value.ToString("g");
            } 
        }

        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        public bool IsNew { get; internal set; }

        /// <summary>
        /// Gets the look back intervals.
        /// </summary>
        public List<InputValue> LookBackIntervals { get; internal set; }

        /// <summary>
        /// Gets the use global thresholds.
        /// </summary>
        public string UseGlobalThresholdsCheckedState { get; internal set; }

        /// <summary>
        /// Gets the enable run duration tolerance checked state.
        /// </summary>
        public object EnableRunDurationToleranceCheckedState { get; internal set; }

        /// <summary>
        /// Gets the interim status code selected state.
        /// </summary>
        public List<object> InterimStatusCodeSelectedState { get; internal set; }
    }
}
