using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.FileSource.Handlers;
using Gallerel.Agent.PickupService.Sources.FileSource.Helpers;
using Gallerel.Agent.PickupService.Sources.FileSource.LogProcessor;

namespace Gallerel.Agent.PickupService.Sources.FileSource.Extensions;

/// <summary>
/// Provides extension methods for registering file source services in the application.
/// </summary>
public static class FileExtensions
{
    /// <summary>
    /// Configures and registers all file source services and handler pipeline components with dependency injection.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder instance.</param>
    public static void ConfigureFileSourceServices(this WebApplicationBuilder builder)
    {
        // Register Services
        builder.Services.AddSingleton<FileSourceService>();
        // One FileHelper instance is shared by every file handler and service.
        builder.Services.AddSingleton<FileHelper>();

        // Log processor and handlers
        builder.Services.AddSingleton<ILogProcessor, FileLogProcessor>();
        // Each interface registration creates its own singleton. Two FileHandler instances exist,
        // each with its own config dictionary and change subscription.
        builder.Services.AddSingleton<IErrorHandler, FileHandler>();
        builder.Services.AddSingleton<ILogAcknowledgementHandler, Handlers.FileHandler>();
    }
}
