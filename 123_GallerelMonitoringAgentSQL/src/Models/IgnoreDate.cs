namespace Gallerel.MonitoringAgent.SQL.Models
{
    /// <summary>
    /// Class for IgnoreDate settings element
    /// </summary>
    public class IgnoreDate
    {
        /// <summary>
        /// Date in format yyyy-MM-ddt (will not be applied to Times)
        /// </summary>
        public string Date { get; set; }
    }
}
