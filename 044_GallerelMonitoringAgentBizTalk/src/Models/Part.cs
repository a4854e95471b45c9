/*
 * One message part: its index, name, body text and a partial flag.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class Part
{
    public bool Partial { get; set; }

    public int PartIndex { get; set; }
    public string PartName { get; set; }

    public string BodyPart { get; set; }
}
