/*
 * Plain record of one found file: its time, full path, length and name.
 */
using System;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class FoundFile
    {
        public DateTime DateTime { get; set; }

        public string FullName { get; set; }

        public double Length { get; set; }

        public string Name { get; set; }
    }
}
