using JetBrains.Annotations;

using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Represents the Days Of Week.
    /// </summary>
    [PublicAPI]
    public class DaysOfWeek
    {
        /// <summary>
        /// Gets or sets a value indicating whether [monday].
        /// </summary>
        /// <value><c>true</c> if [monday]; otherwise, <c>false</c>.</value>
        public bool Monday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [tuesday].
        /// </summary>
        /// <value><c>true</c> if [tuesday]; otherwise, <c>false</c>.</value>
        public bool Tuesday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [wednesday].
        /// </summary>
        /// <value><c>true</c> if [wednesday]; otherwise, <c>false</c>.</value>
        public bool Wednesday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [thursday].
        /// </summary>
        /// <value><c>true</c> if [thursday]; otherwise, <c>false</c>.</value>
        public bool Thursday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [friday].
        /// </summary>
        /// <value><c>true</c> if [friday]; otherwise, <c>false</c>.</value>
        public bool Friday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [saturday].
        /// </summary>
        /// <value><c>true</c> if [saturday]; otherwise, <c>false</c>.</value>
        public bool Saturday { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [sunday].
        /// </summary>
        /// <value><c>true</c> if [sunday]; otherwise, <c>false</c>.</value>
        public bool Sunday { get; set; }

        /// <summary>
        /// Gets the selected.
        /// </summary>
        /// <value>The selected.</value>
        public string Selected
        {
            get
            {
                // The array is in fixed Monday-to-Sunday order, with an empty string for each
                // unselected day.
                string[] dayOfWeeks = new string[] { (Monday) ? "Monday" : "", (Tuesday) ? "Tuesday" : "", (Wednesday) ? "Wednesday" : "", (Thursday) ? "Thursday" : "", (Friday) ? "Friday" : "", (Saturday) ? "Saturday" : "", (Sunday) ? "Sunday" : "" };

                // Selected days are joined with commas and no spaces, for example "Monday,Friday";
                // when no day is selected the result is empty.
                if (dayOfWeeks.Where(a => a.Length > 0).Count() > 0)
                    return dayOfWeeks.Where(a => a.Length > 0).Aggregate((a, b) => a + ',' + b);
                else
                    return string.Empty;
            }
        }


    }
}
