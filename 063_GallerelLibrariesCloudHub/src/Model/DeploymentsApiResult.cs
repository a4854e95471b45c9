/*
 * Internal wrapper for a page of deployments together with the reported total count.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    internal class DeploymentsApiResult
    {
        public List<Deployment> data { get; set; }
        public int total { get; set; }
    }
}
