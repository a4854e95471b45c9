/*
 * Holds the inputs for a multi-item download: a list of 64-bit identifiers plus encoding,
 * formatter name and tab strings.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    public class DownloadManyProperties
    {
        public List<Int64> identifiers { get; set; }

        public string encoding { get; set; }

        public string formatterName { get; set; }

        public string tab { get; set; }

    }

}
