/*
 * String names for the error and warning file states.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models;

public static class FileState
{
    public const string Error = "Error";
    public const string Warning = "Warning";
}
