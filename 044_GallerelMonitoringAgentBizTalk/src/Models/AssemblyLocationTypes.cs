/*
 * Bit flags for assembly locations: 0 is NotFound, and 3 combines InGac and InBizTalkInstFolder.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    [Flags]
    public enum AssemblyLocationTypes
    {
        NotFound = 0,
        InGac = 1,
        InBizTalkInstFolder = 2,
        InBizTalkPipelineComponentFolder = 4
    }
}
