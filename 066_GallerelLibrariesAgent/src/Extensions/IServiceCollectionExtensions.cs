/*
 * Provides the startup helpers an agent host calls to wire up its services. Category types,
 * collectors, keyed processors, lifecycle trackers and the processing background services go into
 * the service collection. Builder-level helpers add shared scoped services with Serilog, a hybrid
 * cache, and a bounded channel that carries union-typed data from many writers to one reader.
 * Processors are keyed by pipeline name, so any key used to resolve them must match the string
 * given at registration. UseSwaggerUI configures the API explorer and maps the cached OpenAPI
 * document on the built application.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Factories;
using Gallerel.Libraries.Agent.Services;
using Gallerel.Libraries.Agent.Settings;
using Serilog;
using Serilog.Settings.Configuration;
using System.Threading.Channels;

namespace Gallerel.Libraries.Agent.Extensions;

public static class IServiceCollectionExtensions
{
	/// <summary>
	/// Registers the concrete type and maps the interface onto it, so resolving CATEGORYTYPES and
	/// resolving ICategoryTypeService yield the same singleton instance.
	/// </summary>
	public static IServiceCollection AddCategoryTypes<CATEGORYTYPES>(this IServiceCollection services) where CATEGORYTYPES : class, ICategoryTypeService
	{
		services.AddSingleton<CATEGORYTYPES>();
		// The factory returns the concrete registration. Registering the interface with its own
		// implementation type would create a second, separate singleton.
		services.AddSingleton<ICategoryTypeService>(sp => sp.GetRequiredService<CATEGORYTYPES>());

		return services;
	}
	public static IServiceCollection AddCollector<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS>(this IServiceCollection services) where COLLECTOR : class, IDataCollector<UNIONTYPE, SETTINGS> where COLLECTORBACKGROUNDSERVICE : class, IHostedService where UNIONTYPE : UnionTypeBase<SOURCETYPE> where SOURCETYPE : System.Enum
	{
		// The collector is registered only under its concrete type, so consumers must ask for
		// COLLECTOR rather than IDataCollector.
		services.AddSingleton<COLLECTOR>();
		services.AddHostedService<COLLECTORBACKGROUNDSERVICE>();

		return services;
	}
	public static IServiceCollection AddProcessor<PROCESSOR, UNIONTYPE, SOURCETYPE>(this IServiceCollection services, string pipelineType) where PROCESSOR : class, IDataProcessor<UNIONTYPE, SOURCETYPE> where UNIONTYPE : UnionTypeBase<SOURCETYPE> where SOURCETYPE : System.Enum
	{
		// The key lets several processors for the same union and source types live side by side.
		// If one key is registered twice, the later registration is the one resolved.
		services.AddKeyedSingleton<IDataProcessor<UNIONTYPE, SOURCETYPE>, PROCESSOR>(serviceKey: pipelineType);
		return services;
	}
	public static IServiceCollection AddBatchProcessor<BATCHPROCESSOR, UNIONTYPE, SOURCETYPE>(this IServiceCollection services, string pipelineType) where BATCHPROCESSOR : class, IBatchProcessor<UNIONTYPE, SOURCETYPE> where UNIONTYPE : UnionTypeBase<SOURCETYPE> where SOURCETYPE : Enum
	{
		// Uses the same keyed scheme as AddProcessor, but for batch processors.
		services.AddKeyedSingleton<IBatchProcessor<UNIONTYPE, SOURCETYPE>, BATCHPROCESSOR>(serviceKey: pipelineType);
		return services;
	}
	public static IServiceCollection AddResourceLifecycleTracker<TKey>(this IServiceCollection services)
	{
		// Creates one tracker per TKey for the whole application.
		services.AddSingleton<IResourceLifecycleTracker<TKey>, ResourceLifecycleTracker<TKey>>();

		return services;
	}
	public static IServiceCollection AddProcessingServices<MONITORUNIONTYPE, LOGUNIONTYPE, SOURCETYPE, SETTINGS>(this IServiceCollection services)
		where MONITORUNIONTYPE : UnionTypeBase<SOURCETYPE>
		where LOGUNIONTYPE : UnionTypeBase<SOURCETYPE>
		where SOURCETYPE : Enum

	{
		services.AddHostedService<MonitoringDataProcessorsBackgroundService<MONITORUNIONTYPE, SOURCETYPE>>();
		services.AddHostedService<LoggingDataProcessorsBackgroundService<LOGUNIONTYPE, SOURCETYPE>>();

		// Monitoring data gets DataProcessorFactory and logging data gets BatchProcessorFactory,
		// each as one shared instance.
		services.AddSingleton<DataProcessorFactory<MONITORUNIONTYPE, SOURCETYPE>>();
		services.AddSingleton<BatchProcessorFactory<LOGUNIONTYPE, SOURCETYPE>>();

		// ISourceFactory is bound only to the monitoring union type.
		services.AddSingleton<ISourceFactory, SourceFactory<MONITORUNIONTYPE, SOURCETYPE>>();

		return services;
	}
	public static WebApplicationBuilder AddCommonAgentServices<REMOTECONFIGURATIONSERVICE>(this WebApplicationBuilder builder) where REMOTECONFIGURATIONSERVICE : class, IRemoteConfigJsonService
	{
		// Both services are scoped, with one instance per request scope, so a singleton must
		// create a scope to use them.
		builder.Services.AddScoped<IRemoteConfigJsonService, REMOTECONFIGURATIONSERVICE>();
		builder.Services.AddScoped<IDiagnosticsService, DiagnosticsService>();

		builder.Host.UseSerilog((context, configuration) =>
		{
			// Serilog settings come from "Logging:LogLevel" instead of Serilog's default "Serilog"
			// section.
			ConfigurationReaderOptions options = new ConfigurationReaderOptions
			{
				SectionName = "Logging:LogLevel"
			};
			configuration
				.ReadFrom.Configuration(context.Configuration, options);
		});

		return builder;
	}
	public static WebApplicationBuilder AddHybridCacheForAgent(this WebApplicationBuilder builder, TimeSpan? defaultExpiration = null)
	{
		// Entries without their own options expire after defaultExpiration, or after one hour when
		// none is given; for example, TimeSpan.FromMinutes(5) gives five minutes.
		builder.Services.AddHybridCache(cacheOptions => cacheOptions.DefaultEntryOptions = new HybridCacheEntryOptions { Expiration = defaultExpiration ?? TimeSpan.FromHours(1) });
		builder.Services.AddSingleton<ICacheService, HybridCacheService>();

		return builder;
	}
	public static WebApplicationBuilder AddDataProcessingChannel<UNIONTYPE, DATAPIPELINECONFIGURATION, SOURCETYPE>(this WebApplicationBuilder builder, string settingsSection)
		where UNIONTYPE : UnionTypeBase<SOURCETYPE>
		where DATAPIPELINECONFIGURATION : class, IPipelinesConfiguration
		where SOURCETYPE : Enum
	{
		// The section is bound once here only to size the channel, so the capacity is fixed at
		// startup. The Configure call below registers the same section for options consumers.
		var resultConfig = builder.Configuration.GetSection(settingsSection).Get<DATAPIPELINECONFIGURATION>();

		builder.Services.Configure<DATAPIPELINECONFIGURATION>(builder.Configuration.GetSection(settingsSection));

		// Capacity is ChannelCapacity, or 2000 when the section cannot be bound. Many writers
		// share one reader, and when the channel is full, writers wait instead of dropping items.
		var options = new BoundedChannelOptions(resultConfig?.ChannelCapacity ?? 2000)
		{
			SingleWriter = false,
			SingleReader = true,
			FullMode = BoundedChannelFullMode.Wait
		};

		var channel = Channel.CreateBounded<UNIONTYPE>(options);
		// Writer and reader are registered separately for the same channel, so producers inject
		// ChannelWriter and the single consumer injects ChannelReader.
		builder.Services.AddSingleton(channel.Writer);
		builder.Services.AddSingleton(channel.Reader);

		return builder;
	}
	public static WebApplication UseSwaggerUI(this WebApplication app, string apiTitle)
	{
		app.UseSwaggerUI(config =>
		{
			// The relative "v1/swagger.json" is resolved against the UI page's own path and points
			// at the document that MapOpenApi maps below.
			config.SwaggerEndpoint("v1/swagger.json", apiTitle);
			config.ConfigObject.AdditionalItems.Add("syntaxHighlight", false);
			config.ConfigObject.AdditionalItems.Add("theme", "agate");
			config.DefaultModelRendering(Swashbuckle.AspNetCore.SwaggerUI.ModelRendering.Model);
			config.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.List);
			// A value of -1 hides the schemas section of the UI.
			config.DefaultModelsExpandDepth(-1);
			config.DisplayRequestDuration();
			config.EnableFilter();
		}
		);

		// Forwarded headers take effect only for middleware and endpoints added after this call.
		app.UseForwardedHeaders();

		// Cache the OpenAPI JSON endpoint output
		app.MapOpenApi(pattern: "/swagger/v1/swagger.json").CacheOutput();

		app.UseWhen(context => context.Request.Path.StartsWithSegments("/swagger"), appBuilder => appBuilder.Use(async (ctx, next) => await next()));

		return app;
	}
}
