using Microsoft.EntityFrameworkCore;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a service to a message view.
/// </summary>
[PrimaryKey(nameof(ServiceId), nameof(MessageViewId))]
public class ServicesInMessageView
{
    public int ServiceId { get; set; }

    public int MessageViewId { get; set; }
}
