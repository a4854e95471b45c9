using System;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// Inpurt from the installer.
    /// </summary>
    public class RegexMatch
    {
        /// <summary>
        /// "Line contains (immediate match)" in the Gallerel Installer. 
        /// </summary>
        /// <example>"BizTalk.Exceptions.XmlTranslationException: The Receiver Responded with \'Failure'"</example>
        public string LineContains { get; set; }

        /// <summary>
        /// "Match pattern for date" in the Gallerel Installer.
        /// </summary>
        /// <example>"\[(?<DateTime>[\d]{2}\-[\d]{2}\-[\d]{4} [\d]{1,2}:[\d]{2}:[\d]{2})\]"; Logs with datetime like: [21-11-2019 0:00:46].</example>
        public string MatchDate { get; set; }

        /// <summary>
        /// Matchgroup in which the value with the DATE is located
        /// </summary>
        /// <example>"DateTime" or "1" (Datumet hittas i regex-gruppen med namnet "DateTime". Se exempel från fältet "Matchvärde för datum" ovan.</example>
        public string MatchDateGroups { get; set; }

        /// <summary>
        /// "Match pattern for value" in the Gallerel Installer.
        /// </summary>
        /// <example>"\<\SubscriptionName\> \((?<SubscriptionName>[\w-]+)\@"; Finns i en rad som innehåller ett värde som de ska gruppera mot.</example>
        public string MatchValue { get; set; }

        /// <summary>
        /// "Match group for value" in the Gallerel Installer.
        /// </summary>
        /// <example>"SubscriptionName" or "4"; (= Datumet hittas i regex-gruppen med namnet ''SubscriptionName''. Se exempel från fältet ''Match pattern for value'' ovan.</example>
        public string MatchValueGroups { get; set; }

        public string ErrorIfOnLine { get; set; }

        /// <summary>
        /// Instructs this instance to ignore this RegExMatch
        /// </summary>
        /// <example>true or false.</example>
        public bool IsDisabled { get; set; }
    }
}
