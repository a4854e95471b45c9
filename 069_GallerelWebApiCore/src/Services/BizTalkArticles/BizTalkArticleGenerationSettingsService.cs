/*
 * Answers the wizard's configuration questions: the per-run document cap read from a system
 * parameter, the default tags and integration key pattern, the Document Profiles whose BizTalk
 * checklist is satisfied, and the applications found in one environment's route model.
 * GetSettingsAsync assembles these into one DTO by calling GetMaxArticlesPerRun, the lazy
 * SatisfyingProfiles filter and ApplicationOptions in turn. ResolveProfile serves generation
 * itself: it checks an explicitly requested profile, or falls back to the shipped one that
 * IsShippedFor identifies from its origin source and seed key. Nothing is kept between calls
 * beyond the injected managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Advertised server configuration for the wizard: the effective Article cap and the Document
/// Profiles a generated BizTalk document can adopt, each with its shipped flag resolved from
/// Generation Source/Key rather than guessed from the title.
/// </summary>
public sealed class BizTalkArticleGenerationSettingsService : IBizTalkArticleGenerationSettingsService
{
    /// <summary>Cap applied when the system parameter is missing or unreadable.</summary>
    public const int DefaultMaxArticlesPerRun = 50;

    /// <summary>
    /// Tags the generator proposes by default (exact Label Value names). The user may change
    /// them in the wizard.
    /// </summary>
    private static readonly string[] DefaultTags = new[] { "Source: BizTalk" };

    private readonly SystemParameterManager _systemParameters;
    private readonly ArticleManager _articles;
    private readonly DocumentProfilePartManager _parts;
    private readonly IBizTalkRouteSearchService _routes;
    private readonly ILogger<BizTalkArticleGenerationSettingsService> _logger;

    public BizTalkArticleGenerationSettingsService(
        SystemParameterManager systemParameters,
        ArticleManager articles,
        DocumentProfilePartManager parts,
        IBizTalkRouteSearchService routes,
        ILogger<BizTalkArticleGenerationSettingsService> logger)
    {
        // Every dependency is required, so a missing one fails at construction rather than on
        // first use.
        _systemParameters = systemParameters ?? throw new ArgumentNullException(nameof(systemParameters));
        _articles = articles ?? throw new ArgumentNullException(nameof(articles));
        _parts = parts ?? throw new ArgumentNullException(nameof(parts));
        _routes = routes ?? throw new ArgumentNullException(nameof(routes));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public int GetMaxArticlesPerRun()
    {
        try
        {
            var parameter = _systemParameters.GetByKey(SystemParameterKeys.BizTalkArticleGenerationMaxPerRun);

            // Only a positive integer is accepted: a missing parameter, "abc", "0" or "-3" all
            // yield 50, while "120" yields 120.
            return int.TryParse(parameter?.Value, out var configured) && configured > 0 ? configured : DefaultMaxArticlesPerRun;
        }
        catch (Exception exception)
        {
            // A failing read is logged and replaced by the default cap, so the settings call still
            // returns a value.
            _logger.LogWarning(exception, "Could not read system parameter {Key}; using {Default}.",
                SystemParameterKeys.BizTalkArticleGenerationMaxPerRun, DefaultMaxArticlesPerRun);

            return DefaultMaxArticlesPerRun;
        }
    }

    /// <inheritdoc />
    public async Task<BizTalkArticleGenerationSettingsDto> GetSettingsAsync(long logAgentValueId, CancellationToken ct = default)
    {
        // Profiles are grouped by kind in ordinal order, with the shipped profile of each kind
        // first (the descending sort puts true before false), then ordered by title ignoring case.
        // ArticleId can be dereferenced because SatisfyingProfiles skips profiles without an id.
        var settings = new BizTalkArticleGenerationSettingsDto
        {
            MaxArticlesPerRun = GetMaxArticlesPerRun(),
            DefaultIntegrationKeyPattern = "^(?i)([a-z]{1,4}[-_ ]?\\d{3,4}[a-z]?)",
            DefaultTags = DefaultTags.ToList(),
            Profiles = SatisfyingProfiles()
                .Select(entry => new BizTalkArticleProfileOptionDto
                {
                    ProfileKind = entry.Checklist.ProfileKind,
                    ArticleId = entry.Article.ArticleId!.Value,
                    Title = entry.Article.Title,
                    Slug = entry.Article.Slug,
                    IsShipped = IsShippedFor(entry.Article, entry.Checklist.ProfileKind),
                    IsBinding = entry.Checklist.IsBinding,
                })
                .OrderBy(option => option.ProfileKind, StringComparer.Ordinal)
                .ThenByDescending(option => option.IsShipped)
                .ThenBy(option => option.Title, StringComparer.OrdinalIgnoreCase)
                .ToList(),
            LogAgentDefaults = null,
        };

        // Applications offered by the wizard: the effective model's Applications plus the
        // Application each Receive Port references.
        var (model, _) = await _routes.GetRoutesAsync(logAgentValueId, ct);

        // Only the model from the route search is used. ApplicationOptions is static, so the same
        // list can be built from any model.
        settings.Applications = ApplicationOptions(model);

        return settings;
    }

    /// <summary>
    /// Catalog entries as offered to the wizard: every catalog Application plus the Application
    /// each Receive Port references, sorted by name.
    /// </summary>
    public static List<BizTalkArticleApplicationOptionDto> ApplicationOptions(BizTalkEnvironmentModel model)
    {
        // Keys compare ignoring case, so a port that references "Orders" counts toward a catalog
        // application named "ORDERS" instead of creating a second entry. Blank names are never
        // added.
        var options = new Dictionary<string, BizTalkArticleApplicationOptionDto>(StringComparer.OrdinalIgnoreCase);

        foreach (var application in model.Applications)
        {
            if (!string.IsNullOrWhiteSpace(application.Name))
            {
                options[application.Name] = new BizTalkArticleApplicationOptionDto
                {
                    Name = application.Name,
                    IsSystem = application.IsSystem,
                };
            }
        }

        foreach (var port in model.ReceivePorts.Where(p => !string.IsNullOrWhiteSpace(p.ApplicationName)))
        {
            if (!options.TryGetValue(port.ApplicationName, out var option))
            {
                // A port whose application is not in the catalog still produces an option, with
                // IsSystem left at its default.
                option = new BizTalkArticleApplicationOptionDto { Name = port.ApplicationName };
                options[port.ApplicationName] = option;
            }

            // Counts accumulate per application: three ports on one application give it a
            // ReceivePortCount of 3.
            option.ReceivePortCount++;
        }

        // The final order is ordinal, so uppercase names sort before lowercase ones even though
        // keys were matched ignoring case.
        return options.Values.OrderBy(option => option.Name, StringComparer.Ordinal).ToList();
    }

    /// <inheritdoc />
    public (Article Article, string? FailureReason) ResolveProfile(string profileKind, int? requestedProfileId)
    {
        // On failure the Article element is null despite its non-nullable type, so callers must
        // test FailureReason first. An unknown profile kind is refused before any lookup.
        var contract = GeneratorProfileContracts.FindByProfileKind(profileKind);

        if (contract == null)
        {
            return (null!, $"'{profileKind}' is not a generated document kind.");
        }

        if (requestedProfileId.HasValue)
        {
            var requested = TryGetArticle(requestedProfileId.Value);

            // An explicitly requested id is never replaced by the shipped profile: a missing,
            // deleted or non-profile article is refused outright.
            if (requested == null || requested.DocumentType != ArticleDocumentType.DocumentProfile || requested.IsDeleted)
            {
                return (null!, $"Document Profile {requestedProfileId.Value} does not exist.");
            }

            var checklist = _parts.GetContract(requestedProfileId.Value);

            // The checklist must exist, name the same kind (compared ignoring case) and report
            // every required Section Key as present.
            if (checklist == null || !string.Equals(checklist.ProfileKind, profileKind, StringComparison.OrdinalIgnoreCase))
            {
                return (null!, $"Document Profile '{requested.Title}' does not serve {profileKind} documents.");
            }

            if (!checklist.IsSatisfied)
            {
                return (null!, $"Document Profile '{requested.Title}' lacks the required Section Keys {string.Join(", ", checklist.MissingRequired)}.");
            }

            return (requested, null);
        }

        // The shipped profile is resolved from its Gallerel origin marker. Never from the title:
        // a user may rename the shipped profile, and the match must survive that.
        var shipped = _articles
            .GetAll(documentType: ArticleDocumentType.DocumentProfile)
            .FirstOrDefault(profile => IsShippedFor(profile, profileKind));

        // Without a requested id, the first Document Profile marked as shipped for this kind is
        // used. If none matches, the failure message names the seed key to restore.
        if (shipped != null)
        {
            return (shipped, null);
        }

        return (null!, $"The shipped {profileKind} Document Profile ({contract.SeedKey}) is missing; redeploy the configuration database or pick a profile.");
    }

    /// <summary>
    /// GetById reports absence with InvalidOperationException; this turns that into null so
    /// ResolveProfile can give a plain "does not exist" reason. Other exceptions still propagate.
    /// </summary>
    private Article? TryGetArticle(int articleId)
    {
        try
        {
            return _articles.GetById(articleId);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Lazily yields top-level Document Profiles (no ParentId) that have an id and a satisfied
    /// checklist whose generator is BizTalk. Each profile costs one GetContract call when the
    /// sequence is enumerated.
    /// </summary>
    private IEnumerable<(Article Article, GeneratorContractChecklist Checklist)> SatisfyingProfiles()
    {
        foreach (var profile in _articles.GetAll(documentType: ArticleDocumentType.DocumentProfile))
        {
            if (profile?.ArticleId == null || profile.ParentId != null)
            {
                continue;
            }

            var checklist = _parts.GetContract(profile.ArticleId.Value);

            if (checklist != null && string.Equals(checklist.Generator, "BizTalk", StringComparison.OrdinalIgnoreCase)
                && checklist.IsSatisfied)
            {
                yield return (profile, checklist);
            }
        }
    }

    /// <summary>
    /// A profile counts as shipped for a kind only when its Generation Source is Gallerel and its
    /// Generation Key equals that kind's seed key, both compared ignoring case. An unknown kind
    /// always gives false.
    /// </summary>
    private static bool IsShippedFor(Article profile, string profileKind)
    {
        var contract = GeneratorProfileContracts.FindByProfileKind(profileKind);

        return contract != null
            && string.Equals(profile.GenerationSource, "Gallerel", StringComparison.OrdinalIgnoreCase)
            && string.Equals(profile.GenerationKey, contract.SeedKey, StringComparison.OrdinalIgnoreCase);
    }
}
