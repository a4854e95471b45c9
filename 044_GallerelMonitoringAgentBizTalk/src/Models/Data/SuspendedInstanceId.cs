/*
 * Pairs a suspended instance id with a position and a flag for open comments.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    public class SuspendedInstanceId
    {
        public int Index { get; set; }
        public Guid InstanceId { get; set; }
        public bool OpenComments { get; set; }
    }
}
