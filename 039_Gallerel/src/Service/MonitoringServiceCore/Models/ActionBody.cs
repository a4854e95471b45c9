/*
 * Holds three optional name strings: resource, category and application.
 */
namespace Gallerel.Service.MonitoringServiceCore.Models;

public class ActionBody
{
    public string? resourceName { get; set; }
    public string? categoryName { get; set; }
    public string? applicationName { get; set; }
}
