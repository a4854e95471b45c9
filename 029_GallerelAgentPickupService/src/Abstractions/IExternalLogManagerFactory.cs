/*
 * Factory contract returning an ExternalLogManager for a connection string and domain user.
 */
using Gallerel.Libraries.Core;

namespace Gallerel.Agent.PickupService.Abstractions;

public interface IExternalLogManagerFactory
{
    ExternalLogManager Get(string connectionString, string domainUser);
}
