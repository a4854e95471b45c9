/*
 * Registers the blob container source's services as singletons and connects acknowledgement to
 * deletion through one shared bounded channel of DeleteMessage. BlobHandler writes a message for
 * each acknowledged blob. DeleteBackgroundService, the hosted service added last, reads those
 * messages and deletes the blobs in batches. Both get the same channel instance because the
 * channel is registered once as a singleton.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Caching.Hybrid;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Interfaces;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Handlers;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Helpers;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.LogProcessor;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Models;
using Gallerel.Agent.PickupService.Sources.BlobContainerSource.Services;
using Gallerel.Agent.PickupService.Sources.FileSource.Services;
using Gallerel.Agent.PickupService.Sources.FileSource.Validation;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.Extensions;

public static class BlobContainersExtensions
{
    public static void ConfigureBlobContainersSourceServices(this WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton<BlobContainersSourceService>();

        // ----------------------------------------------------------------------------------
        // 3) Register BlobHelper
        // ----------------------------------------------------------------------------------
        builder.Services.AddSingleton<BlobContainerHelper>();

        // ----------------------------------------------------------------------------------
        // 4) Register BlobLogProcessor as an ILogProcessor
        // ----------------------------------------------------------------------------------
        builder.Services.AddSingleton<ILogProcessor, BlobLogProcessor>();

        // ----------------------------------------------------------------------------------
        // 5) Register BlobHandler for error and ack handling
        // ----------------------------------------------------------------------------------
        builder.Services.AddSingleton<IErrorHandler, BlobHandler>();
        // Each of these two registrations builds its own BlobHandler singleton. The error handler
        // and the acknowledgement handler are therefore separate instances, each with its own
        // configuration dictionary and change subscription.
        builder.Services.AddSingleton<ILogAcknowledgementHandler, BlobHandler>();

        // ----------------------------------------------------------------------------------

        // Create a bounded channel with capacity of 5000
        builder.Services.AddSingleton(_ =>
        {
            // SingleReader matches the one DeleteBackgroundService consumer. SingleWriter stays
            // false because BlobHandler and DeleteBackgroundService's own retries both write. With
            // FullMode Wait, once 5000 messages are queued, WriteAsync waits until the reader
            // frees a slot, so acknowledgements slow down and no delete is dropped.
            var deleteOptions = new BoundedChannelOptions(5000)
            {
                SingleWriter = false,
                SingleReader = true,
                FullMode = BoundedChannelFullMode.Wait
            };
            return Channel.CreateBounded<DeleteMessage>(deleteOptions);
        });

        // Background service performing the batched deletes
        builder.Services.AddHostedService<DeleteBackgroundService>();
    }

    // Minimal record for passing data to the background delete service
    public record DeleteMessage(Guid SourceConfigId, StorageBlobType StorageBlobType);
}
