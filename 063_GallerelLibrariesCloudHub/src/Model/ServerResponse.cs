/*
 * Models a server listing reply, in which Data holds Server entries, each with addresses, cluster
 * fields and nested runtime information on the JVM and operating system. Properties carry no
 * attributes, so JSON keys bind by name, and Newtonsoft's case-insensitive matching lets Data read
 * a lowercase "data" key.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class ServerResponse
    {
        public List<Server>? Data { get; set; }
    }

    public class Address
    {
        public string? ip { get; set; }
        public string? networkInterface { get; set; }
    }

    public class Runtime
    {
        public string? name { get; set; }
        public string? version { get; set; }
    }

    public class Specification
    {
        public string? vendor { get; set; }
        public string? name { get; set; }
        public string? version { get; set; }
    }

    public class JvmInformation
    {
        public Runtime? runtime { get; set; }
        public Specification? specification { get; set; }
    }

    public class OsInformation
    {
        public string? name { get; set; }
        public string? version { get; set; }
        public string? architecture { get; set; }
    }

    public class RuntimeInformation
    {
        public JvmInformation? jvmInformation { get; set; }
        public OsInformation? osInformation { get; set; }
        /// <summary>
        /// Typed as object so that any JSON shape is accepted; Newtonsoft stores a primitive or a
        /// JToken here, so callers must check the runtime type.
        /// </summary>
        public object? muleLicenseExpirationDate { get; set; }
    }

    public class Server
    {
        /// <summary>
        /// id, clusterId and both ports are plain ints, so missing keys read as 0 rather than null.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// The time and expiration fields are objects too, keeping the raw JSON value without date
        /// conversion.
        /// </summary>
        public object? timeCreated { get; set; }
        public object? timeUpdated { get; set; }
        public string? name { get; set; }
        public string? type { get; set; }
        public string? serverType { get; set; }
        public string? muleVersion { get; set; }
        public string? gatewayVersion { get; set; }
        public string? agentVersion { get; set; }
        public object? licenseExpirationDate { get; set; }
        public object? certificateExpirationDate { get; set; }
        public string? status { get; set; }
        /// <summary>
        /// Null when the key is absent; an empty JSON array gives an empty list.
        /// </summary>
        public List<Address>? addresses { get; set; }
        public int clusterId { get; set; }
        public string? clusterName { get; set; }
        public string? serverIp { get; set; }
        public string? currentClusteringIp { get; set; }
        public int serverPort { get; set; }
        public int currentClusteringPort { get; set; }
        public RuntimeInformation? runtimeInformation { get; set; }
    }
}
