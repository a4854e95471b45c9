using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a stylesheet to a message type.
/// </summary>
public class StyleSheetsInMessageType
{
    public int StylesheetId { get; set; }

    public int MessageTypeId { get; set; }
}
