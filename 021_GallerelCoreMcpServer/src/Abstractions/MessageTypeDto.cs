using System;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// A registered message type (well-known vocabulary code, for example
/// <c>Invoice</c>). Matrix-level only: carries no per-resource fields.
/// </summary>
/// <param name="Id">Message type id from the logsmessages catalog.</param>
/// <param name="Name">Human readable name.</param>
/// <param name="Description">Optional description (may be null).</param>
/// <param name="IsActive">Whether the catalog entry is enabled.</param>
/// <param name="CreatedUtc">Creation timestamp of the entry.</param>
/// <param name="DaysToKeepEvents">Per-type override for EventLogging retention, in days, or null to use the global default.</param>
/// <param name="DaysToKeepMessages">Per-type override for MessageLogging retention, in days, or null to use the global default.</param>
/// <param name="DaysToKeepContext">Per-type override for ContextLogging retention, in days, or null to use the global default.</param>
/// <param name="MessageEncodingType">MessageBox file naming and extension mode.</param>
public record MessageTypeDto(
    int Id,
    string Name,
    string? Description,
    bool IsActive,
    DateTime CreatedUtc,
    int? DaysToKeepEvents,
    int? DaysToKeepMessages,
    int? DaysToKeepContext,
    MessageEncodingType MessageEncodingType)
{
    /// <summary>
    /// Display name of <see cref="MessageEncodingType"/> for the Web UI column label,
    /// for example <c>Guid</c> or <c>MessageId</c>.
    /// </summary>
    public string MessageEncodingName => MessageEncodingManager.GetName(this.MessageEncodingType);
}
