/*
 * One child folder name to leave out of a folder scan.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class ExcludeChildFolder
    {
        public string Name { get; set; }
    }
}
