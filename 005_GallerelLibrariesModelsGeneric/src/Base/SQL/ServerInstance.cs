using Gallerel.Libraries.Models.Generic.Base.Abstract;
using System;

namespace Gallerel.Libraries.Models.Generic.Base.SQL
{
    public class ServerInstance : BaseString
    {
        private const string INSTANCE_SPLIT = "\\";

        public ServerInstance()
        {
            this._value = null;
        }

        public ServerInstance(string serverInstance)
        {
            this._value = serverInstance;
        }

        public static implicit operator ServerInstance(string serverInstance)
        {
            if (serverInstance == null)
            {
                return null;
            }

            return new ServerInstance(serverInstance);
        }

        public static implicit operator string(ServerInstance serverInstance)
        {
            return serverInstance?._value;
        }

        public override string ToString()
        {
            return this._value;
        }

        public string GetHost()
        {
            var returnValue = string.Empty;
            if (this._value.IndexOf(INSTANCE_SPLIT) != -1)
            {
                var split = this._value.Split(INSTANCE_SPLIT[0]);
                returnValue = split[0];
            }
            else
            {
                returnValue = this._value;
            }

            return returnValue;
        }

        public string GetInstance()
        {
            var returnValue = string.Empty;
            if (this._value.IndexOf(INSTANCE_SPLIT) != -1)
            {
                var split = this._value.Split(INSTANCE_SPLIT[0]);
                returnValue = split[1];
            }

            return returnValue;
        }

        public bool HasInstance()
        {
            return (!String.IsNullOrWhiteSpace(this.GetInstance()));
        }

        public string ToStringWithoutPortConfig()
        {
            if (this.HasInstance())
                return this.GetHostWithoutPortConfig() + INSTANCE_SPLIT + this.GetInstance().Split(',')[0];

            return this.GetHostWithoutPortConfig();
        }

        /// <summary>
        /// Gets the server instance host without port configuration.
        /// </summary>
        /// <returns>Servername or full qualified domain name without port configuration.</returns>
        public string GetHostWithoutPortConfig()
        {
            if (this.HasPortConfig())
                return this.GetHost().Split(',')[0];

            return this.GetHost();
        }

        /// <summary>
        /// Determines whether this instance has port config.
        /// </summary>
        /// <returns><c>true</c> if this instance has port config; otherwise, <c>false</c>.</returns>
        public bool HasPortConfig()
        {
            return this._value.Contains(',');
        }

        /// <summary>
        /// Resolves the authority parts for SQL Managed Instance V-Net/Port server name.
        /// </summary>
        /// <returns>Tuple with protocol, server and port.</returns>
        public (string protocol, string server, string port) GetAzureManagedInstanceServerNameParts()
        {
            ReadOnlySpan<char> servername = this._value.AsSpan();

            // => tcp:servername.dnszone.database.windows.net,1433
            int protocolAliasIndex = servername.IndexOf(':');
            int portIndex = servername.IndexOf(',');

            // tcp
            ReadOnlySpan<char> protocol = servername.Slice(0, protocolAliasIndex);

            // servername.dnszone.database.windows.net
            ReadOnlySpan<char> server = servername.Slice(protocolAliasIndex + 1, portIndex - protocolAliasIndex - 1);

            //1433
            ReadOnlySpan<char> port = servername.Slice(portIndex + 1);

            return (protocol.ToString(), server.ToString(), port.ToString());
        }

        /// <summary>
        /// Gets the Azure Managed Instance V-Net/Port server port.
        /// </summary>
        /// <returns>
        /// Azure SQL Managed Instance V-Net/Port server port.
        /// </returns>
        public string GetAzureManagedInstanceServerPort()
        {
            var parts = this.GetAzureManagedInstanceServerNameParts();

            return parts.port;
        }

        /// <summary>
        /// Gets the Azure Managed Instance V-Net/Port server protocol.
        /// </summary>
        /// <returns>
        /// Azure SQL Managed Instance V-Net/Port server protocol.
        /// </returns>
        public string GetAzureManagedInstanceServerProtocol()
        {
            var protocol = this.GetAzureManagedInstanceServerNameParts().protocol;
            return protocol;
        }

        /// <summary>
        /// Gets the Azure Managed Instance V-Net/Port server name without port and protocol.
        /// </summary>
        /// <returns>
        /// Azure SQL Managed Instance V-Net/Port server name without port and protocol.
        /// </returns>
        public string GetAzureManagedInstanceServerNameWithoutPortAndProtocol()
        {
            var server = this.GetAzureManagedInstanceServerNameParts().server;

            return server.ToString();
        }
    }
}
