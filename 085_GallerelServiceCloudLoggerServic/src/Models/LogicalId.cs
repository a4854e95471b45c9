/*
 * One type and value pair, written as one logicalIds element for each entry of the CloudEvent
 * dictionary.
 */
using System;
using System.Xml.Serialization;


namespace Gallerel.Service.CloudLoggerService.Models
{
    [Serializable]
    public class LogicalId
    {
        public string value { get; set; }
        public string type { get; set; }
    }
}
