/*
 * Holds one transform's assembly, description and name, plus its source and target schema names.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class BizTalkTransform
{
    public string Assembly { get; set; }

    public string Description { get; set; }

    public string Name { get; set; }

    public string SourceSchema { get; set; }

    public string TargetSchema { get; set; }
}
