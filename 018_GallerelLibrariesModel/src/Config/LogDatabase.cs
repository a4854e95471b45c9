/*
 * Describes a log database: its server, whether it is remote, cloud-hosted, read-only or
 * available, plus retention dates, extra properties and a connection string. Server stores the
 * name as assigned in _server but returns Host instead when IsCloudServer is true. Code that needs
 * the stored name calls GetFullServerName, which DatabaseOnServerToString also uses.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a LogDatabase within Gallerel.
    /// </summary>
    [Serializable]
    public class LogDatabase : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Backing store for Server; only the Server setter writes it.
        /// </summary>
        private string _server;

        /// <summary>
        /// Creates a new instance of the LogDatabase class.
        /// </summary>
        public LogDatabase()
        {
            // Starts as a local server with an empty property list; IsCloudServer stays null,
            // which the Server getter treats as not cloud.
            this.IsRemoteServer = false;
            this.DatabaseProperties = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Gets or Sets Id.
        /// </summary>
        public int? LogDatabaseId { get; set; }

        /// <summary>
        /// Gets or Sets Server name.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Server
        {
            get
            {
                // Null counts as not cloud; only an explicit true switches the getter to Host.
                var isAzure = this.IsCloudServer.HasValue && this.IsCloudServer.Value;

                if (isAzure)
                {
                    // Example: with Server set to "sql01", Host "host.local" and IsCloudServer
                    // true, Server reads "host.local" while GetFullServerName still returns
                    // "sql01". Required and StringLength validation on Server therefore checks
                    // Host in this case.
                    return Host;
                }

                return this._server;
            }

            set
            {
                // The setter always writes the backing field, so on a cloud database an assignment
                // to Server changes nothing the getter returns until IsCloudServer stops being
                // true.
                this._server = value;
            }
        }

        /// <summary>
        /// Returns the server name as set.
        /// </summary>
        /// <returns></returns>
        public string GetFullServerName()
        {
            // Skips the cloud switch and returns exactly what was assigned to Server, possibly
            // null.
            return this._server;
        }

        /// <summary>
        /// Gets or Sets Host. Represents the Full domain/host name for the server.
        /// Example: domain.local
        /// </summary>
        [StringLength(255)]
        public string Host { get; set; }

        /// <summary>
        /// Gets or Sets if it is Remote Server.
        /// </summary>
        public bool IsRemoteServer { get; set; }

        /// <summary>
        /// Gets or Sets if it is a Azure SQL Server.
        /// </summary>
        public bool? IsCloudServer { get; set; }

        /// <summary>
        /// Gets or Sets if LogDatabase is Readonly.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or Sets Database.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Database { get; set; }

        /// <summary>
        /// Gets or Sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets Start Date for Log retention.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or Sets End Date for Log retention.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or Sets if Database is Available or has a Failed Connection.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or Sets Database Properties.
        /// </summary>
        public List<KeyValuePair<string, string>> DatabaseProperties { get; set; }

        /// <summary>
        /// Generates a friendly string of Database on Server.
        /// </summary>
        /// <returns></returns>
        public string DatabaseOnServerToString()
        {
            // Uses the stored server name, not Host, even for cloud databases; a null Database or
            // server name shows as empty text inside the quotes.
            return $"database: '{this.Database}' on server: '{this.GetFullServerName()}'";
        }

        /// <summary>
        /// Gets or Sets Connection String.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Null until LogDatabaseId is set.
            return this.LogDatabaseId;
        }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogDatabase;
        }
    }
}
