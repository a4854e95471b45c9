/*
 * One deployment with its time strings and instances; with no attributes, the JSON keys match the
 * property names.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class Deployment
    {
        public string? deploymentId { get; set; }
        public string? createTime { get; set; }
        public string? startTime { get; set; }
        public string? endTime { get; set; }
        public List<Instance>? instances { get; set; }
    }
}
