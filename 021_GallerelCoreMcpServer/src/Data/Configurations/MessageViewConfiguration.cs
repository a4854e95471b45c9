using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Data.Configurations;

/// <summary>
/// A message view acting as a monitor view owns its status history through the MonitorViewId
/// column, not a MessageViewId column.
/// </summary>
public class MessageViewConfiguration : IEntityTypeConfiguration<MessageView>
{
    public void Configure(EntityTypeBuilder<MessageView> builder)
    {
        builder.HasMany(e => e.MonitorViewStatusHistories)
            .WithOne(e => e.MonitorView)
            .HasForeignKey(e => e.MonitorViewId);
    }
}
