/*
 * Registers the web API's services in the dependency injection container and defines a named CORS
 * policy that admits any origin, method and header. Most services are scoped, so each request gets
 * its own instance, while the IAppCache is a singleton shared by every request. The Mermaid
 * renderer is added with TryAddScoped, so a renderer registered before this method runs keeps
 * precedence over the unavailable fallback.
 */
using LazyCache;

using Microsoft.Extensions.DependencyInjection.Extensions;

using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.DependencyInjection
{
    public static class DependencyInjectionExtensions
    {
        public static void AddGallerelWebApiCoreServices(this WebApplicationBuilder builder)
        {
            // Fails fast on a null builder before any registration is attempted.
            ArgumentNullException.ThrowIfNull(builder);

            builder.Services.AddScoped<UserAccessHelper>();
            // The factory runs on first resolution only; that one CachingService then serves all
            // scopes for the application's lifetime.
            builder.Services.AddSingleton<IAppCache>(sp => new CachingService());
            builder.Services.AddScoped<MonitorViewService>();
            builder.Services.AddScoped<LogViewService>();
            builder.Services.AddScoped<IC4DiagramSetSecurityService, C4DiagramSetSecurityService>();
            builder.Services.AddScoped<ProductKeyService>();
            builder.Services.AddScoped<Filters.C4DiagramExportCacheFilter>();
            builder.Services.AddScoped<Filters.C4DiagramAccessRequiredFilter>();
            builder.Services.AddScoped<Filters.MapifyFeatureRequiredFilter>();
            builder.Services.AddScoped<GetDataService>();
            builder.Services.AddScoped<PermissionsService>();
            builder.Services.AddScoped<ResourceService>();
            builder.Services.AddScoped<CustomMetaDataService>();
            builder.Services.AddScoped<CacheService>();
            builder.Services.AddScoped<UserService>();
            builder.Services.AddScoped<CustomValueService>();
            builder.Services.AddScoped<PluginsService>();
            builder.Services.AddScoped<WidgetService>();
            builder.Services.AddScoped<Gallerel.WebApiCore.Helper.ExportHelper>();
            builder.Services.AddScoped<Helper.BrandingPluginHelper>();
            // TryAddScoped adds this fallback only when no IMermaidRenderingService is registered
            // yet.
            builder.Services.TryAddScoped<IMermaidRenderingService, Gallerel.WebAPICore.Services.UnavailableMermaidRenderingService>();

            builder.Services.AddMemoryCache();
        }

        /// <summary>
        /// Inside the lambda, the parameter named builder is the CORS policy builder and shadows
        /// the WebApplicationBuilder, so the inner AddCors call is the framework one on
        /// IServiceCollection. The policy only takes effect where middleware or endpoints refer to
        /// it by the name "CorsPolicy".
        /// </summary>
        public static void AddCors(this WebApplicationBuilder builder)
        {
            ArgumentNullException.ThrowIfNull(builder);

            builder.Services.AddCors(options =>
            {
                options.AddPolicy("CorsPolicy",
                    builder =>
                {
                    // An any-origin policy cannot also allow credentials in ASP.NET Core, so
                    // credentialed cross-origin requests are not covered by it.
                    builder
                        .AllowAnyMethod()
                        .AllowAnyHeader()
                        .AllowAnyOrigin();
                });
            });
        }
    }
}
