/*
 * Carries an assembly's name, type, and source and destination locations as plain strings.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.BizTalk
{
    public class AssemblyDetail
    {
        public string DestinationLocation { get; set; }
        public string Name { get; set; }
        public string SourceLocation { get; set; }
        public string Type { get; set; }
    }
}
