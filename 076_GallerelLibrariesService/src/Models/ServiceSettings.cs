/*
 * Plain settings object for IServiceSettings, holding environment, connection string, debug flag,
 * default cache time, service name and customer.
 */
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.Libraries.Service.Models
{
    public class ServiceSettings : IServiceSettings
    {
        public string Environment { get; set; }
        public string ConnectionString { get; set; }
        public bool EnableDebugOutput { get; set; }
        public double DefaultCacheTime { get; set; }
        public string ServiceName { get; set; }
        public string Customer { get; set; }
    }
}
