using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// Details of one IIS web or FTP site as IISHelper.GetWebSiteDetails reads them over WMI; the
    /// texts are display values.
    /// </summary>
    public class IISSiteDetails
    {
        public string SiteName { get; set; }
        public string SiteId { get; set; }
        public bool IsFtp { get; set; }
        public uint State { get; set; }
        public string StateDescription { get; set; }
        public string StateIcon { get; set; }
        public bool AutoStart { get; set; }
        public List<IISSiteBinding> Bindings { get; set; }
        public string ConnectionTimeout { get; set; }
        public string MaxBandwidth { get; set; }
        public string MaxConnections { get; set; }
        public IISFtpSettings Ftp { get; set; }
        public string ApplicationPool { get; set; }
        public string EnabledProtocols { get; set; }
        public string PreloadEnabled { get; set; }
        public string PhysicalPath { get; set; }
        public string PhysicalPathCredentials { get; set; }
        public string LogonMethod { get; set; }
        public int ApplicationCount { get; set; }
        public string AppPoolState { get; set; }
        public string AppPoolStateIcon { get; set; }
        public List<string> WorkerProcessIds { get; set; }
        public IISSiteCertificate Certificate { get; set; }
        public IISSiteAuthentication Authentication { get; set; }
        public string LogPath { get; set; }
        public int LogFileCount { get; set; }
        public string LogSize { get; set; }
        public bool HasException { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// One site binding as shown: protocol, address, port and host name.
    /// </summary>
    public class IISSiteBinding
    {
        public string Protocol { get; set; }
        public string IPAddress { get; set; }
        public string Port { get; set; }
        public string Hostname { get; set; }
        public bool UsesSni { get; set; }
    }

    /// <summary>
    /// The certificate bound to the site's HTTPS binding, from the collected IIS bindings.
    /// </summary>
    public class IISSiteCertificate
    {
        public bool Found { get; set; }
        public string Thumbprint { get; set; }
        public string FriendlyName { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool HasExpired { get; set; }
        public int DaysUntilExpiry { get; set; }
    }

    /// <summary>
    /// Whether each authentication method is enabled for the site, as display text.
    /// </summary>
    public class IISSiteAuthentication
    {
        public string Anonymous { get; set; }
        public string Basic { get; set; }
        public string Windows { get; set; }
    }

    /// <summary>
    /// FTP server settings of an FTP site, as display text.
    /// </summary>
    public class IISFtpSettings
    {
        public string AllowUtf8 { get; set; }
        public string ControlChannelTimeout { get; set; }
        public string DataChannelTimeout { get; set; }
        public string DisableSocketPooling { get; set; }
        public string MaxConnections { get; set; }
        public string ResetOnMaxConnections { get; set; }
        public string ServerListenBacklog { get; set; }
        public string UnauthenticatedTimeout { get; set; }
        public string AllowReadWhileUpload { get; set; }
        public string AllowReplaceOnRename { get; set; }
        public string KeepPartialUploads { get; set; }
        public string SslControlChannelPolicy { get; set; }
        public string SslDataChannelPolicy { get; set; }
        public string AnonymousAuthentication { get; set; }
        public string BasicAuthentication { get; set; }
    }
}
