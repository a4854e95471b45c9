/*
 * Registers a fixed set of built-in search field plugins in the dependency injection container and
 * syncs each one with a stored expression-type record. RegisterPlugins adds one singleton factory
 * per plugin. The container runs a factory the first time that registration is resolved. Each
 * factory builds its plugin and passes it to RegisterPlugin, which loads every stored expression
 * type, matches one by PluginGUID, and then updates it if its metadata changed or inserts a new
 * record. The plugin receives the stored id and is returned, paired with its record, as a
 * ProcessingPlugin. All factories share one correlation id, created when RegisterPlugins runs.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Plugin.SearchField.FlatFile.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeJson;
using Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeXpath;
using Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes;
using Gallerel.Service.LoggingServiceCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Gallerel.Service.LoggingServiceCore.DependencyInjection;

/// <summary>
/// Extension methods for dependency injection of SearchField plugins,
/// used for search field processing in the Logging Service.
/// </summary>
public static class RegisterPluginsExtensions
{
    /// <summary>
    /// This extension method registers the SearchField plugins for use in the Logging Service.
    /// All plugins are built into the binary and registered here directly (no DLL scanning).
    /// </summary>
    /// <param name="services">The service collection. <see cref="IServiceCollection"/></param>
    /// <returns>The original service collection. <see cref="IServiceCollection"/></returns>
    public static IServiceCollection RegisterPlugins(
        this IServiceCollection services)
    {
        // Created once here and captured by every factory closure, so all inserts and updates made
        // by these plugins carry the same correlation id, no matter when each singleton is first
        // resolved.
        var correlationId = SequentialGuid.NewSequentialGuid();

        // SearchField Plugins - GallerelJson (ver 3)
        services.AddSingleton(sp =>
        {
            // Only this plugin is built through ActivatorUtilities, so its constructor arguments
            // are resolved from the provider. The others below are built with new and take no
            // dependencies.
            var plugin = ActivatorUtilities.CreateInstance<Gallerel.Plugin.SearchField.JSON.Formula>(sp);

            return RegisterPlugin(plugin, sp, correlationId);
        });

        // SearchField Plugins - XPath (ver 2)
        services.AddSingleton(sp =>
        {
            // Each AddSingleton call adds another ProcessingPlugin registration instead of
            // replacing the previous one. Resolving an IEnumerable of ProcessingPlugin yields all
            // of them in this order, while resolving a single ProcessingPlugin yields only the
            // last one added.
            var plugin = new XPathWithRegEx();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new XPathOnWrappedXPath();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new XPathOnMessageContext();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new XPath();

            return RegisterPlugin(plugin, sp, correlationId);
        });

        // SearchField Plugins - Regex (ver 2)
        services.AddSingleton(sp =>
        {
            var plugin = new RegEx();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new RegExOnMessageContext();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new RegExWithCapturingGroups();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new RegExOnMessageContextWithCapturingGroups();

            return RegisterPlugin(plugin, sp, correlationId);
        });

        // SearchField Plugins - SearchFieldExpressionTypes.JSON (ver 2)
        services.AddSingleton(sp =>
        {
            var plugin = new JSON();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new JSONBase64DecodeJson();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new JSONBase64DecodeXpath();

            return RegisterPlugin(plugin, sp, correlationId);
        });

        // SearchField Plugins - SearchFieldExpressionTypes.FlatFile (ver 2)
    
        services.AddSingleton(sp =>
        {
            var plugin = new FlatFileCsv();

            return RegisterPlugin(plugin, sp, correlationId);
        });
        services.AddSingleton(sp =>
        {
            var plugin = new FlatFileFixedWidth();

            return RegisterPlugin(plugin, sp, correlationId);
        });

        // Returns the same collection so the call can be chained with other registrations.
        return services;
    }

    /// <summary>
    /// Using the SearchFieldManager to get the Plugin- and make persistence if needed.
    /// Add-Update.
    /// </summary>
    /// <typeparam name="T">The plugin type which must implement <see cref="ISearchFieldExpressionTypeBase"/>. <see cref="ISearchFieldExpressionTypeBase"/></typeparam>
    /// <param name="plugin">The plugin to register. <see cref="ISearchFieldExpressionTypeBase"/></param>
    /// <param name="sp">The <see cref="IServiceProvider"/>.</param>
    /// <param name="correlationId">The correlation ID as <see cref="Guid"/>.</param>
    /// <returns>The processing plugin <see cref="ProcessingPlugin"/></returns>
    private static ProcessingPlugin RegisterPlugin<T>(
        T plugin,
        IServiceProvider sp,
        Guid correlationId)
        where T : ISearchFieldExpressionTypeBase
    {
        // Create a new scope to resolve Scoped services (SearchFieldManager is Scoped)
        using var scope = sp.CreateScope();
        // SearchFieldManager is taken from the temporary scope, which is disposed when this method
        // returns, so the manager must not be kept past registration. The logger comes from the
        // root provider and is typed to the concrete plugin class.
        var searchFieldManager = scope.ServiceProvider.GetRequiredService<SearchFieldManager>();
        var logger = sp.GetRequiredService<ILogger<T>>();

        try
        {

            SearchFieldExpressionType? searchFieldExpressionType = null;
            IEnumerable<SearchFieldExpressionType> searchFieldExpressionTypes = Enumerable.Empty<SearchFieldExpressionType>();
            // Stays true until the load succeeds and controls the retry loop below.
            var loop = true;

            while (loop)
            {
                try
                {
                    // Any exception from the load is swallowed, and the call is retried after one
                    // second. There is no retry limit, so the resolving thread blocks here until
                    // the load succeeds.
                    searchFieldExpressionTypes =
                        searchFieldManager.GetAllSearchFieldExpressionTypes(true, -1, -1, "");

                    loop = false;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                }
            }

            // Returns null when no record has this plugin's GUID. It throws
            // InvalidOperationException when two or more records share the GUID, and that
            // exception is handled by the first catch below.
            searchFieldExpressionType =
                searchFieldExpressionTypes
                    .SingleOrDefault(d => d.Assembly.PluginGUID == plugin.PluginGUID);

            if (searchFieldExpressionType is not null)
            {
                // Check if changed due to merge or update
                if (!Strings.Compare(searchFieldExpressionType.Description, plugin.Description) ||
                    !Strings.Compare(searchFieldExpressionType.WebSite, plugin.WebSite) ||
                    !Strings.Compare(searchFieldExpressionType.SettingsSchema, plugin.SettingsSchema) ||
                    !Strings.Compare(searchFieldExpressionType.Name, plugin.Name))
                {
                    // Runs only when at least one of the four fields differs, and then all four
                    // are overwritten together. The local is replaced by Update's result, so the
                    // id read below comes from what the manager returned.
                    searchFieldExpressionType.Description = plugin.Description;
                    searchFieldExpressionType.WebSite = plugin.WebSite;
                    searchFieldExpressionType.SettingsSchema = plugin.SettingsSchema;
                    searchFieldExpressionType.Name = plugin.Name;

                    searchFieldExpressionType =
                        searchFieldManager.Update(searchFieldExpressionType, correlationId);
                }

                // A null id raises ArgumentNullException. That is not an
                // InvalidOperationException, so the general catch logs it and rethrows it.
                _ = plugin.SearchFieldExpressionTypeId = searchFieldExpressionType.SearchFieldExpressionTypeId ?? throw new ArgumentNullException(nameof(searchFieldExpressionType.SearchFieldExpressionTypeId));

                return new()
                {
                    Plugin = plugin,
                    SearchFieldExpressionType = searchFieldExpressionType,
                };
            }

            // We did not find the plugin in the config database - so we need to register it.
            var sfet = new SearchFieldExpressionType
            {
                WebSite = plugin.WebSite,
                Assembly = { Version = plugin.Version, PluginGUID = plugin.PluginGUID },
                SettingsSchema = plugin.SettingsSchema,
                Name = plugin.Name,
                Description = plugin.Description,
                IsActive = true,
                IsDeleted = false,
            };

            // The inserted record is returned by Insert, and its id is copied onto the plugin. As
            // on the update path, a null id throws and is handled by the general catch.
            _ = plugin.SearchFieldExpressionTypeId = (searchFieldExpressionType =
                searchFieldManager.Insert(sfet, correlationId)).SearchFieldExpressionTypeId ?? throw new ArgumentNullException(nameof(searchFieldExpressionType.SearchFieldExpressionTypeId));

            return new()
            {
                Plugin = plugin,
                SearchFieldExpressionType = sfet,
            };
        }
        catch (InvalidOperationException ioEx)
        {
            // Catches the duplicate-GUID case from SingleOrDefault, along with any other
            // InvalidOperationException raised in the try block. The exception is logged as
            // critical and then rethrown, so resolving this singleton fails.
            logger.LogCritical(ioEx, "Gallerel Logging Service: Please check the SearchFieldExpressionTypes table in the Config database for PluginGUID duplication");

            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is logged with the plugin's runtime type and rethrown unchanged,
            // so the error reaches whatever resolved the service.
            logger.LogCritical(ex, "Gallerel Logging Service: Error while registering the {plugin} plugin", plugin.GetType());

            throw;
        }
    }
}
