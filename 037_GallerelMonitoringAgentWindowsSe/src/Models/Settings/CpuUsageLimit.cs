/*
 * Adds no members; it differs from ConfigurableLimit only by its type.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class CpuUsageLimit : ConfigurableLimit
{
}
