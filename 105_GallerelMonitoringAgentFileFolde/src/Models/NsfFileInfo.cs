/*
 * Describes one listed directory entry: name, containing path, size, creation and modification
 * times, and whether it is a file or a directory.
 */
using System;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class NsfFileInfo
    {
        public DateTime CreateDateTime { get; internal set; }

        public string Filename { get; set; }

        public bool IsDir { get; internal set; }

        public bool IsFile { get; internal set; }

        public DateTime ModifiedDateTime { get; internal set; }

        public string Path { get; internal set; }

        public long Size { get; internal set; }
    }
}
