using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models
{
    /// <summary>
    /// Model for the graph options. 
    /// </summary>
    public class GraphOptionsModel
    {
        /// <summary>
        /// Startdate
        /// </summary>
        public string StartDate { get; set; }

        /// <summary>
        /// Enddate
        /// </summary>
        public string EndDate { get; set; }

        /// <summary>
        /// Calculated timerange
        /// </summary>
        public string TimeRange { get; set; }
    }
}
