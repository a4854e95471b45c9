/*
 * Pairs one hybrid application with its flows for a monitoring message, which the collector fills
 * with HybridApplication and Flows.
 */
using Gallerel.Agent.Mule.Models.Hybrid;
using System.Collections.Generic;

namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

public class HybridApplicationData
{
    public HybridsApplication HybridApplication { get; set; }
    public string ApplicationName { get; set; }
    public List<HybridsFlow> Flows { get; set; } = new();
}
