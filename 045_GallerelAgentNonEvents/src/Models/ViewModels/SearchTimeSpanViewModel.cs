/*
 * Formats a search window's bounds for display. DateTime.MinValue marks an unset bound and gives
 * empty text.
 */
using System.Globalization;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class SearchTimeSpanViewModel
    {
        /// <summary>
        /// Uses the absolute difference, so swapped bounds still give a positive length; with both
        /// bounds unset the length is zero.
        /// </summary>
        public string Duration => TimeSpans.ToReadableString((FromDateTime - ToDateTime).Duration());
        public DateTime FromDateTime { get; set; }
        public string FromDate => FromDateTime == DateTime.MinValue ? string.Empty : FromDateTime.ToString("o", CultureInfo.InvariantCulture);
        public string ToDate => ToDateTime == DateTime.MinValue ? string.Empty : ToDateTime.ToString("o", CultureInfo.InvariantCulture);
        /// <summary>
        /// Appends a literal Z whatever the DateTime kind is, and passes no culture, unlike
        /// FromDate.
        /// </summary>
        public string FromTime => FromDateTime == DateTime.MinValue ? string.Empty : FromDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
        public string FromTimeUTC => "UTC: " + FromTime;
        public DateTime ToDateTime { get; set; }
        public string ToTime => ToDateTime == DateTime.MinValue ? "" : ToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
        public string ToTimeUTC => "UTC: " + ToTime;
    }
}
