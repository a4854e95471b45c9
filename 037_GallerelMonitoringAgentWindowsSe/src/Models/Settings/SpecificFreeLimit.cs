/*
 * Names one free-quota limit, which keeps the enabled default and the duration of 120.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class SpecificFreeLimit : FreeQuotaLimit
{
    public string Name { get; set; }
}
