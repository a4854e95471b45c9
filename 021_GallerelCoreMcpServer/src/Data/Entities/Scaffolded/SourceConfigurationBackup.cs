using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Saved copy of a source configuration.
/// </summary>
public class SourceConfigurationBackup
{
    public int SourceConfigurationBackupId { get; set; }
}
