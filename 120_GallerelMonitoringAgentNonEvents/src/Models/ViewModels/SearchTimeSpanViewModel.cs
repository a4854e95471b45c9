/*
 * Formats a search window's two DateTimes as display text and a readable duration.
 */
using System;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class SearchTimeSpanViewModel
    {
        /// <summary>
        /// Duration() makes the span positive whichever end is later, so swapping From and To gives
        /// the same text.
        /// </summary>
        public string Duration => TimeSpans.ToReadableString((this.FromDateTime - this.ToDateTime).Duration(), 0, TimeSpans.DisplayFormat.Long);

        public DateTime FromDateTime { get; set; }

        public string FromTime
        {
            get
            {
                if (this.FromDateTime == DateTime.MinValue) //No datetime in log
                {
                    return string.Empty;
                }

                // The Z is literal text and no conversion happens, so the value should already be
                // UTC; MinValue gives an empty string.
                return this.FromDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
            }
        }

        public string FromTimeUTC => "UTC: " + FromTime;

        public DateTime ToDateTime { get; set; }

        public string ToTime
        {
            get
            {
                // Like FromTime, MinValue means no time, and ToTimeUTC then reads just "UTC: ".
                if (this.ToDateTime == DateTime.MinValue)
                {
                    return "";
                }

                return this.ToDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
            }
        }

        public string ToTimeUTC => "UTC: " + ToTime;
    }
}
