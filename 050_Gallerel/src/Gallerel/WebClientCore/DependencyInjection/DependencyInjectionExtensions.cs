/*
 * Registers the web client's services, script and stylesheet bundles and a CORS policy on the host
 * builder. AddGallerelWebClientCoreServices adds a per-scope ActivePartsSettings that is built by
 * fetching feature data over HTTP, one shared LazyCache cache, and the scoped data, article,
 * repository, API-helper and branding services. AddWebOptimizer defines the minified bundles with
 * every cache switched off. AddCors adds an open named policy. These methods only register
 * services; the app must still enable the matching middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

using WebOptimizer;
using WebOptimizer.Processors;

using NUglify;
using NUglify.JavaScript;

using System;
using System.Collections.Generic;

using Gallerel.WebClientCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Bundles;
using LazyCache;

namespace Gallerel.WebClientCore.DependencyInjection;

public static class DependencyInjectionExtensions
{
    /// <summary>
    /// Returns the same builder so that calls can be chained. The settings factory runs the first
    /// time ActivePartsSettings is resolved in a scope, not at startup, so each scope that uses it
    /// makes one HTTP call.
    /// </summary>
    public static Microsoft.Extensions.Hosting.IHostApplicationBuilder AddGallerelWebClientCoreServices(this Microsoft.Extensions.Hosting.IHostApplicationBuilder builder)
    {
        // Build active settings.
        builder.Services.AddScoped(sp =>
        {
            var clientFactory = sp.GetRequiredService<System.Net.Http.IHttpClientFactory>();
            // Requires an HTTP client registered under the name WebApiClient.
            var httpClient = clientFactory.CreateClient("WebApiClient");

            // Blocks the resolving thread until the response arrives, because a service factory
            // delegate cannot be awaited. A transport failure throws here, and because it is not
            // caught, resolving the service fails.
            var httpResponseMessage = httpClient.GetAsync(GallerelFeaturesHelper.URL).GetAwaiter().GetResult();

            // Any status outside 2xx gives a helper built from an empty list, so consumers get a
            // usable object with no feature entries instead of null.
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                return new ActivePartsSettings()
                {
                    Helper = new GallerelFeaturesHelper(new List<KeyValuePair<string, int>>())
                };
            }

            // The body is read only on success, and its JSON text goes unchanged to the helper's
            // string constructor.
            var json = httpResponseMessage.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            return new ActivePartsSettings()
            {
                Helper = new GallerelFeaturesHelper(json)
            };
        });

        // A single CachingService instance is shared by all scopes and threads for the lifetime of
        // the app.
        builder.Services.AddSingleton<IAppCache>(sp =>
        {

            return new CachingService();
        });


        // Each of these services gets one instance per scope.
        builder.Services.AddScoped<GetDataService>();
        builder.Services.AddScoped<ArticleService>();
        builder.Services.AddScoped<RepositoryService>();

        builder.Services.AddScoped<CommonApiHelper>();
        builder.Services.AddScoped<BrandingService>();

        return builder;
    }

    /// <summary>
    /// Holds the feature helper. Because it is registered as scoped, a new holder, with a new
    /// fetch, is made for each scope.
    /// </summary>
    public class ActivePartsSettings
    {
        public GallerelFeaturesHelper Helper { get; set; }
    }

    /// <summary>
    /// Web Optimizer is a utility that is designed to easily create a pipeline and middleware for Minification and Bundling (CSS,JS)
    /// </summary>
    public static void AddWebOptimizer(this WebApplicationBuilder builder)
    {
        builder.Services.AddWebOptimizer(assetPipeline =>
        {
            // Minifies each script to a single line but keeps all local and function names,
            // removes no code and reorders no declarations. This keeps identifiers that other
            // scripts or markup refer to matching after bundling.
            var settings = new JsSettings
            {
                CodeSettings = new CodeSettings
                {
                    MinifyCode = true,
                    PreserveImportantComments = false,
                    OutputMode = OutputMode.SingleLine,

                    PreserveFunctionNames = true,
                    QuoteObjectLiteralProperties = false,
                    EvalTreatment = EvalTreatment.Ignore,
                    InlineSafeStrings = false,
                    LocalRenaming = LocalRenaming.KeepAll,
                    MacSafariQuirks = false,
                    RemoveFunctionExpressionNames = false,
                    RemoveUnneededCode = false,
                    StrictMode = false,
                    TermSemicolons = false,
                    ReorderScopeDeclarations = false
                }
            };

            assetPipeline.AddCssBundle("/css/bundle.css", "css/site.css");

            // Every script bundle uses the same settings and sends nosniff, so browsers keep to
            // the declared JavaScript content type instead of guessing one.
            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptChartJs().outputUrl, settings, GallerelBundles.ScriptChartJs().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptFontAwesomeJs().outputUrl, settings, GallerelBundles.ScriptFontAwesomeJs().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptMermaidJs().outputUrl, settings, GallerelBundles.ScriptMermaidJs().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsCodeMirrorJs().outputUrl, settings, GallerelBundles.ScriptsCodeMirrorJs().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsJsPlumbtoolkit().outputUrl, settings, GallerelBundles.ScriptsJsPlumbtoolkit().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsJquery().outputUrl, settings, GallerelBundles.ScriptsJquery().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            // Bundle base.js.
            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsBase().outputUrl, settings, GallerelBundles.ScriptsBase().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsRepository().outputUrl, settings, GallerelBundles.ScriptsRepository().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptBanner().outputUrl, settings, GallerelBundles.ScriptBanner().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsUser().outputUrl, settings, GallerelBundles.ScriptsUser().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddJavaScriptBundle(GallerelBundles.ScriptsAdmin().outputUrl, settings, GallerelBundles.ScriptsAdmin().scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

            assetPipeline.AddCssBundle(GallerelBundles.StylesCodeMirror().outputUrl, GallerelBundles.StylesCodeMirror().styles);

            assetPipeline.AddCssBundle(GallerelBundles.StylesBase().outputUrl, GallerelBundles.StylesBase().styles);

            assetPipeline.AddCssBundle(GallerelBundles.StylesPrint().outputUrl, GallerelBundles.StylesPrint().styles);

            var pluginBundle = GallerelBundles.GetPluginContentScripts();
            assetPipeline.AddJavaScriptBundle(pluginBundle.outputUrl, settings, pluginBundle.scripts).AddResponseHeader("X-Content-Type-Options", "nosniff");

        }, options =>
        {
            // With HTTP caching, memory caching and disk caching all off, every bundle request
            // runs the pipeline again and no cache headers are sent.
            options.EnableCaching = false;
            options.EnableDiskCache = false;
            // Tag helpers point to the bundle URL rather than emitting one reference per source
            // file.
            options.EnableTagHelperBundling = true;
            options.EnableMemoryCache = false;
            // A bundle whose sources match no files gets a not-found response instead of an empty
            // body.
            options.AllowEmptyBundle = false;
        });
    }

    public static void AddCors(this WebApplicationBuilder builder)
    {
        // The policy allows every origin, method and header. It takes effect only where the app
        // applies it by the name CorsPolicy.
        builder.Services.AddCors(options => options.AddPolicy("CorsPolicy", a => a.AllowAnyMethod().AllowAnyHeader().AllowAnyOrigin()));
    }
}
