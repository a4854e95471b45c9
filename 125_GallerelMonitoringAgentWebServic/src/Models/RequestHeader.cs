/*
 * A name/value pair for a request header, and the base for query parameters and header view items.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class RequestHeader
    {
        public string Name { get; set; }
        
        public string Value { get; set; }
    }
}
