/*
 * Turns a pipeline's raw tracking bytes into four boolean flags, each testing one bit of the first
 * byte. The other members identify the pipeline.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;

public class BizTalkPipelineTracking
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public int ApplicationId { get; set; }

    public int Category { get; set; }

    public bool TrackEvents_MessageAfterPipelineProcessing
    {
        get
        {
            // Tests bit 0x08 of Tracking[0]. For example, a first byte of 0x0A (binary 1010) sets
            // this flag and the 0x02 send/receive flag, but clears 0x04 and 0x01.
            if ((this.Tracking[0] & 0x08) > 0)
            {
                return true;
            }

            return false;
        }
    }

    public bool TrackEvents_MessageBeforePipelineProcessing
    {
        get
        {
            if ((this.Tracking[0] & 0x04) > 0)
            {
                return true;
            }

            return false;
        }
    }

    public bool TrackEvents_MessageSendAndReceiveEvents
    {
        get
        {
            if ((this.Tracking[0] & 0x02) > 0)
            {
                return true;
            }

            return false;
        }
    }

    public bool TrackEvents_PortStartAndEndEvents
    {
        get
        {
            if ((this.Tracking[0] & 0x01) > 0)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// All four flags read index 0, so reading any flag throws when this array is null or empty.
    /// </summary>
    public byte[] Tracking { get; set; }

    public string Version { get; set; }
}
