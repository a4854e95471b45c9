/*
 * Holds a validation outcome as a success flag plus accompanying text.
 */
namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class ValidationResponse
    {
        public bool Successful { get; set; }

        public string Information { get; set; }
    }
}
