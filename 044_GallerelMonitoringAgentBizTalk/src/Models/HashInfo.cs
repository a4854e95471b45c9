/*
 * Holds one file's hash on a named server, along with its full path, last write time and a
 * difference flag.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class HashInfo
    {
        public string ServerName { get; set; }

        public string FullPath { get; set; }

        public byte[] Hash { get; set; }

        public bool HashDiff { get; set; }

        public DateTime LastWriteTimeUtc { get; set; }
    }
}
