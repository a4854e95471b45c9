/*
 * Models for installing and updating components. The database, web application and Windows service
 * installation types each pair a service address and an account name with their target settings.
 * Upload carries a message and a status, and FullUpdate groups one Account per component.
 * DatabaseInstallation also turns its database settings into strings for pages: two properties
 * emit JSON escaped for a JavaScript string, and GetSqlServerHost chooses the host name to use.
 */
using System;
using Gallerel.Libraries.Models.Update.Types;
namespace Gallerel.UpdateClient.Models
{
    using System.Web;
    using Gallerel.Libraries.Models.Update;
    using Newtonsoft.Json;


    public class DatabaseInstallation
    {
        public string ServiceAddress { get; set; }
        public string AccountName { get; set; }
        public Database Database { get; set; }

        /// <summary>
        /// Serializes Encryption to a JSON literal, then escapes it with JavaScriptStringEncode so
        /// it can sit inside a quoted script string. For example, true becomes true, while a string
        /// value gains escaped quotes.
        /// </summary>
        public string GetDataBaseEncryption
        {
            get
            {
                var jsonString = JsonConvert.SerializeObject(Database.Encryption);
                var serializedString = HttpUtility.JavaScriptStringEncode(jsonString);
                return serializedString;
            }
        }

        public string GetDataBaseTrustServerCertificate
        {
            get
            {
                var jsonString = JsonConvert.SerializeObject(Database.TrustServerCertificate);
                var serializedString = HttpUtility.JavaScriptStringEncode(jsonString);
                return serializedString;
            }
        }

        /// <summary>
        /// Returns Server unchanged for an ordinary server. A managed instance's Server value is
        /// parsed instead.
        /// </summary>
        public string GetSqlServerHost()
        {
            if (Database == null)
            {
                // Null Database is rejected up front, before any member access.
                throw new ArgumentNullException("Database server is null");
            }
            if (!Database.UseAzureSqlManagedInstance)
            {
                return Database.Server;
            }
            else
            {
                // Expects the form "name:port,fqdn". For example,
                // "srv:3342,srv.public.example.net" yields the part after the comma,
                // "srv.example.net". If ':' or ',' is missing, IndexOf returns -1 and Slice throws
                // ArgumentOutOfRangeException.
                var azureservicenameportfqdn = Database.Server.ToString().AsSpan();
                var portindex = azureservicenameportfqdn.IndexOf(':');
                var fqdnindex = azureservicenameportfqdn.IndexOf(',');

                var servername = azureservicenameportfqdn.Slice(0, portindex);
                var port = azureservicenameportfqdn.Slice(portindex + 1, fqdnindex - portindex - 1);
                var fqdn = azureservicenameportfqdn.Slice(fqdnindex + 1);

                var fqdnstring = fqdn.ToString();

                // Replace removes every occurrence of ".public", not just the first one.
                if (fqdnstring.Contains(".public"))
                {
                    fqdnstring = fqdnstring.Replace(".public", "");
                }

                return fqdnstring;
            }
        }
    }

    /// <summary>
    /// Marked Serializable for runtime serialization. Its Account properties have no access
    /// modifier, so they are private.
    /// </summary>
    [Serializable]
    public class FullUpdate
    {
        public FullUpdate() { }

        #region Properties
        Account Database
        { get; set; }

        Account LogApi
        { get; set; }

        Account LoggingService
        { get; set; }
        Account MonitoringService
        { get; set; }
        Account WebApi
        { get; set; }
        Account WebClient
        { get; set; }
        #endregion
    }

    /// <summary>
    /// Class Upload.
    /// </summary>
    public class Upload
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public UploadStatus Status { get; set; }

        #endregion
    }

    /// <summary>
    /// Pairs a service address and an account name with the web application to install.
    /// </summary>
    public class WebApplicationInstallation
    {
        public string ServiceAddress { get; set; }
        public string AccountName { get; set; }

        public WebApplication WebApplication { get; set; }
            
    }

    /// <summary>
    /// Pairs a service address and an account name with the Windows service to install.
    /// </summary>
    public class WindowsServiceInstallation
    {
        public string ServiceAddress { get; set; }
        public string AccountName { get; set; }

        public WindowsService WindowsService { get; set; }
    }
}
