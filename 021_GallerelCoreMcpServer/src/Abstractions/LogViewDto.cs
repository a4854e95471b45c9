using System;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// A log view: a named, narrowing filter over the log store.
/// </summary>
public record LogViewDto(int Id, string Name, bool IsActive, DateTime CreatedUtc);
