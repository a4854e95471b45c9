/*
 * Registers the API's request-scoped services, filters and helpers, one process-wide LazyCache
 * instance and the framework memory cache, and separately defines a named cross-origin policy.
 * Both methods only add registrations to the builder's service collection, so they must run before
 * the application is built.
 */
using LazyCache;
using Microsoft.AspNetCore.Builder;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebApiCore.Helper;
using Gallerel.WebAPICore.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using LibrariesCoreInterfaces = Gallerel.Libraries.Core.Interfaces;
using LibrariesAuthorizationServices = Gallerel.Libraries.Authorization.Services;

namespace Gallerel.WebAPICore.DependencyInjection
{
	public static class DependencyInjectionExtensions
	{
		/// <summary>
		/// Apart from the two caches, every registration here is scoped, so each request resolves
		/// its own instances and nothing held in them outlives that request.
		/// </summary>
		public static void AddGallerelWebApiCoreServices(this WebApplicationBuilder builder)
		{
			ArgumentNullException.ThrowIfNull(builder);

			// Add services to the container.
			builder.Services.AddScoped<UserAccessHelper>();

			// The factory creates one CachingService on first resolution, and all requests share
			// it, so entries stored in it outlive individual requests.
			builder.Services.AddSingleton<IAppCache>(_ => new CachingService(new Gallerel.Libraries.Common.Cache.KeyedMemoryCacheProvider(new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()))));

			builder.Services.AddScoped<MonitorViewService>();
			builder.Services.AddScoped<LogViewService>();
			builder.Services.AddScoped<LogViewSearchRestrictions>();
			builder.Services.AddScoped<LogViewMessageAccess>();
			builder.Services.AddScoped<IC4DiagramSetSecurityService, C4DiagramSetSecurityService>();
			builder.Services.AddScoped<ProductKeyService>();
			builder.Services.AddScoped<C4DiagramExportCacheFilter>();
			builder.Services.AddScoped<C4DiagramSetCacheFilter>();
			builder.Services.AddScoped<IC4RepositoryAccess, C4RepositoryAccess>();
			builder.Services.AddScoped<C4RepositoryAccessRequiredFilter>();
			builder.Services.AddScoped<C4DiagramAccessRequiredFilter>();
			builder.Services.AddScoped<MapifyFeatureRequiredFilter>();
			builder.Services.AddScoped<LibrariesAuthorizationServices.GetDataService>();
			builder.Services.AddScoped<LibrariesAuthorizationServices.PermissionsService>();
			builder.Services.AddScoped<ResourceService>();
			builder.Services.AddScoped<IArticleLinkReadAccess, ArticleLinkReadAccess>();
			builder.Services.AddScoped<ReadableConfigItemTypesService>();
			builder.Services.AddScoped<CustomMetaDataService>();
			builder.Services.AddScoped<CacheService>();
			builder.Services.AddScoped<LibrariesAuthorizationServices.UserService>();
			builder.Services.AddScoped<CustomValueService>();
			builder.Services.AddScoped<PluginsService>();
			builder.Services.AddScoped<WidgetService>();

			builder.Services.AddScoped<ExportHelper>();
			builder.Services.AddScoped<BrandingPluginHelper>();
			// TryAddScoped keeps any earlier registration of this interface, so a host that
			// registers a real renderer before calling this method keeps it; otherwise requests
			// get the unavailable fallback.
			builder.Services.TryAddScoped<LibrariesCoreInterfaces.IMermaidRenderingService, UnavailableMermaidRenderingService>();
			
			// Add memory cache
			builder.Services.AddMemoryCache();
		}

		/// <summary>
		/// Add CORS policy to the WebAPI.
		/// </summary>
		public static void AddCors(this WebApplicationBuilder builder)
		{
			ArgumentNullException.ThrowIfNull(builder);

			// Add CORS policy
			builder.Services.AddCors(options =>
			{
				// Any origin, method and header is accepted, but only where middleware or
				// endpoints refer to this exact policy name; ASP.NET Core does not allow
				// AllowAnyOrigin together with credentials.
				options.AddPolicy("CorsPolicy", a => { a.AllowAnyMethod().AllowAnyHeader().AllowAnyOrigin(); });
			});
		}
	}
}
