/*
 * Declares a service that returns a schema as a string.
 */
namespace Gallerel.Agent.Core.Abstractions
{
    public interface IRemoteConfigJsonService
    {
        public string GetSchema();
    }
}
