/*
 * Registers the Anypoint MQ source in dependency injection: the source service, its log processor,
 * and one handler class serving both the error and the acknowledgement roles.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Sources.AnypointMqSource.Handlers;
using Gallerel.Agent.PickupService.Sources.AnypointMqSource.LogProcessor;

namespace Gallerel.Agent.PickupService.Sources.AnypointMqSource.Extensions;

public static class FileName
{
	/// <summary>
	/// AnypointMqHandler is registered once per interface, so the container builds two separate
	/// singletons.
	/// </summary>
	public static void ConfigureAnypointMqSourceServices(this WebApplicationBuilder builder)
	{
		// Register AnypointMQ Service
		builder.Services.AddSingleton<AnypointMqSourceService>();

		// Register LogProcessor
		builder.Services.AddSingleton<ILogProcessor, AnypointMqLogProcessor>();

		// Register IErrorHandler
		builder.Services.AddSingleton<IErrorHandler, AnypointMqHandler>();

		// Register IAckHandler
		builder.Services.AddSingleton<ILogAcknowledgementHandler, AnypointMqHandler>();
	}
}
