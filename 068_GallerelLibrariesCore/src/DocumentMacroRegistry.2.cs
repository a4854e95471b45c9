/*
 * Expands double-brace macro tokens in markdown into dates and into article, system, user,
 * Resource and C4 node values. The entry point is ResolveDocumentMacros. For each token it finds,
 * it checks the name against the registered set with IsAllowed, then checks context binding with
 * IsContextBound and HasContextFor, and finally produces the value with Resolve. Callers first
 * build a DocumentMacroContext, either with CreateArticleMacroContext or with BuildExportContext.
 * For exports they can pick a Resource with ResolveExportResourceId and layer it on with
 * ApplyResource, which must run after BuildExportContext. All shared state is static and
 * read-only, apart from the context object that the builders fill in.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Central registry for document macros used by Library and Articles.
/// </summary>
public static class DocumentMacroRegistry
{
    /// <summary>
    /// Captures the name between double braces, allowing optional whitespace inside the braces,
    /// into group 1. For example, both "{{article.title}}" and "{{  article.title  }}" yield
    /// "article.title". A name with an inner space, or with characters other than letters, digits,
    /// underscore, dot or hyphen, does not match and is left untouched.
    /// </summary>
    private static readonly Regex MacroRegex = new("\\{\\{\\s*([A-Za-z0-9_.-]+)\\s*\\}\\}", RegexOptions.Compiled);

    /// <summary>
    /// Every Name here has a matching case in Resolve, so a new macro needs both an entry here and
    /// a case there. This list is also the source for the allowed-name set built below.
    /// </summary>
    private static readonly IReadOnlyList<DocumentMacroDefinition> Definitions =
    [
        new() { Name = "year", Description = "Current local year.", Example = "{{ year }}" },
        new() { Name = "today", Description = "Current local date in yyyy-MM-dd format.", Example = "{{ today }}" },
        new() { Name = "now", Description = "Current local timestamp in yyyy-MM-dd HH:mm format.", Example = "{{ now }}" },
        new() { Name = "year.utc", Description = "Current UTC year.", Example = "{{ year.utc }}" },
        new() { Name = "today.utc", Description = "Current UTC date in yyyy-MM-dd format.", Example = "{{ today.utc }}" },
        new() { Name = "now.utc", Description = "Current UTC timestamp in yyyy-MM-dd HH:mm format.", Example = "{{ now.utc }}" },
        new() { Name = "article.title", Description = "Title of the article being rendered.", Example = "{{ article.title }}" },
        new() { Name = "article.description", Description = "Article description/meta text.", Example = "{{ article.description }}" },
        new() { Name = "article.id", Description = "Article identifier.", Example = "{{ article.id }}" },
        new() { Name = "article.url", Description = "Canonical URL for the rendered document.", Example = "{{ article.url }}" },
        new() { Name = "article.slug", Description = "Slug of the article being rendered.", Example = "{{ article.slug }}" },
        new() { Name = "article.updated", Description = "Article updated date.", Example = "{{ article.updated }}" },
        new() { Name = "article.updated.utc", Description = "Article updated date in UTC.", Example = "{{ article.updated.utc }}" },
        new() { Name = "article.created", Description = "Article created date.", Example = "{{ article.created }}" },
        new() { Name = "article.created.utc", Description = "Article created date in UTC.", Example = "{{ article.created.utc }}" },
        new() { Name = "article.tags", Description = "Article tags as a separator-delimited string.", Example = "{{ article.tags }}" },
        new() { Name = "customername", Description = "Customer name from the CustomerName system parameter.", Example = "{{ customername }}" },
        new() { Name = "environmentname", Description = "Environment name from the Environment system parameter.", Example = "{{ environmentname }}" },
        new() { Name = "product.version", Description = "Running product version.", Example = "{{ product.version }}" },
        new() { Name = "currentuser.name", Description = "Current signed-in user name.", Example = "{{ currentuser.name }}" },
        new() { Name = "resource.name", Description = "Resource name associated with the article context.", Example = "{{ resource.name }}" },
        new() { Name = "resource.type", Description = "Resource type.", Example = "{{ resource.type }}" },
        new() { Name = "resource.environment", Description = "Resource environment name.", Example = "{{ resource.environment }}" },
        new() { Name = "resource.category", Description = "Resource category name.", Example = "{{ resource.category }}" },
        new() { Name = "resource.application", Description = "Resource application name.", Example = "{{ resource.application }}" },
        new() { Name = "resource.description", Description = "Resource description.", Example = "{{ resource.description }}" },
        new() { Name = "resource.created", Description = "Resource created date.", Example = "{{ resource.created }}" },
        new() { Name = "resource.updated", Description = "Resource updated date.", Example = "{{ resource.updated }}" },
        new() { Name = "resource.created.utc", Description = "Resource created date in UTC.", Example = "{{ resource.created.utc }}" },
        new() { Name = "resource.updated.utc", Description = "Resource updated date in UTC.", Example = "{{ resource.updated.utc }}" },
        new() { Name = "resource.agentname", Description = "Monitor Agent name for the resource.", Example = "{{ resource.agentname }}" },
        new() { Name = "resource.logtext", Description = "Resource log text.", Example = "{{ resource.logtext }}" },
        new() { Name = "resource.state", Description = "Resource state text (for example: Error, Warning, Ok).", Example = "{{ resource.state }}" },
        new() { Name = "node.name", Description = "Node name.", Example = "{{ node.name }}" },
        new() { Name = "node.type", Description = "Node type.", Example = "{{ node.type }}" },
        new() { Name = "node.technology", Description = "Node technology / platform.", Example = "{{ node.technology }}" },
        new() { Name = "node.componenttype", Description = "Name of the Component Type assigned to the C4 diagram node.", Example = "{{ node.componenttype }}" },
        new() { Name = "node.icon", Description = "Icon of the node's Component Type (Font Awesome, Azure, custom or Mermaid icon).", Example = "{{ node.icon }} {{ node.componenttype }}" },
        new() { Name = "node.entity.name", Description = "Name of the Gallerel entity the C4 node is bound to (its Component Type and icon also drive node.componenttype and node.icon).", Example = "{{ node.entity.name }}" },
        new() { Name = "node.entity.type", Description = "Type of the bound entity: System, Service, Integration, Contract or MessageType.", Example = "{{ node.entity.type }}" },
        new() { Name = "node.entity.description", Description = "Description of the bound entity.", Example = "{{ node.entity.description }}" },
        new() { Name = "node.entity.url", Description = "Link to the bound entity's repository page.", Example = "[{{ node.entity.name }}]({{ node.entity.url }})" }
    ];

    /// <summary>
    /// Old names map onto current ones and count as allowed. They are not in Definitions, so
    /// GetAvailableDefinitions never lists them. Keys must be lowercase, because lookups use the
    /// normalized name with ordinal comparison.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LegacyAliases = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["currentdate"] = "today",
        ["currentyear"] = "year"
    };

    /// <summary>
    /// Union of the definition names and the alias keys. It is built once at type initialization
    /// from the two fields above, so both must stay declared before it.
    /// </summary>
    private static readonly HashSet<string> AllowedMacroNames = new(Definitions.Select(d => d.Name).Concat(LegacyAliases.Keys), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets all available macro definitions.
    /// </summary>
    public static IReadOnlyList<DocumentMacroDefinition> GetAvailableDefinitions() => Definitions;

    /// <summary>
    /// Checks whether a macro name is known by the registry.
    /// </summary>
    public static bool IsAllowed(string macroName)
    {
        // A null, empty or whitespace name is rejected before Normalize, which would otherwise
        // call Trim on it.
        if (string.IsNullOrWhiteSpace(macroName))
        {
            return false;
        }

        // Normalizing strips all spaces and lowercases, so "Article.Title" and " article.title "
        // both match the same entry.
        var normalized = Normalize(macroName);
        return AllowedMacroNames.Contains(normalized);
    }

    /// <summary>
    /// Determines whether <paramref name="macroName"/> only resolves when a Resource or a C4 node context is supplied.
    /// </summary>
    public static bool IsContextBound(string macroName)
    {
        var normalized = Normalize(macroName);

        // The check is purely by prefix, so any normalized name starting with "resource." or
        // "node." counts as bound, whether or not it is registered.
        return normalized.StartsWith("resource.", StringComparison.Ordinal)
               || normalized.StartsWith("node.", StringComparison.Ordinal);
    }

    /// <summary>
    /// Determines whether <paramref name="context"/> carries a non-empty value for a context-bound macro.
    /// </summary>
    public static bool HasContextFor(string macroName, DocumentMacroContext context)
    {
        var normalized = Normalize(macroName);

        // Only the two bound prefixes depend on context flags. A null context means there is no
        // Resource or node context, so the result is false.
        if (normalized.StartsWith("resource.", StringComparison.Ordinal))
        {
            return context?.HasResourceContext == true;
        }

        if (normalized.StartsWith("node.", StringComparison.Ordinal))
        {
            return context?.HasNodeContext == true;
        }

        // Names that are not context-bound always report their context as present, so callers can
        // apply this check uniformly.
        return true;
    }

    /// <summary>
    /// Resolves one macro name against the provided runtime context.
    /// Unknown values resolve to empty string.
    /// </summary>
    public static string Resolve(string macroName, DocumentMacroContext context)
    {
        // With a null context, date macros still resolve, while every context field resolves to an
        // empty string.
        context ??= new DocumentMacroContext();
        var normalized = Normalize(macroName);

        // Aliases are rewritten before the switch. For example, "CurrentDate" normalizes to
        // "currentdate" and is then handled as "today".
        if (LegacyAliases.TryGetValue(normalized, out var alias))
        {
            normalized = alias;
        }

        // Both clocks are read on every call, and each token in a document is resolved by its own
        // call.
        var local = DateTime.Now;
        var utc = DateTime.UtcNow;

        switch (normalized)
        {
            case "year":
                // The invariant culture keeps digits and date separators independent of the server
                // culture.
                return local.Year.ToString(CultureInfo.InvariantCulture);

            case "today":
                return local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            case "now":
                return local.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

            case "year.utc":
                return utc.Year.ToString(CultureInfo.InvariantCulture);

            case "today.utc":
                return utc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            case "now.utc":
                return utc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

            case "article.title":
                return context.ArticleTitle ?? string.Empty;

            case "article.description":
                return context.ArticleDescription ?? string.Empty;

            case "article.id":
                // A null ArticleId yields an empty string rather than a placeholder number.
                return context.ArticleId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

            case "article.url":
                return context.ArticleUrl ?? string.Empty;

            case "article.slug":
                return context.ArticleSlug ?? string.Empty;

            case "article.updated":
                // The date is converted to local time before the date part is taken, so near
                // midnight the local and UTC variants can show different days.
                return context.ArticleUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "article.updated.utc":
                return context.ArticleUpdated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "article.created":
                return context.ArticleCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "article.created.utc":
                return context.ArticleCreated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "article.tags":
                return context.ArticleTags ?? string.Empty;

            case "customername":
                return context.CustomerName ?? string.Empty;

            case "environmentname":
                return context.EnvironmentName ?? string.Empty;

            case "product.version":
                return context.ProductVersion ?? string.Empty;

            case "currentuser.name":
                return context.CurrentUserName ?? string.Empty;

            case "resource.name":
                return context.ResourceName ?? string.Empty;

            case "resource.type":
                return context.ResourceType ?? string.Empty;

            case "resource.environment":
                return context.ResourceEnvironment ?? string.Empty;

            case "resource.category":
                return context.ResourceCategory ?? string.Empty;

            case "resource.application":
                return context.ResourceApplication ?? string.Empty;

            case "resource.description":
                return context.ResourceDescription ?? string.Empty;

            case "resource.created":
                // Resource dates use the same local and UTC split as the article dates. An unset
                // date has already become null in ApplyResource, so it renders empty.
                return context.ResourceCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "resource.updated":
                return context.ResourceUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "resource.created.utc":
                return context.ResourceCreated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "resource.updated.utc":
                return context.ResourceUpdated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

            case "resource.agentname":
                return context.ResourceAgentName ?? string.Empty;

            case "resource.logtext":
                return context.ResourceLogText ?? string.Empty;

            case "resource.state":
                return context.ResourceState ?? string.Empty;

            case "node.name":
                return context.NodeName ?? string.Empty;

            case "node.type":
                return context.NodeType ?? string.Empty;

            case "node.technology":
                return context.NodeTechnology ?? string.Empty;

            case "node.componenttype":
                return context.NodeComponentType ?? string.Empty;

            case "node.icon":
                // The stored value is the icon's HTML and is inserted as-is into the markdown.
                return context.NodeIconHtml ?? string.Empty;

            case "node.entity.name":
                return context.NodeEntityName ?? string.Empty;

            case "node.entity.type":
                return context.NodeEntityType ?? string.Empty;

            case "node.entity.description":
                return context.NodeEntityDescription ?? string.Empty;

            case "node.entity.url":
                return context.NodeEntityUrl ?? string.Empty;

            // Unregistered names, and names that are only allowed without a case here, produce an
            // empty string.
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Replaces all whitelisted macro tokens in markdown with resolved values.
    /// </summary>
    public static string ResolveDocumentMacros(string markdown, DocumentMacroContext context = null)
    {
        // The default path drops context-bound tokens that have no context and collects no issues.
        return ResolveDocumentMacros(markdown, context, false, null);
    }

    /// <summary>
    /// Replaces whitelisted macro tokens in markdown. When <paramref name="keepUnresolvedContextMacros"/> is true, a
    /// Resource- or node-bound token that has no context value is left in place instead of dissolving to empty text,
    /// and the gap is reported into <paramref name="issues"/>. Use this for LLM-bound exports.
    /// </summary>
    public static string ResolveDocumentMacros(string markdown, DocumentMacroContext context, bool keepUnresolvedContextMacros, ICollection<ArticleCompositionIssue> issues)
    {
        // Null or empty input is returned unchanged, with no scanning and no reporting.
        if (string.IsNullOrEmpty(markdown))
        {
            return markdown;
        }

        context ??= new DocumentMacroContext();
        // Tracks tokens already reported during this one call, ignoring case, so a token repeated
        // many times yields one issue.
        var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        return MacroRegex.Replace(markdown, match =>
        {
            // This is the raw name from the regex, before normalization. It is also the token text
            // used in reports.
            var macroName = match.Groups[1].Value;

            // Unknown names are always kept verbatim, whatever keepUnresolvedContextMacros says,
            // so unfilled template variables survive into the output.
            if (!IsAllowed(macroName))
            {
                Report(issues, reported, ArticleCompositionIssueKind.TemplateVariable, macroName, "Not a registered macro; an unfilled Template variable stays as written.");
                return match.Value;
            }

            // For example, "{{ resource.name }}" without Resource context becomes an empty string
            // by default. With the keep flag set, the token stays in the text and one ContextMacro
            // issue is recorded.
            if (IsContextBound(macroName) && !HasContextFor(macroName, context))
            {
                if (keepUnresolvedContextMacros)
                {
                    Report(issues, reported, ArticleCompositionIssueKind.ContextMacro, macroName, "No Resource or C4 node context to resolve against; the token is kept.");
                    return match.Value;
                }

                return string.Empty;
            }

            // This point is reached for registered names that are either unbound or have their
            // context present.
            return Resolve(macroName, context);
        });
    }

    /// <summary>
    /// Creates an article-based macro context for library rendering.
    /// </summary>
    public static DocumentMacroContext CreateArticleMacroContext(Article article)
    {
        // A null article yields an empty context, so article macros render empty instead of
        // throwing.
        if (article is null)
        {
            return new DocumentMacroContext();
        }

        // An unset (default) date becomes null, which the date macros render as empty text.
        // ArticleUpdated falls back to Created when Changed is unset. Tags skip null entries and
        // blank names and are joined with " · ", so tags "Ops", null, " " and "Db" become "Ops ·
        // Db".
        return new DocumentMacroContext
        {
            ArticleTitle = article.Title,
            ArticleDescription = article.Description,
            ArticleId = article.ArticleId,
            ArticleSlug = article.Slug,
            ArticleCreated = article.Created != default ? article.Created : null,
            ArticleUpdated = article.Changed != default ? article.Changed : (article.Created != default ? article.Created : null),
            ArticleTags = string.Join(" · ", (article.ArticleTags ?? []).Where(tag => tag is not null && !string.IsNullOrWhiteSpace(tag.Name)).Select(tag => tag.Name))
        };
    }

    /// <summary>
    /// Builds the macro context for rendering an article outside the server web app: the validate CLI,
    /// validation jobs and export jobs. Supplies article and system-parameter values; supplying a
    /// Resource narrows the context further via <see cref="ApplyResource"/>.
    /// </summary>
    /// <param name="urlBase">Server base URL used to build <c>article.url</c>; null or empty leaves the URL empty.</param>
    /// <param name="systemParameter">
    /// Key-to-value lookup for the product's System Parameters, e.g. a repository read through
    /// <c>GetSystemParameter</c> or an in-memory collection of processed parameters. Returns null or empty
    /// when the key is not set; the caller owns warming any cached lookup.
    /// </param>
    public static DocumentMacroContext BuildExportContext(Article article, string urlBase, Func<string, string> systemParameter, string currentUserName)
    {
        // Unlike CreateArticleMacroContext, this builder requires an article and a parameter
        // lookup.
        ArgumentNullException.ThrowIfNull(article);
        ArgumentNullException.ThrowIfNull(systemParameter);

        // Starts from the article-only context, then adds system-parameter values and the URL.
        var context = CreateArticleMacroContext(article);

        // The lookup is called once per key. Whatever it returns, including null, is stored and
        // later renders as empty text.
        context.CustomerName = systemParameter(SystemParameterKeys.CustomerName);
        context.EnvironmentName = systemParameter(SystemParameterKeys.EnvironmentName);
        context.ProductVersion = systemParameter(SystemParameterKeys.Version);
        context.CurrentUserName = currentUserName;

        // Trailing slashes are trimmed so the joined path has a single separator. A null base
        // becomes an empty string, leaving a path that starts with "/Repository".
        var urlBaseTrimmed = (urlBase ?? string.Empty).TrimEnd('/');

        // A non-blank slug selects the slug route, for example base +
        // "/Repository/ArticleBySlug?slug=intro". Otherwise the id route is used, for example base
        // + "/Repository/Article/42".
        context.ArticleUrl = string.IsNullOrWhiteSpace(article.Slug)
            ? $"{urlBaseTrimmed}/Repository/Article/{article.ArticleId}"
            : urlBaseTrimmed + "/Repository/ArticleBySlug?slug=" + article.Slug;

        return context;
    }

    /// <summary>
    /// Resolves which Resource an export renders against: the explicit <paramref name="resourceId"/> when supplied,
    /// otherwise the single Resource the Article is connected to. Null when ambiguous or not connected — the context
    /// is then article- and environment-wide with no Resource context.
    /// </summary>
    public static int? ResolveExportResourceId(Article article, int? resourceId)
    {
        ArgumentNullException.ThrowIfNull(article);

        // An explicit id wins even if the article is not connected to that Resource.
        if (resourceId.HasValue)
        {
            return resourceId;
        }

        // Only exactly one connected Resource is picked. Zero, several, or a null Resources list
        // all give null.
        return article.Resources?.Count == 1 ? article.Resources[0].ResourceId : null;
    }

    /// <summary>
    /// Layers a Resource onto an export context, mirroring the server web app's resource-bound render: the
    /// published Resource card supplies the <c>resource.*</c> fields. Call after <see cref="BuildExportContext"/>.
    /// </summary>
    public static DocumentMacroContext ApplyResource(DocumentMacroContext context, Resource resource)
    {
        // The context is filled in place and the same instance is returned. A null resource leaves
        // it unchanged, so no resource.* macro will have context.
        ArgumentNullException.ThrowIfNull(context);

        if (resource is null)
        {
            return context;
        }

        context.ResourceName = resource.Name;
        // The type text is the enum name returned by GetConfigItemType.
        context.ResourceType = resource.GetConfigItemType().ToString();
        // The environment and agent name come from the monitor agent. They stay null when there is
        // no agent.
        context.ResourceEnvironment = resource.MonitorAgent?.Environment;
        context.ResourceCategory = resource.Category?.Name;
        context.ResourceApplication = resource.Application?.Name;
        context.ResourceDescription = resource.Description;
        // Unset dates become null. Unlike the article context, an unset Changed does not fall back
        // to Created.
        context.ResourceCreated = resource.Created != default ? resource.Created : null;
        context.ResourceUpdated = resource.Changed != default ? resource.Changed : null;
        context.ResourceAgentName = resource.MonitorAgent?.Name;
        context.ResourceLogText = resource.LogText;
        context.ResourceState = ResourceStateLabel(resource.StatusCode);

        return context;
    }

    /// <summary>
    /// Human-readable resource state from its status code, e.g. <c>WARNING_OVERDUE</c> -> "Warning overdue".
    /// </summary>
    public static string ResourceStateLabel(MonitorStatusCode statusCode)
    {
        // Underscores become spaces. The text is lowercased first because TextInfo.ToTitleCase
        // leaves all-uppercase words untouched, so this step is needed for each word to come out
        // with only its first letter capitalized.
        var text = statusCode.ToString().Replace("_", " ").ToLowerInvariant();
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text);
    }

    /// <summary>
    /// Records at most one issue per token for each ResolveDocumentMacros call, and only when the
    /// caller supplied a collection.
    /// </summary>
    private static void Report(ICollection<ArticleCompositionIssue> issues, HashSet<string> reported, ArticleCompositionIssueKind kind, string token, string reason)
    {
        // HashSet.Add returns false for a token already seen. The token is marked only when issues
        // is not null, because the null check short-circuits first.
        if (issues is null || !reported.Add(token))
        {
            return;
        }

        issues.Add(new ArticleCompositionIssue { Kind = kind, Token = token, Reason = reason });
    }

    private static string Normalize(string macroName)
    {
        // Only space characters are removed, not tabs. The result is lowercase, which is the form
        // used by the switch in Resolve and by the alias keys.
        return macroName.Trim().Replace(" ", string.Empty).ToLowerInvariant();
    }
}
