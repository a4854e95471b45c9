/*
 * Turns {{ name }} tokens in article markdown into text. MacroRegex finds each token, and
 * IsAllowed checks it against the registered definitions and legacy aliases. IsContextBound and
 * HasContextFor decide whether an entity.*, resource.* or node.* token has data to use, and
 * Resolve maps the normalized name to a value read from a DocumentMacroContext. That context is
 * built before rendering: CreateArticleMacroContext or BuildExportContext fill the article values,
 * and ApplyResource adds resource values to the same instance. All state is static and read-only
 * once the type is initialized; AllowedMacroNames is built from Definitions and LegacyAliases, so
 * both must stay declared above it or the type initializer fails.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Central registry for the macros available when rendering markdown documentation
/// (published-document export), their categories, availability and help descriptions.
/// </summary>
public static class DocumentMacroRegistry
{
    // A generic token: any {{ name }} written in a document's markdown. Only names that resolve to
    // a registered macro are replaced - everything else (a literal Template variable, or markdown
    // that happens to contain braces) is left exactly as written.
    private static readonly System.Text.RegularExpressions.Regex MacroRegex = new(
        @"\{\{\s*([A-Za-z0-9_.-]+)\s*\}\}",
        System.Text.RegularExpressions.RegexOptions.Compiled);

    // Availability notes shown in the editor for each macro group.
    private const string Always = "Always";
    /// <summary>
    /// These strings are only shown as availability notes in the definitions. Whether a macro
    /// actually resolves is decided by its name prefix in IsContextBound and HasContextFor, not by
    /// this text.
    /// </summary>
    private const string ForEntity = "Rendered for a Repository entity: opened from a System, Service, Integration, Contract, Message Type, End Point or Domain page, or the Article's single linked entity, or the entity a C4 node is bound to";
    private const string ForResource = "Rendered for a monitoring Resource";
    private const string ForNode = "Rendered for a C4 diagram node";

    /// <summary>The Gallerel version the server process is running (shown by <c>product.version</c>).</summary>
    public static string RunningProductVersion { get; } = ReadRunningProductVersion();

    /// <summary>All registered macros with category, availability and a description for the editor UI.</summary>
    public static IReadOnlyList<DocumentMacroDefinition> GetAvailableDefinitions() => Definitions;

    /// <summary>True when the macro name is registered (case-insensitive).</summary>
    public static bool IsAllowed(string macroName)
    {
        // Null, empty or blank names are rejected here, before Normalize, which would throw on
        // null.
        if (string.IsNullOrWhiteSpace(macroName))
        {
            return false;
        }

        // Normalizing first makes " Article.Title " and "article.title" the same macro. The set
        // already ignores case, so only the trimming and the removal of inner spaces change the
        // outcome. Tokens found by MacroRegex never contain spaces, so that part matters only for
        // direct callers.
        var canonical = Normalize(macroName);
        // The set also holds the legacy aliases, so "currentyear" passes here even though it never
        // appears in GetAvailableDefinitions.
        return AllowedMacroNames.Contains(canonical);
    }

    /// <summary>
    /// True when the macro reads data bound to a page: a monitoring <c>resource.*</c>, a repository
    /// <c>entity.*</c> or a C4 diagram <c>node.*</c> value. These only resolve when the page supplies
    /// the matching context.
    /// </summary>
    public static bool IsContextBound(string macroName)
    {
        // Only the prefix is tested, not registration: an unregistered name such as
        // "entity.colour" also counts as context-bound. macroName must not be null, because
        // Normalize calls Trim on it.
        var canonical = Normalize(macroName);
        return canonical.StartsWith("entity.", System.StringComparison.Ordinal)
               || canonical.StartsWith("resource.", System.StringComparison.Ordinal)
               || canonical.StartsWith("node.", System.StringComparison.Ordinal);
    }

    /// <summary>
    /// True when a context-bound macro has data to resolve against in <paramref name="context"/>:
    /// an <c>entity.*</c> macro needs <see cref="DocumentMacroContext.HasEntityContext"/>,
    /// a <c>resource.*</c> macro <see cref="DocumentMacroContext.HasResourceContext"/>,
    /// a <c>node.*</c> macro <see cref="DocumentMacroContext.HasNodeContext"/>.
    /// Macros that are not context-bound are never considered "without context".
    /// </summary>
    public static bool HasContextFor(string macroName, DocumentMacroContext? context)
    {
        // Each prefix maps to its own flag, so a page with a Repository entity but no C4 node
        // still returns false for "node.name". A null context fails every context-bound prefix.
        var canonical = Normalize(macroName);

        if (canonical.StartsWith("entity.", System.StringComparison.Ordinal))
        {
            return context?.HasEntityContext == true;
        }

        if (canonical.StartsWith("resource.", System.StringComparison.Ordinal))
        {
            return context?.HasResourceContext == true;
        }

        if (canonical.StartsWith("node.", System.StringComparison.Ordinal))
        {
            return context?.HasNodeContext == true;
        }

        // Names without one of the three prefixes, registered or not, need no context, so date,
        // article and environment macros always pass.
        return true;
    }

    /// <summary>
    /// Resolves the context-bound macros (<c>entity.*</c>, <c>resource.*</c>, <c>node.*</c>) of a
    /// rendered page to their current text, for every macro whose context the page carries.
    /// </summary>
    /// <param name="context">The page's macro context.</param>
    /// <returns>Lower-case macro name → resolved text; empty when <paramref name="context"/> is <c>null</c>.</returns>
    public static IReadOnlyDictionary<string, string> ResolveContextBound(DocumentMacroContext? context)
    {
        // Ordinal comparison is enough because every key goes through Normalize and is therefore
        // lower-case.
        var values = new Dictionary<string, string>(System.StringComparer.Ordinal);

        // Without a context no flag can be set, so the result is an empty map rather than a map of
        // empty strings.
        if (context is null)
        {
            return values;
        }

        // Walking Definitions keeps this in step with the registry. A context with only
        // HasEntityContext set yields the seven entity.* entries, one with only resource context
        // the thirteen resource.* entries, and one with only node context the nine node.* entries.
        foreach (var definition in Definitions)
        {
            if (IsContextBound(definition.Name) && HasContextFor(definition.Name, context))
            {
                // Keys use the same lower-case spelling Resolve switches on. A value is an empty
                // string when the context lacks that field.
                values[Normalize(definition.Name)] = Resolve(definition.Name, context);
            }
        }

        return values;
    }

    /// <summary>
    /// Resolves registered macros to their text. Unknown names resolve to empty string.
    /// </summary>
    public static string Resolve(string macroName, DocumentMacroContext context)
    {
        // A null context is replaced by an empty one, so every field read below yields an empty
        // string instead of throwing.
        context ??= new DocumentMacroContext();
        var canonical = Normalize(macroName);

        // Aliases are mapped after normalization: "{{ currentDate }}" becomes "currentdate", then
        // "today", and prints the same as "{{ today }}".
        if (LegacyAliases.TryGetValue(canonical, out var target))
        {
            canonical = target;
        }

        // The clock is read on every call, so two date tokens in one document are resolved
        // separately and can differ if a minute boundary passes between them.
        var local = System.DateTime.Now;
        var utc = System.DateTime.UtcNow;

        // The switch matches only lower-case canonical names, and anything else falls to the empty
        // string, so a new definition needs a case here too or it always prints nothing. The
        // stored dates depend on DateTime.Kind: ToLocalTime treats an Unspecified value as UTC and
        // ToUniversalTime treats it as local, so the plain and .utc forms can fall on different
        // days.
        return canonical switch
        {
            "year" => local.Year.ToString(CultureInfo.InvariantCulture),
            "today" => local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "now" => local.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            "year.utc" => utc.Year.ToString(CultureInfo.InvariantCulture),
            "today.utc" => utc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "now.utc" => utc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            "article.title" => context.ArticleTitle ?? string.Empty,
            "article.description" => context.ArticleDescription ?? string.Empty,
            "article.id" => context.ArticleId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            "article.url" => context.ArticleUrl ?? string.Empty,
            "article.slug" => context.ArticleSlug ?? string.Empty,
            "article.updated" => context.ArticleUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                  ?? string.Empty,
            "article.updated.utc" => context.ArticleUpdated?.ToUniversalTime()
                                     .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                     ?? string.Empty,
            "article.created" => context.ArticleCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                  ?? string.Empty,
            "article.created.utc" => context.ArticleCreated?.ToUniversalTime()
                                     .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                     ?? string.Empty,
            "article.tags" => context.ArticleTags ?? string.Empty,
            "customername" => context.CustomerName ?? string.Empty,
            "environmentname" => context.EnvironmentName ?? string.Empty,
            "product.version" => context.ProductVersion ?? string.Empty,
            "currentuser.name" => context.CurrentUserName ?? string.Empty,
            "entity.name" => context.EntityName ?? string.Empty,
            "entity.type" => context.EntityType ?? string.Empty,
            "entity.id" => context.EntityId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            "entity.description" => context.EntityDescription ?? string.Empty,
            "entity.url" => context.EntityUrl ?? string.Empty,
            "entity.componenttype" => context.EntityComponentType ?? string.Empty,
            "entity.icon" => context.EntityIconHtml ?? string.Empty,
            "resource.name" => context.ResourceName ?? string.Empty,
            "resource.type" => context.ResourceType ?? string.Empty,
            "resource.environment" => context.ResourceEnvironment ?? string.Empty,
            "resource.category" => context.ResourceCategory ?? string.Empty,
            "resource.application" => context.ResourceApplication ?? string.Empty,
            "resource.description" => context.ResourceDescription ?? string.Empty,
            "resource.created" => context.ResourceCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                  ?? string.Empty,
            "resource.updated" => context.ResourceUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                  ?? string.Empty,
            "resource.created.utc" => context.ResourceCreated?.ToUniversalTime()
                                      .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                      ?? string.Empty,
            "resource.updated.utc" => context.ResourceUpdated?.ToUniversalTime()
                                      .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                      ?? string.Empty,
            "resource.agentname" => context.ResourceAgentName ?? string.Empty,
            "resource.logtext" => context.ResourceLogText ?? string.Empty,
            "resource.state" => context.ResourceState ?? string.Empty,
            "node.name" => context.NodeName ?? string.Empty,
            "node.type" => context.NodeType ?? string.Empty,
            "node.technology" => context.NodeTechnology ?? string.Empty,
            "node.componenttype" => context.NodeComponentType ?? string.Empty,
            "node.icon" => context.NodeIconHtml ?? string.Empty,
            "node.entity.name" => context.NodeEntityName ?? string.Empty,
            "node.entity.type" => context.NodeEntityType ?? string.Empty,
            "node.entity.description" => context.NodeEntityDescription ?? string.Empty,
            "node.entity.url" => context.NodeEntityUrl ?? string.Empty,
            _ => string.Empty
        };
    }

    /// <summary>
    /// Replaces document macros in markdown. When a referenced macro has no resolvable
    /// value in context, it resolves to empty string.
    /// </summary>
    public static string ResolveDocumentMacros(
        string markdown,
        DocumentMacroContext? context = null)
        => ResolveDocumentMacros(markdown, context, keepUnresolvedContextMacros: false, issues: null);

    /// <summary>
    /// Replaces document macros in markdown and reports the macros that could NOT be filled.
    /// <c>{{name}}</c> tokens that are not registered macros are <b>left verbatim</b> and reported as
    /// <see cref="ArticleCompositionIssueKind.TemplateVariable"/>; registered context-bound macros
    /// (<c>entity.*</c> / <c>resource.*</c> / <c>node.*</c>) are left verbatim when
    /// <paramref name="keepUnresolvedContextMacros"/> is set and the page has no matching context,
    /// and reported as <see cref="ArticleCompositionIssueKind.ContextMacro"/>; a registered macro
    /// resolving empty is <b>not</b> an issue.
    /// </summary>
    /// <param name="markdown">The markdown to resolve.</param>
    /// <param name="context">Resolution context; an empty context is used when omitted.</param>
    /// <param name="keepUnresolvedContextMacros">
    /// Preview mode: keep context-bound macros with no context in the page as written instead of
    /// erasing them silently.
    /// </param>
    /// <param name="issues">List to receive one entry per unresolved macro name; omitted by the export path.</param>
    public static string ResolveDocumentMacros(
        string markdown,
        DocumentMacroContext? context,
        bool keepUnresolvedContextMacros,
        ICollection<ArticleCompositionIssue>? issues)
    {
        // Null or empty input is returned unchanged, so a null markdown comes back as null rather
        // than as an empty string.
        if (string.IsNullOrEmpty(markdown))
        {
            return markdown;
        }

        context ??= new DocumentMacroContext();
        // The set lives for one call and ignores case, so "{{Foo}}" and "{{ foo }}" in the same
        // document give one issue, carrying the spelling met first.
        var reported = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        // The evaluator decides each token on its own, and its return value replaces the whole
        // match, braces and inner spaces included. Returning match.Value therefore leaves the
        // original text untouched.
        return MacroRegex.Replace(markdown, match =>
        {
            var name = match.Groups[1].Value;

            // This check runs before the context check, so an unregistered "{{ entity.colour }}"
            // is reported as a TemplateVariable even though its prefix is context-bound.
            if (!IsAllowed(name))
            {
                // Not a registered macro: a Template variable the composition did not fill
                // (or markdown that happens to contain braces) stays exactly as written.
                Report(issues, reported, ArticleCompositionIssueKind.TemplateVariable, name,
                        "Not a registered macro; an unfilled Template variable stays as written.");
                return match.Value;
            }

            // For example, "{{ node.name }}" on a page that has entity context but no node context
            // takes this branch. A token whose context is present falls through to Resolve.
            if (IsContextBound(name) && !HasContextFor(name, context))
            {
                // In preview the token stays visible, otherwise it vanishes,
                // since a printed "{{entity.name}}" reads like a bug.
                if (keepUnresolvedContextMacros)
                {
                    Report(issues, reported, ArticleCompositionIssueKind.ContextMacro, name,
                            "No Repository entity, Resource or C4 node context to resolve against; the token is kept.");
                    return match.Value;
                }

                // Nothing is added to issues in this branch, even when a list was passed, so
                // erased context tokens leave no report.
                return string.Empty;
            }

            // A registered macro always produces a value: empty when the context does not carry
            // it. That is the registry's normal behaviour, not a problem to report.
            return Resolve(name, context);
        });
    }

    /// <summary>
    /// Builds the document macro context for an article on the repository export path.
    /// </summary>
    /// <param name="article">The article being exported.</param>
    /// <param name="urlBase">The configured Repository host root.</param>
    /// <param name="systemParameter">Resolves a system parameter by key, e.g. <c>Environment</c>, <c>CustomerName</c>.</param>
    /// <param name="currentUserName">The signed-in user's name, or <c>null</c> when unauthenticated.</param>
    /// <returns>The context for <paramref name="article"/>.</returns>
    public static DocumentMacroContext BuildExportContext(
        Gallerel.Libraries.Model.Config.Article? article,
        string urlBase,
        System.Func<string, string> systemParameter,
        string currentUserName)
    {
        // The parameter is declared nullable, but a null article or a null systemParameter throws
        // ArgumentNullException before any context is built.
        System.ArgumentNullException.ThrowIfNull(article);
        System.ArgumentNullException.ThrowIfNull(systemParameter);

        var context = CreateArticleMacroContext(article);

        // Both values are stored exactly as the caller's lookup returns them; Resolve later turns
        // a null into an empty string.
        context.CustomerName = systemParameter(SystemParameterKeys.CustomerName);
        context.EnvironmentName = systemParameter(SystemParameterKeys.EnvironmentName);
        context.ProductVersion = RunningProductVersion;
        context.CurrentUserName = currentUserName;

        // Trailing slashes are removed so the paths below join with exactly one slash. A null
        // urlBase gives an empty root and therefore a path-only URL such as
        // "/Repository/Article/42".
        var root = (urlBase ?? string.Empty).TrimEnd('/');
        // A blank or whitespace slug falls back to the id route; any other slug uses the slug
        // route.
        context.ArticleUrl = string.IsNullOrWhiteSpace(article.Slug)
            ? $"{root}/Repository/Article/{article.ArticleId}"
            : root + "/Repository/ArticleBySlug?slug=" + article.Slug;

        return context;
    }

    /// <summary>
    /// The Resource an article export binds <c>resource.*</c> to: the explicitly requested resource id,
    /// otherwise the article's only linked Resource.
    /// </summary>
    /// <param name="article">The article being exported.</param>
    /// <param name="resourceId">The explicitly requested resource id, or <c>null</c>.</param>
    public static int? ResolveExportResourceId(
        Gallerel.Libraries.Model.Config.Article? article,
        int? resourceId)
    {
        // A null article throws even when resourceId is given, because this check runs first.
        System.ArgumentNullException.ThrowIfNull(article);

        if (resourceId.HasValue)
        {
            return resourceId;
        }

        // An explicit id always wins. Otherwise exactly one linked resource is needed: null
        // Resources, an empty list or two linked resources all give null.
        return article.Resources?.Count == 1 ? article.Resources[0].ResourceId : null;
    }

    /// <summary>
    /// The single Repository entity an article is about - the one <c>entity.*</c> macros bind to.
    /// Ambiguity resolves to nothing rather than guessing.
    /// </summary>
    /// <param name="links">The article's entity links; <c>null</c> is accepted.</param>
    /// <returns>The unique link of a kind <c>entity.*</c> macros bind to, else <c>null</c>.</returns>
    public static Gallerel.Libraries.Model.Config.RepositoryEntityInArticle? ResolveSubjectEntityLink(
        System.Collections.Generic.IEnumerable<Gallerel.Libraries.Model.Config.RepositoryEntityInArticle>? links)
    {
        // A null sequence gives the same result as an empty one.
        if (links is null)
        {
            return null;
        }

        Gallerel.Libraries.Model.Config.RepositoryEntityInArticle? subject = null;

        foreach (var link in links)
        {
            // Null links and kinds outside EntityMacroKinds are skipped, so they neither become
            // the subject nor cause ambiguity. Links of kinds System and Service together give
            // null, while a single System link among links of other kinds gives that System link.
            if (link is null || !IsEntityMacroKind(link.EntityType))
            {
                continue;
            }

            if (subject is not null)
            {
                return null; // More than one subject entity: refuse to guess.
            }

            subject = link;
        }

        return subject;
    }

    /// <summary>True for the entity kinds <c>entity.*</c> macros bind to.</summary>
    public static bool IsEntityMacroKind(Gallerel.Libraries.Model.Config.Types.ArticleLinkEntityType kind)
        => EntityMacroKinds.Contains(kind);

    /// <summary>
    /// This set holds the same seven kinds as the ForEntity note and the entity.type description.
    /// Adding a kind here makes ResolveSubjectEntityLink treat links of that kind as subjects for
    /// entity.* macros.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<ArticleLinkEntityType> EntityMacroKinds = new()
    {
        ArticleLinkEntityType.System,
        ArticleLinkEntityType.Service,
        ArticleLinkEntityType.Integration,
        ArticleLinkEntityType.Contract,
        ArticleLinkEntityType.MessageType,
        ArticleLinkEntityType.EndPoint,
        ArticleLinkEntityType.Domain
    };

    /// <summary>
    /// Copies a monitoring Resource into the macro context <c>resource.*</c> values bind to and returns it.
    /// </summary>
    public static DocumentMacroContext ApplyResource(DocumentMacroContext context, Gallerel.Libraries.Model.Config.Resource? resource)
    {
        // The context is required, but the resource may be null. In that case the context comes
        // back untouched, keeping any resource values set earlier.
        System.ArgumentNullException.ThrowIfNull(context);
        if (resource is null)
        {
            return context;
        }

        context.ResourceName = resource.Name;
        // The resource type is the text form of GetConfigItemType(), not a separate display name.
        context.ResourceType = resource.GetConfigItemType().ToString();
        context.ResourceEnvironment = resource.MonitorAgent?.Environment;
        context.ResourceCategory = resource.Category?.Name;
        context.ResourceApplication = resource.Application?.Name;
        context.ResourceDescription = resource.Description;
        // A default DateTime is stored as null, so resource.created and resource.updated print
        // nothing instead of the minimum date.
        context.ResourceCreated = resource.Created == default ? null : resource.Created;
        context.ResourceUpdated = resource.Changed == default ? null : resource.Changed;
        context.ResourceAgentName = resource.MonitorAgent?.Name;
        context.ResourceLogText = resource.LogText;
        // The state is stored as an already formatted label, so Resolve only copies text and never
        // needs the status code.
        context.ResourceState = ResourceStateLabel(resource.StatusCode);
        return context;
    }

    /// <summary>The Resource state text (<c>{{resource.state}}</c>) for a status code.</summary>
    public static string ResourceStateLabel(Gallerel.Libraries.Model.Config.MonitorStatusCode statusCode)
    {
        // Underscores become spaces and everything is lower-cased first, because ToTitleCase
        // leaves fully upper-case words unchanged. A name spelled like NO_DATA therefore ends as
        // "No Data".
        var words = statusCode.ToString().Replace("_", " ").ToLowerInvariant();
        // The invariant culture keeps the label identical whatever the server's locale.
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(words);
    }

    /// <summary>
    /// Builds the macro context of a published article - the ONE place that maps an
    /// <see cref="Gallerel.Libraries.Model.Config.Article"/> to <c>article.*</c> values. The
    /// environment-wide values (<c>customername</c>, <c>environmentname</c>) and the host-based
    /// <c>article.url</c> are layered on by the caller.
    /// </summary>
    public static DocumentMacroContext CreateArticleMacroContext(Gallerel.Libraries.Model.Config.Article? article)
    {
        // A null article gives an empty context, so every article.* macro resolves to an empty
        // string.
        if (article is null)
        {
            return new DocumentMacroContext();
        }

        // Changed, falling back to Created for articles that were never saved after creation.
        var updated = article.Changed != default ? (System.DateTime?)article.Changed
            : article.Created != default ? article.Created
            : null;

        // Created is copied only when it is set, so article.created stays empty for a default
        // value. Tags ["api", " ", null, "billing"] join to "api · billing", and an article with
        // no tags gives an empty string.
        return new DocumentMacroContext
        {
            ArticleTitle = article.Title,
            ArticleDescription = article.Description,
            ArticleId = article.ArticleId,
            ArticleSlug = article.Slug,
            ArticleCreated = article.Created == default ? null : article.Created,
            ArticleUpdated = updated,
            // Blank tag names never appear in {{ article.tags }}.
            ArticleTags = string.Join(" · ", (article.Tags ?? new System.Collections.Generic.List<Gallerel.Libraries.Model.Config.Tag>())
                .Where(tag => tag is not null && !string.IsNullOrWhiteSpace(tag.Name))
                .Select(tag => tag.Name))
        };
    }

    /// <summary>
    /// This is used only to build Definitions, which GetAvailableDefinitions returns to the editor.
    /// The example text is help for users and is never resolved here.
    /// </summary>
    private static DocumentMacroDefinition Define(
        string category,
        string availability,
        string name,
        string description,
        string example)
        => new()
        {
            Category = category,
            Availability = availability,
            Name = name,
            Description = description,
            Example = example
        };

    // De-duplicated by name: a token seen twice is one problem to fix in the source, reported once.
    private static void Report(
        ICollection<ArticleCompositionIssue>? issues,
        HashSet<string> reported,
        ArticleCompositionIssueKind kind,
        string token,
        string reason)
    {
        // With no issues list, nothing is recorded and the token is not marked as reported. A
        // token already in the set is skipped, so each name is reported at most once per call.
        if (issues is null || !reported.Add(token))
        {
            return;
        }

        // Token holds the raw name captured from the match, not its normalized form.
        issues.Add(new ArticleCompositionIssue { Kind = kind, Token = token, Reason = reason });
    }

    // Source of truth for the registered macros and their availability notes; also drives the editor toolbar UI.
    private static readonly IReadOnlyList<DocumentMacroDefinition> Definitions = new List<DocumentMacroDefinition>
    {
        Define("Date and time", Always, "year", "Current local year.", "{{ year }}"),
        Define("Date and time", Always, "today", "Current local date in yyyy-MM-dd format.", "{{ today }}"),
        Define("Date and time", Always, "now", "Current local timestamp in yyyy-MM-dd HH:mm format.", "{{ now }}"),
        Define("Date and time", Always, "year.utc", "Current UTC year.", "{{ year.utc }}"),
        Define("Date and time", Always, "today.utc", "Current UTC date in yyyy-MM-dd format.", "{{ today.utc }}"),
        Define("Date and time", Always, "now.utc", "Current UTC timestamp in yyyy-MM-dd HH:mm format.", "{{ now.utc }}"),
        Define("Article", Always, "article.title", "Title of the article being rendered.", "{{ article.title }}"),
        Define("Article", Always, "article.description", "Article description/meta text.", "{{ article.description }}"),
        Define("Article", Always, "article.id", "Article identifier.", "{{ article.id }}"),
        Define("Article", Always, "article.url", "Canonical URL for the rendered document.", "{{ article.url }}"),
        Define("Article", Always, "article.slug", "Slug of the article being rendered.", "{{ article.slug }}"),
        Define("Article", Always, "article.updated", "Article updated date.", "{{ article.updated }}"),
        Define("Article", Always, "article.updated.utc", "Article updated date in UTC.", "{{ article.updated.utc }}"),
        // The "when it was written" twins of updated, taken from the article's own Created timestamp.
        Define("Article", Always, "article.created", "Article created date.", "{{ article.created }}"),
        Define("Article", Always, "article.created.utc", "Article created date in UTC.", "{{ article.created.utc }}"),
        Define("Article", Always, "article.tags", "Article tags as a separator-delimited string.", "{{ article.tags }}"),
        Define("Environment", Always, "customername", "Customer name from the CustomerName system parameter.", "{{ customername }}"),
        Define("Environment", Always, "environmentname", "Environment name from the Environment system parameter.", "{{ environmentname }}"),
        Define("Environment", Always, "product.version", "Running product version.", "{{ product.version }}"),
        Define("Environment", Always, "currentuser.name", "Current signed-in user name.", "{{ currentuser.name }}"),
        Define("Repository entity", ForEntity, "entity.name", "Name of the Repository entity the document is rendered for.", "{{ entity.icon }} {{ entity.name }}"),
        Define("Repository entity", ForEntity, "entity.type", "Kind of that entity: System, Service, Integration, Contract, MessageType, EndPoint or Domain.", "{{ entity.type }}"),
        Define("Repository entity", ForEntity, "entity.id", "Identifier of that entity.", "{{ entity.id }}"),
        Define("Repository entity", ForEntity, "entity.description", "Description of that entity.", "{{ entity.description }}"),
        Define("Repository entity", ForEntity, "entity.url", "Link to that entity's repository page.", "[{{ entity.name }}]({{ entity.url }})"),
        Define("Repository entity", ForEntity, "entity.componenttype", "Name of that entity's Component Type, when it has one.", "{{ entity.componenttype }}"),
        Define("Repository entity", ForEntity, "entity.icon", "Icon of that entity's Component Type (Font Awesome, Azure, custom or Mermaid icon).", "{{ entity.icon }} {{ entity.componenttype }}"),
        Define("Resource", ForResource, "resource.name", "Resource name associated with the article context.", "{{ resource.name }}"),
        Define("Resource", ForResource, "resource.type", "Resource type.", "{{ resource.type }}"),
        Define("Resource", ForResource, "resource.environment", "Resource environment name.", "{{ resource.environment }}"),
        Define("Resource", ForResource, "resource.category", "Resource category name.", "{{ resource.category }}"),
        Define("Resource", ForResource, "resource.application", "Resource application name.", "{{ resource.application }}"),
        Define("Resource", ForResource, "resource.description", "Resource description.", "{{ resource.description }}"),
        Define("Resource", ForResource, "resource.created", "Resource created date.", "{{ resource.created }}"),
        Define("Resource", ForResource, "resource.updated", "Resource updated date.", "{{ resource.updated }}"),
        Define("Resource", ForResource, "resource.created.utc", "Resource created date in UTC.", "{{ resource.created.utc }}"),
        Define("Resource", ForResource, "resource.updated.utc", "Resource updated date in UTC.", "{{ resource.updated.utc }}"),
        Define("Resource", ForResource, "resource.agentname", "Monitor Agent name for the resource.", "{{ resource.agentname }}"),
        Define("Resource", ForResource, "resource.logtext", "Resource log text.", "{{ resource.logtext }}"),
        Define("Resource", ForResource, "resource.state", "Resource state text (for example: Error, Warning, Ok).", "{{ resource.state }}"),
        Define("C4 diagram node", ForNode, "node.name", "Node name.", "{{ node.name }}"),
        Define("C4 diagram node", ForNode, "node.type", "Node type.", "{{ node.type }}"),
        Define("C4 diagram node", ForNode, "node.technology", "Node technology / platform.", "{{ node.technology }}"),
        Define("C4 diagram node", ForNode, "node.componenttype", "Name of the Component Type assigned to the C4 diagram node.", "{{ node.componenttype }}"),
        Define("C4 diagram node", ForNode, "node.icon", "Icon of the node's Component Type (Font Awesome, Azure, custom or Mermaid icon).", "{{ node.icon }} {{ node.componenttype }}"),
        Define("C4 diagram node", ForNode, "node.entity.name", "Name of the Gallerel entity the C4 node is bound to (its Component Type and icon also drive node.componenttype and node.icon, and it is the entity.* subject unless the page gives another).", "{{ node.entity.name }}"),
        Define("C4 diagram node", ForNode, "node.entity.type", "Type of the bound entity: System, Service, Integration, Contract or MessageType.", "{{ node.entity.type }}"),
        Define("C4 diagram node", ForNode, "node.entity.description", "Description of the bound entity.", "{{ node.entity.description }}"),
        Define("C4 diagram node", ForNode, "node.entity.url", "Link to the bound entity's repository page.", "[{{ node.entity.name }}]({{ node.entity.url }})")
    };

    // Historical names kept resolving in older documents:
    // {{currentDate}} and {{currentYear}} give the same live value as their canonical forms.
    private static readonly IReadOnlyDictionary<string, string> LegacyAliases =
        new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            ["currentdate"] = "today",
            ["currentyear"] = "year"
        };

    // Every registered name plus the legacy aliases - the registry accepts both.
    // Aliases are deliberately not part of the editor-facing definitions.
    private static readonly HashSet<string> AllowedMacroNames =
        new HashSet<string>(
            Definitions
                .Select(d => d.Name)
                .Concat(LegacyAliases.Keys),
            System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the running product version once - the informational version without the build
    /// metadata after '+', else the assembly version.
    /// </summary>
    private static string ReadRunningProductVersion()
    {
        // Reads the attributes of the assembly that contains this class.
        var assembly = typeof(DocumentMacroRegistry).Assembly;
        var informational = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Only the text before the first '+' is kept, which drops any build metadata suffix.
            return informational.Split('+')[0];
        }

        // Falls back to the assembly's own version, printed in its four-part form, or an empty
        // string when none is set.
        return assembly.GetName().Version?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Trims, removes every inner space and lower-cases invariantly, so " Entity. Name " becomes
    /// "entity.name". A null name throws NullReferenceException here.
    /// </summary>
    private static string Normalize(string macroName)
        => macroName.Trim().Replace(" ", string.Empty).ToLowerInvariant();
}
