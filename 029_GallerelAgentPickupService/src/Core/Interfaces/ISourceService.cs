/*
 * A named input source that writes messages into a channel writer and can be reloaded with new
 * settings.
 */
namespace Gallerel.Agent.PickupService.Core.Interfaces;

using System.Threading.Channels;
using Gallerel.Agent.PickupService.Core.Models;

public interface ISourceService
{
    string SourceName { get; }
    Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken stoppingToken);
    Task Reload(SettingsModel settings, CancellationToken stoppingToken);
}
