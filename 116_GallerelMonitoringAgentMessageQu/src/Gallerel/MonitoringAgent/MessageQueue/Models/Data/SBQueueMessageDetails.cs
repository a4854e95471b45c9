/*
 * Holds a list of long identifiers along with tab, page, item-count and encoding values, all
 * settable.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    public class SBQueueMessageDetails
    {
        /// <summary>
        /// This is null until assigned, because nothing creates the list.
        /// </summary>
        public List<long> identifiers { get; set; }

        public string tab { get; set; }
        public int page { get; set; }
        public int numberOfItems { get; set; }
        public string encoding { get; set; }
    }
}
