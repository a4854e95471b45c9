/*
 * Adds nothing to the shared service settings type it derives from.
 */
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {

    }
}
