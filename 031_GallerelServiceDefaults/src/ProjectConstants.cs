/*
 * Holds fixed names for the Gallerel services and for the config database and SQL server
 * resources, so every project refers to each one by the same string. Each service class pairs its
 * Name with a BaseAddressUri built from that name, while the two data classes carry only a name.
 */
using System;

namespace Gallerel.ServiceDefaults;

public static class ProjectConstants
{
    public static class WebApiCore
    {
        public const string Name = "gallerel-webapicore";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class WebClientCore
    {
        public const string Name = "gallerel-webclientcore";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class LogApiCore
    {
        public const string Name = "gallerel-logapicore";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class MonitoringServiceCore
    {
        public const string Name = "gallerel-monitoringservicecore";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class LoggingServiceCore
    {
        public const string Name = "gallerel-loggingservicecore";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class LogApi
    {
        /// <summary>
        /// These host classes append "host" to the name (e.g. "gallerel-logapihost"), which keeps
        /// them distinct from the matching Core entries above.
        /// </summary>
        public const string Name = "gallerel-logapihost";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class LoggingService
    {
        public const string Name = "gallerel-loggingservicehost";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class MonitoringService
    {
        public const string Name = "gallerel-monitoringservicehost";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class WebAPI
    {
        public const string Name = "gallerel-webapi";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class WebClient
    {
        public const string Name = "gallerel-webclient";

        public static readonly Uri BaseAddressUri = new Uri($"https+http://{Name}");
    }

    public static class ConfigDatabase
    {
        /// <summary>
        /// This class and SqlServer give only a Name and no BaseAddressUri.
        /// </summary>
        public const string Name = "GallerelConfigDatabase";
    }

    public static class SqlServer
    {
        public const string Name = "sql";
    }

}
