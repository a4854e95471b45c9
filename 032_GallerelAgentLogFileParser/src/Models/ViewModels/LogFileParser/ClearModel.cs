/*
 * Adds a clear date to the base view model, exposed as display strings for templates.
 */
using System;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    public class ClearModel : BaseViewModel
    {
        /// <summary>
        /// Clear Datetime.
        /// </summary>
        public string ClearTime
        {
            // MinValue marks an unset clear date and renders as an empty string; otherwise "u"
            // converts to UTC and formats as yyyy-MM-dd HH:mm:ssZ.
            get { return ClearDateTime == DateTimeOffset.MinValue ? "" : ClearDateTime.ToString("u"); }
        }

        /// <summary>
        /// Time UTC formatted (Formatted string).
        /// </summary>
        public string ClearTimeUTC
        {
            get { return "UTC: " + ClearTime; }
        }

        public DateTimeOffset ClearDateTime { get; set; }
    }
}
