/*
 * Holds weekday flags and renders them in fixed Monday-to-Sunday order.
 */
namespace Gallerel.Agent.NonEvents.Models.Settings
{
    public class DaysOfWeek
    {
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }

        /// <summary>
        /// The iterator runs again for each caller, so its results always reflect the current
        /// flags.
        /// </summary>
        private IEnumerable<string> SelectedDays()
        {
            if (Monday) yield return "Monday";
            if (Tuesday) yield return "Tuesday";
            if (Wednesday) yield return "Wednesday";
            if (Thursday) yield return "Thursday";
            if (Friday) yield return "Friday";
            if (Saturday) yield return "Saturday";
            if (Sunday) yield return "Sunday";
        }

        /// <summary>
        /// Joins the names with commas. For example, Monday and Friday set gives "Monday, Friday",
        /// and no day set gives empty text.
        /// </summary>
        public string Selected => string.Join(", ", SelectedDays());

        public string First() => SelectedDays().FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// First and Last fall back to empty text when no day is set. With only Sunday set, both
        /// return Sunday.
        /// </summary>
        public string Last() => SelectedDays().LastOrDefault() ?? string.Empty;
    }
}
