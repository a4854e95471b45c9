/*
 * Fixed category ids for the NFS, FTP and SSH location kinds.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public static class FileFolderCategories
    {
        public static int NFSLocation => 100003;
        public static int FTPLocation => 100002;
        public static int SSHLocation => 100001;
    }
}
