/*
 * Constants naming the configuration XML elements that hold each kind of monitored location.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models;

// Name of xml elements in configuration.

public static class ConfigurationFileFolderNames
{
    public const string Folders = "Folders";
    public const string NFSLocations = "NFSLocations";
    public const string SSHLocations = "SSHLocations";
    public const string FTPLocations = "FTPLocations";
}
