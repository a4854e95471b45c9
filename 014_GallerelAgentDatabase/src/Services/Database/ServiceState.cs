/*
 * Pairs a service name with its status, which stays null until set.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class ServiceState()
{
    public string Name { get; set; } = string.Empty;

    public ServiceStatus? Status { get; set; }
}
