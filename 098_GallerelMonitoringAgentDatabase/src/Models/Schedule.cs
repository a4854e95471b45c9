/*
 * Regular expression patterns, kept as strings, for recognizing schedule frequency, interval and
 * time texts.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class FrequencyOccures
    {
        public static string DAILY => @"Daily";
        public static string ONCE => @"Once";
        public static string WEEKLY => @"Weekly";

        public static string MONTHLY => @"Monthly";
        public static string EVERYWEEKS => @"Every\s\d+\sWeeks";
        public static string EVERYMONTHS => @"Every\s\d+\sMonths";
    }

    public class Interval
    {
        /// <summary>
        /// Alternation binds loosest, so this matches Every N Days or any text containing Day.
        /// </summary>
        public static string EVERYDAYS => @"Every\s\d+\sDays|Day";
        public static string MONTHLYDAY => @"^Day\s[0-9]+$";
        public static string DAYOFWEEK => "false";
    }

    public class Time
    {
        /// <summary>
        /// Likewise matches Every N seconds, or minutes or hours anywhere in the text.
        /// </summary>
        public static string EVERY => @"Every\s\d+\sseconds|minutes|hours";
        public static string EVERYHOURS => @"Every\s\d+\shours";
        public static string EVERYMINUTES => @"Every\s\d+\sminutes";
        public static string EVERYSECONDS => @"Every\s\d+\sseconds";
        /// <summary>
        /// Anchored; accepts seconds alone, minutes:seconds, or hours:minutes:seconds with hours up
        /// to 23, as in 9:05:30.
        /// </summary>
        public static string TIME => @"^(?:(?:([01]?\d|2[0-3]):)?([0-5]?\d):)?([0-5]?\d)$";
    }
}
