/*
 * Groups the log view, the event items, a type code and a filename choice for one download
 * request.
 */
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models
{
    public class DownloadBatch
    {
        public LogView LogView { get; set; }

        public List<EventItem> Messages { get; set; }

        public int Type { get; set; }

        public bool UseOriginalFilenames { get; set; }
    }
}
