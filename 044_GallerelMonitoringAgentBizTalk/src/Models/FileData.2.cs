/*
 * Pairs a named, timestamped file identified by a Guid with a Stream holding its content.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.IO;

public class FileData
{
    public DateTime DateTime { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; }

    public Stream Output { get; set; }
}
