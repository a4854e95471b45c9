/*
 * One count row: how many instances of a service, identified by Guid and name, are in a given
 * numeric instance status.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;

public class MsgBoxServiceInstances
{
    public int Count { get; set; }
    public int InstanceStatus { get; set; }

    public string Name { get; set; }
    public Guid ServiceID { get; set; }
}
