using System;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// A monitor view: a named filter over monitored processes.
/// </summary>
public record MonitorViewDto(int Id, string Name, int Type, DateTime? CreatedUtc);
