/*
 * Answers whether an endpoint name exists in a remote database by paging through its filtered
 * endpoint list under a single time budget. CheckAsync first derives the service root from the
 * view, then probes the local cache for an earlier Found answer, and skips when the credential was
 * refused with 403 today. Only then does it create an HTTP client and let FindExactMatchAsync read
 * the pages. Only a Found answer is cached, so NotFound and Unavailable are worked out again on
 * every call. Every failure becomes Unavailable, with warnings throttled to once a day per key
 * through _logged. Reset clears both day dictionaries, so denials and log suppression start over.
 */
namespace Gallerel.Agent.NonEvents.Services;

using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Default <see cref="IEndpointNameCheckService"/> - one bounded, cached lookup of the
/// configured database. It carries its own state (cached found answers, per-day denial
/// and log tracking), and it pages through the whole database - the full scan can be slow.
/// </summary>
public sealed class EndpointNameCheckService : IEndpointNameCheckService
{
    /// <summary><c>numberOfItems</c> the agent asks Gallerel for per page.</summary>
    public const int PageSize = 200;

    /// <summary>
    /// Upper bound on pages read per scan. 25 * 200 = 5,000 Endpoints; a scan that cannot
    /// finish inside this bound is reported as incomplete and never as "Endpoint name not found".
    /// </summary>
    public const int MaxPages = 25;

    /// <summary>
    /// Time-boxes a whole scan (every page together), so a slow database cannot stall the
    /// entire poll. <see cref="CheckAsync"/> links it with the polling cancellation token,
    /// so a soft stop is still honoured immediately.
    /// </summary>
    public static readonly TimeSpan CheckBudget = TimeSpan.FromSeconds(10);

    /// <summary>
    /// How long a confirmed "the database has this name" answer stays valid. A short TTL
    /// limits how long a stale answer is used before Gallerel is asked about the list again.
    /// </summary>
    public static readonly TimeSpan FoundCacheDuration = TimeSpan.FromMinutes(20);

    /// <summary>Cache tag for the found answers (lowercase, no whitespace).</summary>
    public const string CacheTag = "endpointnames";

    /// <summary>
    /// Found answers are forced local-only. <see cref="HybridCacheEntryFlags.DisableDistributedCache"/>
    /// stops L2 reads at the source, so a distributed cache value can never resurrect a
    /// found name the database no longer has.
    /// </summary>
    private static readonly CacheEntryOptions FoundCacheOptions = new()
    {
        Expiration = FoundCacheDuration,
        LocalCacheExpiration = FoundCacheDuration,
        Flags = HybridCacheEntryFlags.DisableDistributedCache,
        Tags = [CacheTag],
    };

    /// <summary>
    /// Reads the local cache only: nothing is stored, the distributed cache is not used,
    /// and the factory is never called.
    /// </summary>
    private static readonly CacheEntryOptions ProbeOptions = new()
    {
        Flags = HybridCacheEntryFlags.DisableLocalCacheWrite
              | HybridCacheEntryFlags.DisableDistributedCacheRead
              | HybridCacheEntryFlags.DisableDistributedCacheWrite
              | HybridCacheEntryFlags.DisableUnderlyingData,
    };

    /// <summary>How long one verification scan is allowed to run (see <see cref="CheckBudget"/>).</summary>
    public TimeSpan Budget { get; init; } = CheckBudget;

    // The day a credential was refused with 403, and the day a log key was last written.
    // Both are cleared by Reset.
    private readonly ConcurrentDictionary<string, DateTime> _denied = new(StringComparer.Ordinal);
    /// <summary>
    /// Maps a log key, built from credentialsKey plus a reason suffix, to the last day it was
    /// written. An entry from an earlier day lets the message log again.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _logged = new(StringComparer.Ordinal);

    private readonly ILogApiClientFactory _logApiClientFactory;
    private readonly ICacheService _cacheService;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<EndpointNameCheckService> _logger;

    /// <summary>Initializes a new instance of the <see cref="EndpointNameCheckService"/> class.</summary>
    public EndpointNameCheckService(
        ILogApiClientFactory logApiClientFactory,
        ICacheService cacheService,
        TimeProvider timeProvider,
        ILogger<EndpointNameCheckService> logger)
    {
        this._logApiClientFactory = logApiClientFactory;
        this._cacheService = cacheService;
        this._timeProvider = timeProvider;
        this._logger = logger;
    }

    /// <inheritdoc />
    public void Reset()
    {
        // After this, a credential refused earlier today is tried again, and every throttled
        // warning can log once more.
        this._denied.Clear();
        this._logged.Clear();
    }

    /// <summary>
    /// Pages through the database behind <paramref name="view" />
    /// and asks whether <paramref name="name" /> is one of its Endpoints.
    /// </summary>
    /// <param name="view">The view whose database is checked - its URI and credentials.</param>
    /// <param name="name">The Endpoint name to look for.</param>
    /// <param name="cancellationToken">The polling cancellation token.</param>
    /// <returns>
    /// <see cref="EndpointNameCheckOutcome.Found"/> when a page contains an Endpoint with
    /// that name (including deleted ones, which still have a row). When the whole
    /// list has been read without finding it, the outcome is <see cref="EndpointNameCheckOutcome.NotFound"/>.
    /// Every incomplete outcome is <see cref="EndpointNameCheckOutcome.Unavailable"/>.
    /// </returns>
    public async Task<EndpointNameCheckOutcome> CheckAsync(IBaseView view, string name, CancellationToken cancellationToken)
    {
        // Throws before any cache or network work if the poll is already stopping.
        cancellationToken.ThrowIfCancellationRequested();

        var root = ServiceRoot(view);
        // A URI without an "/api/" segment after its first character is never scanned. Every call
        // for such a view answers Unavailable, and nothing is logged.
        if (root is null)
        {
            return EndpointNameCheckOutcome.Unavailable;
        }

        // The cache is keyed per database AND per credential, so a positive answer for one
        // credential never decides the verdict for a view with another one.
        var credentialsKey = root + "|" + LogApiClientFactory.CredentialFingerprint(view);
        // The name is upper-cased so that "Orders" and "ORDERS" share one entry. This matches the
        // case-insensitive comparison used when pages are scanned.
        var foundKey = $"{CacheTag}|{credentialsKey}|{name.ToUpperInvariant()}";

        // A cheap probe of the exact cache entry (no database, no network) gives
        // an L1 hit; the forced-off distributed flags keep it local-only like the write.
        var cached = await this._cacheService
            .GetOrCreateAsync(
                foundKey,
                static _ => ValueTask.FromResult(false),
                ProbeOptions,
                cancellationToken)
            .ConfigureAwait(false);

        // With DisableUnderlyingData, a miss yields false, the default of bool, so only a stored
        // true returns Found.
        if (cached)
        {
            return EndpointNameCheckOutcome.Found;
        }

        // Days are compared by local date. A denial recorded yesterday no longer matches after
        // midnight local time, so the check is tried again.
        var today = this._timeProvider.GetLocalNow().Date;
        if (this._denied.TryGetValue(credentialsKey, out var deniedOn) && deniedOn == today)
        {
            return EndpointNameCheckOutcome.Unavailable;
        }

        var listUri = root + "/api/EndPoints";

        // One time budget for the whole scan, not per page. The budget is time-boxing,
        // not a caller cancellation, so it is caught and reported as incomplete; a real
        // caller cancellation still propagates.
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The budget token fires after Budget elapses, and it also fires as soon as the caller's
        // token is cancelled, because the two are linked.
        budget.CancelAfter(this.Budget);

        try
        {
            // Creating the client counts against the same budget. The client is disposed when the
            // try block ends, whatever the outcome.
            using var httpClient = await this._logApiClientFactory.CreateClientAsync(view, listUri, budget.Token).ConfigureAwait(false);

            // FindExactMatchAsync can itself record a 403 denial and write its own throttled
            // warnings. It reports those cases as Unavailable rather than throwing.
            var outcome = await this.FindExactMatchAsync(httpClient, root, listUri, name, credentialsKey, today, budget.Token).ConfigureAwait(false);
            if (outcome == EndpointNameCheckOutcome.Found)
            {
                // The write uses the caller's token, not the budget. A Found answer that arrives
                // just before the budget expires is therefore still stored, while a stopping poll
                // still cancels it.
                await this._cacheService
                    .SetAsync(
                        foundKey,
                        true,
                        FoundCacheOptions,
                        cancellationToken)
                    .ConfigureAwait(false);
            }

            return outcome;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Soft stop.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Reached when the budget expires while the caller's token is still live, and also for
            // any other cancellation that does not come from the caller. The "|budget" suffix
            // keeps this warning's daily throttle separate from the other failure keys.
            this.LogOncePerDay(credentialsKey + "|budget", today, () =>
                this._logger.LogWarning(
                    "Endpoint name check against {ServiceRoot} did not finish within {Budget}. " +
                    "Endpoint names still match; a misspelled name is not reported until the Web API answers in time.",
                    root, this.Budget));
            return EndpointNameCheckOutcome.Unavailable;
        }
        catch (FlowSearchRequestException ex)
        {
            // Throttling is keyed on the exception's Reason, so each distinct reason logs once per
            // day for each credential.
            this.LogOncePerDay(credentialsKey + "|" + ex.Reason, today, () =>
                this._logger.LogWarning(
                    "Endpoint name check against {ServiceRoot} skipped: {Reason}. " +
                    "Endpoint names still match; a misspelled name is not reported until this is fixed. {Message}",
                    root, ex.Reason, ex.Message));
            return EndpointNameCheckOutcome.Unavailable;
        }
        catch (HttpRequestException ex)
        {
            // Keying on HttpRequestError means a connection failure and a name-resolution failure
            // each log once per day, even when their messages differ.
            this.LogOncePerDay(credentialsKey + "|" + ex.HttpRequestError, today, () =>
                this._logger.LogWarning(
                    "Endpoint name check against {ServiceRoot} failed: {Message}. " +
                    "Endpoint names still match; a misspelled name is not reported until the Web API answers.",
                    root, ex.Message));
            return EndpointNameCheckOutcome.Unavailable;
        }
        catch (Exception ex)
        {
            // Defensive only: this check must never take down the polling loop or hide a name.
            // Keyed on the exception type, not the message: a message changes every call and
            // would log on every poll instead of once a day.
            this.LogOncePerDay(credentialsKey + "|" + ex.GetType().FullName, today, () =>
                this._logger.LogError(ex,
                    "Endpoint name check against {ServiceRoot} failed unexpectedly. Endpoint names still match.",
                    root));
            // This also catches the JsonException thrown for a response without 'Collection', and
            // a Name value that cannot be read as a string.
            return EndpointNameCheckOutcome.Unavailable;
        }
    }

    /// <summary>
    /// Pages down the whole list until the name shows up, the list ends, or a bound is
    /// reached.
    /// </summary>
    private async Task<EndpointNameCheckOutcome> FindExactMatchAsync(
        HttpClient httpClient,
        string root,
        string listUri,
        string name,
        string credentialsKey,
        DateTime today,
        CancellationToken cancellationToken)
    {
        // read accumulates items across pages and is compared with the server's total to recognise
        // the last page.
        var read = 0;
        var page = 1;

        while (page <= MaxPages)
        {
            // The server-side filter narrows the list, but a row only counts as a match when its
            // name equals the requested one exactly, ignoring case.
            var uri = QueryHelpers.AddQueryString(
                listUri,
                new Dictionary<string, string>
                {
                    ["filter"] = name,
                    ["includeDeleted"] = "true",
                    ["numberOfItems"] = PageSize.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ["page"] = page.ToString(System.Globalization.CultureInfo.InvariantCulture),
                });

            // Each response is disposed at the end of its loop iteration, before the next page is
            // requested.
            using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                // 403, not 401: the credentials are accepted, but the account has no
                // read access to 'Repository: End Points' and no Administrator role - so the
                // name look-up is denied for the rest of the day. Logged at Warning, not Error,
                // because retrying cannot fix it.
                if (this._denied.TryGetValue(credentialsKey, out var deniedOn) && deniedOn == today)
                {
                    return EndpointNameCheckOutcome.Unavailable;
                }

                // The indexer overwrites any earlier day, so only the most recent refusal date is
                // kept.
                this._denied[credentialsKey] = today;
                this._logger.LogWarning(
                    "Endpoint name check against {ServiceRoot} was refused with 403 Forbidden: the account the agent connects as needs read access to 'Repository: End Points' (or the Administrator role) to look Endpoint names up. " +
                    "Endpoint names still match; a misspelled name is not reported, and the check is not tried again today.",
                    root);

                return EndpointNameCheckOutcome.Unavailable;
            }

            if (!response.IsSuccessStatusCode)
            {
                // Throttling is keyed on the numeric status, so a 500 and a 503 on the same day
                // each log once.
                this.LogOncePerDay(credentialsKey + "|" + (int)response.StatusCode, today, () =>
                    this._logger.LogWarning(
                        "Endpoint name check against {ServiceRoot} returned {StatusCode}. " +
                        "Endpoint names still match; a misspelled name is not reported until the Web API answers.",
                        root, (int)response.StatusCode));
                return EndpointNameCheckOutcome.Unavailable;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // Parsing invalid JSON, or a body without 'Collection', throws JsonException, which
            // CheckAsync logs under the exception type's key.
            var collection = JsonNode.Parse(json)?["Collection"]
                ?? throw new JsonException("The endpoint list response has no 'Collection'.");

            // A missing or non-array 'Items' is treated as an empty page.
            var items = collection["Items"] as JsonArray ?? new JsonArray();
            read += items.Count;

            if (items.Any(item => string.Equals(
                    item?["Data"]?["Name"]?.GetValue<string>(),
                    name,
                    StringComparison.OrdinalIgnoreCase)))
            {
                return EndpointNameCheckOutcome.Found;
            }

            // Pagination.TotalNumberOfItemsAvailable: the item count after the filter, but
            // before page and numberOfItems are applied.
            var total = TotalOf(collection);
            // With a total of 450, pages of 200, 200 and 50 bring read to 200, 400 and 450. The
            // third page satisfies read >= total and ends with NotFound. Without a total, only a
            // page shorter than 200 counts as the last one.
            var lastPage = total.HasValue ? read >= total.Value : items.Count < PageSize;
            if (lastPage)
            {
                return EndpointNameCheckOutcome.NotFound;
            }

            // When the server gives no total, a full page cannot prove there is more, so the scan
            // stops as incomplete. An empty page that still leaves read below the total also stops
            // the scan, so it cannot spin on empty pages.
            if (!total.HasValue || items.Count == 0)
            {
                break;
            }

            page++;
        }

        // Reached after 25 full pages, for example when the total is 5001, or via the break above.
        // The key is per credential, not per name, so the warning names only the first name
        // affected that day.
        this.LogOncePerDay(credentialsKey + "|incomplete", today, () =>
            this._logger.LogWarning(
                "Endpoint name check against {ServiceRoot} for '{EndpointName}' could not read the whole endpoint list ({PageSize} per page, at most {MaxPages} pages). " +
                "Endpoint names still match; the name is not reported as missing.",
                root, name, PageSize, MaxPages));

        return EndpointNameCheckOutcome.Unavailable;
    }

    /// <summary>Total number of items available for the requested list, from the pagination block.</summary>
    private static int? TotalOf(JsonNode collection)
        => collection["Pagination"]?["TotalNumberOfItemsAvailable"] is JsonValue total
         && total.TryGetValue(out int value)
            ? value
            : null;

    /// <summary>
    /// Logs at most once per day per key, so the every-poll-cycle caller can never turn a
    /// recurring condition into log spam without also hiding the first occurrence.
    /// </summary>
    private void LogOncePerDay(string key, DateTime today, System.Action log)
    {
        // An entry from an earlier day does not match today's date, so each key can log once per
        // day.
        if (this._logged.TryGetValue(key, out var loggedOn) && loggedOn == today)
        {
            return;
        }

        this._logged[key] = today;
        log();
    }

    /// <summary>
    /// The Web API base address of the configured service: everything before <c>/api/</c>.
    /// <c>GET /api/EndPoints?filter=&lt;name&gt;&amp;includeDeleted=true</c> is used to find
    /// an Endpoint by name. Returns <c>null</c> when the URI has no <c>/api/</c> segment:
    /// the check is skipped rather than guessed.
    /// </summary>
    internal static string? ServiceRoot(IBaseView view)
    {
        if (string.IsNullOrWhiteSpace(view.URI))
        {
            return null;
        }

        // For "/svc/api/v1" the index is 4, so the root is "/svc". For "/api/v1" the index is 0,
        // which returns null.
        var index = view.URI.IndexOf("/api/", StringComparison.OrdinalIgnoreCase);

        return index > 0
            ? view.URI[..index]
            : null;
    }
}
