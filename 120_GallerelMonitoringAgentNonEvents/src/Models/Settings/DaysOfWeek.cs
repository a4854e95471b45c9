/*
 * Seven weekday flags, with helpers that read them in a fixed Monday-to-Sunday order. Each helper
 * builds a name array with an empty string in each unset slot, drops the empty strings, and then
 * joins the names or takes the first or the last.
 */
using System.Linq;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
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

        public string Selected
        {
            get
            {
                // The order is fixed with Monday first, so Sunday always comes last whatever the
                // culture.
                string[] days = { Monday ? "Monday" : "", Tuesday ? "Tuesday" : "", Wednesday ? "Wednesday" : "", Thursday ? "Thursday" : "", Friday ? "Friday" : "", Saturday ? "Saturday" : "", Sunday ? "Sunday" : "" };
                var count = days.Where(a => a.Length > 0).Count();

                if (count > 0)
                {
                    // With Monday, Wednesday and Sunday set this gives "Monday, Wednesday,
                    // Sunday". The count check returns empty when no flag is set, which also keeps
                    // Aggregate from throwing on an empty sequence.
                    return days.Where(a => a.Length > 0).Aggregate((a, b) => a + ", " + b);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string First()
        {
            string[] days = { Monday ? "Monday" : "", Tuesday ? "Tuesday" : "", Wednesday ? "Wednesday" : "", Thursday ? "Thursday" : "", Friday ? "Friday" : "", Saturday ? "Saturday" : "", Sunday ? "Sunday" : "" };
            var count = days.Where(a => a.Length > 0).Count();

            if (count > 0)
            {
                return days.Where(a => a.Length > 0).FirstOrDefault();
            }
            else
            {
                return string.Empty;
            }
        }

        public string Last()
        {
            string[] days = { Monday ? "Monday" : "", Tuesday ? "Tuesday" : "", Wednesday ? "Wednesday" : "", Thursday ? "Thursday" : "", Friday ? "Friday" : "", Saturday ? "Saturday" : "", Sunday ? "Sunday" : "" };
            var count = days.Where(a => a.Length > 0).Count();

            if (count > 0)
            {
                // With only Sunday set, First and Last both return "Sunday"; with Monday and
                // Friday set, Last returns "Friday".
                return days.Where(a => a.Length > 0).LastOrDefault();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
