/*
 * Holds a single settable integer id with no validation, so zero or negative values pass through
 * unchanged.
 */
using Microsoft.AspNetCore.Mvc;

using Gallerel;
using Gallerel.Libraries.Agent.Dtos.Monitoring;


namespace Gallerel.Service.MonitoringServiceCore.ApiController;

public class SyncMonitorAgentDto
{
    public int monitorAgentId { get; set; }
}
