/*
 * Declares the mutable settings contract that the service core passes by reference into its
 * logger.
 */
namespace Gallerel.Libraries.Service.Contracts
{
    public interface IServiceSettings
    {
        string ServiceName { get; set; }
        string Environment { get; set; }
        string ConnectionString { get; set; }
        bool EnableDebugOutput { get; set; }
        double DefaultCacheTime { set; get; }
    }
}
