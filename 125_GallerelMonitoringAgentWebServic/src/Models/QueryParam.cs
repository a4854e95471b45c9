/*
 * Turns a name/value pair into a query parameter whose value can be treated as a date-time pattern
 * with its own UTC flag, format and time zone.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class QueryParam : RequestHeader
    {        
        public bool IsDateTime { get; set; }
        public bool IsUTC { get; set; }

        public string TimeZoneId { get; set; }
        public string Format { get; set; }

        /// <summary>
        /// GetValue is left out of JSON, so only the raw Value and its settings are written.
        /// Reading it returns Value unchanged when IsDateTime is off or Value is null or blank.
        /// Otherwise it passes Value, IsUTC, Format and TimeZoneId to DateTimeGenerator.Parse and
        /// returns the result.
        /// </summary>
        [JsonIgnore] 
        public string GetValue
        {
            get
            {
                if (!IsDateTime || string.IsNullOrWhiteSpace(Value))
                {
                    return Value;
                }
               
                return DateTimeGenerator.Parse(Value, IsUTC, Format, TimeZoneId);
            }
        }
    }
}
