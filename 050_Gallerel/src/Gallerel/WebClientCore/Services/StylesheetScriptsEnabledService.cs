/*
 * Answers whether stylesheet scripts are enabled by reading a system parameter through
 * GetDataService and caching the answer in LazyCache for thirty seconds, keyed by the parameter's
 * route. GetAsync is the only entry point. ReadAsync is the cache factory, and it turns any
 * failure into false, so a read error is cached like any other answer and is asked again only
 * after the entry expires.
 */
using LazyCache;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClientCore.Services;

/// <summary>
/// True when a stylesheet may run scripts (MoR-131). Read from SYSTEM_PARAMETERS.
///
/// <para>
/// This is the server's second say on a script the client already welcomed. The client decides
/// whether to write a scripted stylesheet and whether to run on a host that carries one. This
/// decides whether <i>this</i> application will serve the stylesheet page with script allowed.
/// </para>
///
/// <para>
/// A client is not a boundary, so this may never weaken a real one: the sandbox directive, the
/// frame ancestors and the connect ceiling still hold with scripts on. A signed stylesheet is
/// still ignored by any build this flag does not reach, a stylesheet page still carries no
/// account scripts, and settings clear with no script at all never leave the browser. With this
/// off, the reference reads the stylesheet as an inert string, which is no stylesheet at all,
/// the client having refused first.
/// </para>
/// </summary>
public class StylesheetScriptsEnabledService
{
    /// <summary>
    /// Serves as both the request path and the cache key, so every caller using the same IAppCache
    /// shares one entry.
    /// </summary>
    private const string ParameterRoute = "api/systemParameters/StylesheetScriptsEnabled";
    private static readonly TimeSpan CacheDuration = TimeSpan.FromSeconds(30);

    private readonly GetDataService _getDataService;
    private readonly IAppCache _cache;
    private readonly ILogger<StylesheetScriptsEnabledService> _logger;

    public StylesheetScriptsEnabledService(
        GetDataService getDataService,
        IAppCache cache,
        ILogger<StylesheetScriptsEnabledService> logger)
    {
        _getDataService = getDataService;
        _cache = cache;
        _logger = logger;
    }

    public Task<bool> GetAsync()
    {
        // The expiry is absolute and computed at the call that adds the entry: an entry added at
        // time t is dropped at t plus 30 seconds however often it is read, so a changed parameter
        // shows within about thirty seconds.
        return _cache.GetOrAddAsync(ParameterRoute, ReadAsync, DateTimeOffset.Now.Add(CacheDuration));
    }

    private async Task<bool> ReadAsync()
    {
        try
        {
            // An unreachable API and any exception from ToBolean both land in the catch below.
            ApiCollection collection = await _getDataService.GetDataInApiCollection(ParameterRoute);
            return collection.ToBolean();
        }
        catch (Exception ex)
        {
            // An unreadable parameter must not switch a control on. Off is the safe answer.
            _logger.LogWarning(ex, "Could not read StylesheetScriptsEnabled; Stylesheet scripts stay off.");
            return false;
        }
    }
}
