/*
 * Registers the services that build a Swagger/OpenAPI document for the app: endpoint explorer
 * metadata, Newtonsoft serialization support, and one document named v1.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;

namespace Gallerel.WebAPICore.DependencyInjection;

public static class SwaggersExtensions
{
    /// <summary>
    /// Call this before the builder builds the app, because services can't be added after that.
    /// </summary>
    public static void AddSwagger(this WebApplicationBuilder builder)
    {
        builder.Services.AddEndpointsApiExplorer(); // Required for minimal API explorer metadata.

        builder.Services.AddSwaggerGenNewtonsoftSupport(); // Required for Newtonsoft support.

        builder.Services.AddSwaggerGen(swaggerGenOptions =>
        {
            swaggerGenOptions.SwaggerDoc("v1", new OpenApiInfo { Version = "v1", Title = "Gallerel Web Api" });
        }
        );

    }
}
