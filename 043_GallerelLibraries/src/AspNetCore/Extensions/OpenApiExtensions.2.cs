/*
 * Wires up API documentation in two phases. AddOpenApiConfiguration or its API-key variant
 * registers the OpenAPI document generator, forwarded-header options and Swashbuckle generation at
 * service setup. MapOpenApiConfiguration then adds the Scalar and Swagger UIs and serves the
 * generated document at /swagger/v1/swagger.json. Both UIs read that one route, so the route
 * strings in MapOpenApiConfiguration must stay in step.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using Gallerel.Libraries.AspNetCore.Swagger;
using Scalar.AspNetCore;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class OpenApiExtensions
{
    public static IServiceCollection AddOpenApiConfiguration(this IServiceCollection services)
    {
        return AddOpenApiConfigurationInternal(services, includeApiKey: false);
    }

    public static IServiceCollection AddOpenApiConfigurationWithApiKey(this IServiceCollection services)
    {
        return AddOpenApiConfigurationInternal(services, includeApiKey: true);
    }

    /// <summary>
    /// Both public entry points share this method; includeApiKey only adds the header-based
    /// security scheme and requirement.
    /// </summary>
    private static IServiceCollection AddOpenApiConfigurationInternal(this IServiceCollection services, bool includeApiKey)
    {
        services.AddOpenApi(options =>
        {
            options.AddDocumentTransformer<GallerelOpenApiTransformer>();
            options.AddSchemaTransformer<CircularReferenceSchemaTransformer>();
        });

        // To be able to extract correct URI when calling web site using nginx support, otherwise http request sent to Azure App Service will be used instead.
        services.Configure<ForwardedHeadersOptions>(options =>
        {
            // Only the forwarded host and scheme are honoured, and these are the values the
            // request URI helpers read; the forwarded client address is not applied.
            options.ForwardedHeaders = ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto;
        });

        services.AddSwaggerGen(config =>
        {
            // Full type names as schema ids keep same-named types from different namespaces from
            // colliding.
            config.CustomSchemaIds(type => type.FullName);
            config.ExampleFilters();

            if (includeApiKey)
            {
                config.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme()
                {
                    Type = SecuritySchemeType.ApiKey,
                    In = ParameterLocation.Header,
                    Name = "X-ApiKey",
                    Description = "API Key needed to access the endpoints"
                });

                // The requirement is added at document level with an empty scope list, so every
                // operation is shown as needing the X-ApiKey header.
                config.AddSecurityRequirement(doc => new()
                {
                    [new OpenApiSecuritySchemeReference("ApiKey", doc)] = []
                });
            }
        });

        return services;
    }

    public static WebApplication MapOpenApiConfiguration(this WebApplication app, string apiTitle)
    {
        app.MapScalarApiReference(config =>
        {
            config.Servers = [];

            config.WithTitle(apiTitle)
                  .WithDefaultHttpClient(ScalarTarget.CSharp, ScalarClient.HttpClient)
                  .WithOpenApiRoutePattern("/swagger/v1/swagger.json")
                  .WithDarkMode(true);
        }).AllowAnonymous();

        app.UseSwagger();

        app.UseSwaggerUI(config =>
        {
            config.SwaggerEndpoint("/swagger/v1/swagger.json", apiTitle);

            config.ConfigObject.AdditionalItems.Add("syntaxHighlight", false);
            config.ConfigObject.AdditionalItems.Add("theme", "agate");

            config.DefaultModelRendering(ModelRendering.Model);
            config.DocExpansion(DocExpansion.None);
            // -1 hides the models section, and DocExpansion None leaves all operations collapsed.
            config.DefaultModelsExpandDepth(-1);
            config.DisplayRequestDuration();
            config.EnableFilter();
        });

        app.UseForwardedHeaders();

        // The built-in OpenAPI document is served on the route both UIs point at, with output
        // caching applied to the response.
        app.MapOpenApi("/swagger/v1/swagger.json").CacheOutput();

        return app;
    }
}
