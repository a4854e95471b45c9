/*
 * Adds no members; it differs from ConfigurableQuotaLimit only by its type.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class NetworkUsageQuotaLimit : ConfigurableQuotaLimit
{
}
