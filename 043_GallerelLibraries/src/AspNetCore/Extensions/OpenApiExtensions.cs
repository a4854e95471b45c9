/*
 * Sets up API documentation in two stages. Service registration adds the built-in OpenAPI
 * generator with custom transformers, Swashbuckle generation with example and operation filters,
 * and forwarded-header options. The pipeline stage serves Swagger UI and the Scalar reference,
 * both reading the document at /swagger/v1/swagger.json. The two registration entry points differ
 * only in whether an X-ApiKey header scheme is declared and required, and MapOpenApiConfiguration
 * needs one of them to have run first.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Gallerel.Libraries.AspNetCore.Swagger;
using Scalar.AspNetCore;
using Swashbuckle.AspNetCore.Filters;
using System.Collections.Generic;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    public static class OpenApiExtensions
    {
        /// <summary>
        /// Configure ASP.NET Core OpenAPI, Swagger and Scalar
        /// </summary>
        public static IServiceCollection AddOpenApiConfiguration(this IServiceCollection services)
        {
            return services.AddOpenApiConfigurationInternal(includeApiKey: false);
        }

        /// <summary>
        /// Configure ASP.NET Core OpenAPI, Swagger and Scalar with X-ApiKey security definitions.
        /// </summary>
        public static IServiceCollection AddOpenApiConfigurationWithApiKey(this IServiceCollection services)
        {
            return services.AddOpenApiConfigurationInternal(includeApiKey: true);
        }

        private static IServiceCollection AddOpenApiConfigurationInternal(this IServiceCollection services, bool includeApiKey)
        {
            // Both generators get a handler for raw JSON request bodies, the built-in one as an
            // operation transformer and Swashbuckle as an operation filter, so both documents
            // describe such bodies. Circular-reference schema handling is added only to the
            // built-in generator, and API collection responses only to Swashbuckle.
            services.AddOpenApi(options =>
            {
                options.AddDocumentTransformer<GallerelOpenApiTransformer>();
                options.AddSchemaTransformer<CircularReferenceSchemaTransformer>();
                options.AddOperationTransformer<RawJsonRequestBodyOperationTransformer>();
            });

            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Only the forwarded host and scheme are honoured, not the client address; this
                // configures the options that UseForwardedHeaders reads in the pipeline.
                options.ForwardedHeaders = ForwardedHeaders.XForwardedHost |
                                           ForwardedHeaders.XForwardedProto;
            });

            services.AddSwaggerGen(config =>
            {
                // Full type names as schema ids keep types with the same name in different
                // namespaces from colliding in one document.
                config.CustomSchemaIds(type => type.FullName);
                config.ExampleFilters();

                config.OperationFilter<RawJsonRequestBodyOperationFilter>();
                config.OperationFilter<ApiCollectionResponseOperationFilter>();

                if (includeApiKey)
                {
                    // The scheme is named ApiKey; the requirement below refers to it by that exact
                    // name, so the two must change together.
                    config.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.ApiKey,
                        In = ParameterLocation.Header,
                        Name = "X-ApiKey",
                        Description = "API Key needed to access the endpoints"
                    });

                    // The requirement is added for the whole document with an empty scope list, so
                    // every operation shows the key as required.
                    config.AddSecurityRequirement(doc =>
                    {
                        var requirement = new OpenApiSecurityRequirement();
                        requirement.Add(new OpenApiSecuritySchemeReference("ApiKey", doc), []);
                        return requirement;
                    });

                }
            });

            return services;
        }

        /// <summary>
        /// Configure Swagger and Scalar in the pipeline
        /// </summary>
        public static WebApplication MapOpenApiConfiguration(this WebApplication app, string apiTitle)
        {
            // The Scalar reference endpoint is marked anonymous, so it opens without
            // authentication.
            app.MapScalarApiReference(config =>
            {
                config.Servers = new List<ScalarServer>(); // Will only find the base url of the OpenAPI definition, the url is NOT used
                    // Scalar is pointed at the same document route as Swagger UI and given a C#
                    // HttpClient code sample by default.
                    config
                    .WithTitle(apiTitle)
                    .WithDefaultHttpClient(ScalarTarget.CSharp, ScalarClient.HttpClient)
                    .WithOpenApiRoutePattern("/swagger/v1/swagger.json")
                    .EnableDarkMode();
            }).AllowAnonymous()
            ;

            app.UseSwagger();
            // Swagger UI is pointed at the shared document route, with syntax highlighting off,
            // the agate theme set and example models shown by default.
            app.UseSwaggerUI(config =>
            {
                config.SwaggerEndpoint($"/swagger/v1/swagger.json", apiTitle);
                config.ConfigObject.AdditionalItems.Add("syntaxHighlight", false);
                config.ConfigObject.AdditionalItems.Add("theme", "agate");
                config.DefaultModelRendering(Swashbuckle.AspNetCore.SwaggerUI.ModelRendering.Model);
                config.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
                // A depth of -1 hides the models section; operations start collapsed, and a filter
                // box and request durations are shown.
                config.DefaultModelsExpandDepth(-1);
                config.DisplayRequestDuration();
                config.EnableFilter();
            });

            app.UseForwardedHeaders();
            // The built-in document is mapped at the route both UIs use and its output cached; the
            // caching takes effect only if output caching is registered and enabled in the host.
            app.MapOpenApi("/swagger/v1/swagger.json").CacheOutput();

            return app;
        }
    }
}
