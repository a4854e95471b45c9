/*
 * Renders a log view's time intervals as a JavaScript array literal sorted by Unit then Quantity,
 * giving [] when there is no config or no interval.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Model.Config;

using System.Linq;

namespace Gallerel.WebClientCore.Extensions
{
    public static class MessageViewExtension
    {
        public static HtmlString TimeIntervalsToJsonFriendlyArray(this LogView logView)
        {
            var items = string.Empty;

            // The Count check matters because Aggregate without a seed throws on an empty
            // sequence.
            if (logView.TimeIntervalConfig is not null && logView.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
                var sorted = logView.TimeIntervalConfig.TimeIntervals
                    .OrderBy(u => u.Unit)
                    .ThenBy(q => q.Quantity);

                items = sorted
                    .Select(ti => $"{{TimeIntervalId:{ti.TimeIntervalId}, Quantity:{ti.Quantity}, Unit:'{ti.Unit}'}}")
                    .Aggregate((a, b) => a + "," + b);
            }

            return new HtmlString("[" + items + "]");
        }
    }
}
