/*
 * Connection kinds: Default is 0 and ServiceBusRelay implicitly 1.
 */
namespace Gallerel.Libraries.Model.Config
{
    public enum ConnectionType
    {
        Default = 0,
        ServiceBusRelay
    }
}
