/*
 * Groups several CloudEvent records into one object under the logs property.
 */
using System.Collections.Generic;

namespace Gallerel.Service.CloudLoggerService.Models
{

    public class BatchCloudEvents
    {
        public List<CloudEvent> logs { get; set; }
    }

}
