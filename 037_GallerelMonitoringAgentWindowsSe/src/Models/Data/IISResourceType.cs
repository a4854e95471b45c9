/*
 * Display labels for the three IIS resource kinds, each returned by a static getter.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class IISResourceType
{
    public static string APPLICATIONPOOL => "Application Pool";
    public static string WEBSITE => "Web Site";
    public static string FTPSITE => "FTP Site";
}
