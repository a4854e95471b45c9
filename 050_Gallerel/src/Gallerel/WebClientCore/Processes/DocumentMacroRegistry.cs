/*
 * Turns macro names such as "article.title" into text for documents being rendered, and publishes
 * the list of supported macros. Callers build a DocumentMacroContext, usually with
 * CreateArticleMacroContext for an article. They can check a name with IsAllowed, then call
 * Resolve to get the value. IsAllowed and Resolve both pass the name through Normalize first, so
 * spacing and letter case do not matter. Unset values and unknown names resolve to an empty string
 * rather than null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Processes;

/// <summary>
/// Plain holder for the values that Resolve can insert; any property left null resolves to an empty
/// string.
/// </summary>
public sealed class DocumentMacroContext
{
    public string? ArticleTitle { get; set; }
    public string? ArticleDescription { get; set; }
    public int? ArticleId { get; set; }
    /// <summary>
    /// CreateArticleMacroContext fills this from the article's change time, falling back to its
    /// creation time.
    /// </summary>
    public DateTime? ArticleUpdated { get; set; }
    public DateTime? ArticleCreated { get; set; }
    public string? ArticleUrl { get; set; }
    /// <summary>
    /// Holds tags already joined into one display string, not a list.
    /// </summary>
    public string? ArticleTags { get; set; }

    public string? CustomerName { get; set; }
    public string? EnvironmentName { get; set; }
    public string? ProductVersion { get; set; }

    public string? CurrentUserName { get; set; }

    public string? ResourceName { get; set; }
    public string? ResourceType { get; set; }
    public string? ResourceEnvironment { get; set; }
    public string? ResourceCategory { get; set; }
    public string? ResourceApplication { get; set; }
    public string? ResourceDescription { get; set; }
    public DateTime? ResourceCreated { get; set; }
    public DateTime? ResourceUpdated { get; set; }
    public string? ResourceAgentName { get; set; }
    public string? ResourceLogText { get; set; }
    public string? ResourceState { get; set; }

    public string? NodeName { get; set; }
    public string? NodeType { get; set; }
    public string? NodeTechnology { get; set; }
}

/// <summary>
/// Describes one supported macro for listing; Resolve does not read these objects, and Example
/// shows the double-brace form a writer types.
/// </summary>
public sealed class DocumentMacroDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Example { get; set; } = string.Empty;
}

public static class DocumentMacroRegistry
{
    /// <summary>
    /// Names here are lowercase with no spaces, which is the form Normalize produces and the form
    /// the switch in Resolve matches. A name added here without a matching switch arm would pass
    /// IsAllowed but always resolve to an empty string.
    /// </summary>
    private static readonly IReadOnlyList<DocumentMacroDefinition> Definitions = new[]
    {
        new DocumentMacroDefinition { Name = "year", Description = "Current local year.", Example = "{{ year }}" },
        new DocumentMacroDefinition { Name = "today", Description = "Current local date in yyyy-MM-dd format.", Example = "{{ today }}" },
        new DocumentMacroDefinition { Name = "now", Description = "Current local timestamp in yyyy-MM-dd HH:mm format.", Example = "{{ now }}" },
        new DocumentMacroDefinition { Name = "year.utc", Description = "Current UTC year.", Example = "{{ year.utc }}" },
        new DocumentMacroDefinition { Name = "today.utc", Description = "Current UTC date in yyyy-MM-dd format.", Example = "{{ today.utc }}" },
        new DocumentMacroDefinition { Name = "now.utc", Description = "Current UTC timestamp in yyyy-MM-dd HH:mm format.", Example = "{{ now.utc }}" },

        new DocumentMacroDefinition { Name = "article.title", Description = "Title of the article being rendered.", Example = "{{ article.title }}" },
        new DocumentMacroDefinition { Name = "article.description", Description = "Article description/meta text.", Example = "{{ article.description }}" },
        new DocumentMacroDefinition { Name = "article.id", Description = "Article identifier.", Example = "{{ article.id }}" },
        new DocumentMacroDefinition { Name = "article.url", Description = "Canonical URL for the rendered document.", Example = "{{ article.url }}" },
        new DocumentMacroDefinition { Name = "article.updated", Description = "Article updated date.", Example = "{{ article.updated }}" },
        new DocumentMacroDefinition { Name = "article.updated.utc", Description = "Article updated date in UTC.", Example = "{{ article.updated.utc }}" },
        new DocumentMacroDefinition { Name = "article.created", Description = "Article created date.", Example = "{{ article.created }}" },
        new DocumentMacroDefinition { Name = "article.created.utc", Description = "Article created date in UTC.", Example = "{{ article.created.utc }}" },
        new DocumentMacroDefinition { Name = "article.tags", Description = "Article tags as a separator-delimited string.", Example = "{{ article.tags }}" },

        new DocumentMacroDefinition { Name = "customername", Description = "Customer name from the CustomerName system parameter.", Example = "{{ customername }}" },
        new DocumentMacroDefinition { Name = "environmentname", Description = "Environment name from the Environment system parameter.", Example = "{{ environmentname }}" },
        new DocumentMacroDefinition { Name = "product.version", Description = "Running product version.", Example = "{{ product.version }}" },

        new DocumentMacroDefinition { Name = "currentuser.name", Description = "Current signed-in user name.", Example = "{{ currentuser.name }}" },

        new DocumentMacroDefinition { Name = "resource.name", Description = "Resource name associated with the article context.", Example = "{{ resource.name }}" },
        new DocumentMacroDefinition { Name = "resource.type", Description = "Resource type.", Example = "{{ resource.type }}" },
        new DocumentMacroDefinition { Name = "resource.environment", Description = "Resource environment name.", Example = "{{ resource.environment }}" },
        new DocumentMacroDefinition { Name = "resource.category", Description = "Resource category name.", Example = "{{ resource.category }}" },
        new DocumentMacroDefinition { Name = "resource.application", Description = "Resource application name.", Example = "{{ resource.application }}" },
        new DocumentMacroDefinition { Name = "resource.description", Description = "Resource description.", Example = "{{ resource.description }}" },
        new DocumentMacroDefinition { Name = "resource.created", Description = "Resource created date.", Example = "{{ resource.created }}" },
        new DocumentMacroDefinition { Name = "resource.updated", Description = "Resource updated date.", Example = "{{ resource.updated }}" },
        new DocumentMacroDefinition { Name = "resource.created.utc", Description = "Resource created date in UTC.", Example = "{{ resource.created.utc }}" },
        new DocumentMacroDefinition { Name = "resource.updated.utc", Description = "Resource updated date in UTC.", Example = "{{ resource.updated.utc }}" },
        new DocumentMacroDefinition { Name = "resource.agentname", Description = "Monitor Agent name for the resource.", Example = "{{ resource.agentname }}" },
        new DocumentMacroDefinition { Name = "resource.logtext", Description = "Resource log text.", Example = "{{ resource.logtext }}" },
        new DocumentMacroDefinition { Name = "resource.state", Description = "Resource state text (for example: Error, Warning, Ok).", Example = "{{ resource.state }}" },

        new DocumentMacroDefinition { Name = "node.name", Description = "Node name.", Example = "{{ node.name }}" },
        new DocumentMacroDefinition { Name = "node.type", Description = "Node type.", Example = "{{ node.type }}" },
        new DocumentMacroDefinition { Name = "node.technology", Description = "Node technology / platform.", Example = "{{ node.technology }}" }
    };

    /// <summary>
    /// Built once from Definitions, so it is the only list IsAllowed checks against; the comparer
    /// ignores case, though Normalize already lowercases the lookup key.
    /// </summary>
    private static readonly HashSet<string> AllowedMacroNames =
        new(Definitions.Select(d => d.Name), StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<DocumentMacroDefinition> GetAvailableDefinitions() => Definitions;

    /// <summary>
    /// Returns false for null, empty or whitespace-only names before Normalize is reached, so
    /// Normalize never sees null from this path.
    /// </summary>
    public static bool IsAllowed(string? macroName)
    {
        if (string.IsNullOrWhiteSpace(macroName))
        {
            return false;
        }

        // For example, " Article . Title " trims and drops spaces to "article.title" and is
        // allowed; a name with an inner tab keeps the tab and is rejected.
        var normalized = Normalize(macroName);
        return AllowedMacroNames.Contains(normalized);
    }

    /// <summary>
    /// Never returns null: a name with no switch arm, including one IsAllowed would reject, gives
    /// an empty string, as does an allowed macro whose context value is unset.
    /// </summary>
    public static string Resolve(string? macroName, DocumentMacroContext? context)
    {
        // A missing context is replaced by an empty one, so every context-based macro yields an
        // empty string while the clock macros still work.
        context ??= new DocumentMacroContext();
        // Expects a non-null name, since Normalize calls Trim on it directly.
        var normalized = Normalize(macroName!);

        // The clocks are read on every call, so two macros resolved a moment apart can differ, and
        // the local and UTC values come from separate reads.
        var localNow = DateTime.Now;
        var utcNow = DateTime.UtcNow;

        // All output uses the invariant culture, so digits and separators do not follow the
        // thread's culture. The local and UTC date arms convert before formatting, and the
        // conversion follows the DateTime's Kind: ToLocalTime treats an unspecified Kind as UTC,
        // while ToUniversalTime treats it as local. With a local offset of +02:00, a UTC value at
        // 23:30 becomes 01:30 locally, so the plain and ".utc" macros show consecutive days.
        return normalized switch
        {
            "year" => localNow.Year.ToString(CultureInfo.InvariantCulture),
            "today" => localNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "now" => localNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),

            "year.utc" => utcNow.Year.ToString(CultureInfo.InvariantCulture),
            "today.utc" => utcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            "now.utc" => utcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),

            "article.title" => context.ArticleTitle ?? string.Empty,
            "article.description" => context.ArticleDescription ?? string.Empty,
            "article.id" => context.ArticleId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            "article.url" => context.ArticleUrl ?? string.Empty,
            "article.updated" => context.ArticleUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "article.updated.utc" => context.ArticleUpdated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "article.created" => context.ArticleCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "article.created.utc" => context.ArticleCreated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "article.tags" => context.ArticleTags ?? string.Empty,

            "customername" => context.CustomerName ?? string.Empty,
            "environmentname" => context.EnvironmentName ?? string.Empty,
            "product.version" => context.ProductVersion ?? string.Empty,

            "currentuser.name" => context.CurrentUserName ?? string.Empty,

            "resource.name" => context.ResourceName ?? string.Empty,
            "resource.type" => context.ResourceType ?? string.Empty,
            "resource.environment" => context.ResourceEnvironment ?? string.Empty,
            "resource.category" => context.ResourceCategory ?? string.Empty,
            "resource.application" => context.ResourceApplication ?? string.Empty,
            "resource.description" => context.ResourceDescription ?? string.Empty,
            "resource.created" => context.ResourceCreated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "resource.updated" => context.ResourceUpdated?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "resource.created.utc" => context.ResourceCreated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "resource.updated.utc" => context.ResourceUpdated?.ToUniversalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty,
            "resource.agentname" => context.ResourceAgentName ?? string.Empty,
            "resource.logtext" => context.ResourceLogText ?? string.Empty,
            "resource.state" => context.ResourceState ?? string.Empty,

            "node.name" => context.NodeName ?? string.Empty,
            "node.type" => context.NodeType ?? string.Empty,
            "node.technology" => context.NodeTechnology ?? string.Empty,

            _ => string.Empty
        };
    }

    /// <summary>
    /// Fills only the article fields; customer, user, resource and node values stay null and
    /// resolve to empty strings unless the caller sets them afterwards.
    /// </summary>
    public static DocumentMacroContext CreateArticleMacroContext(Article? article)
    {
        // With no article, an empty context is returned, so every article macro resolves to an
        // empty string.
        if (article is null)
        {
            return new DocumentMacroContext();
        }

        // An unset DateTime equals default (DateTime.MinValue), so it is treated as missing.
        // Changed is used when set, otherwise Created, otherwise null; an article with only
        // Created set reports its creation date as both created and updated.
        var updated = article.Changed != default ? (DateTime?)article.Changed : (article.Created != default ? (DateTime?)article.Created : null);

        // Tags are skipped when null or when the name is blank, and a null tag collection becomes
        // an empty one. For example, names "A", null, "  " and "B" become "A · B", and no tags at
        // all give an empty string. Kept names are not trimmed.
        return new DocumentMacroContext
        {
            ArticleTitle = article.Title,
            ArticleDescription = article.Description,
            ArticleId = article.ArticleId,
            ArticleCreated = article.Created != default ? article.Created : null,
            ArticleUpdated = updated,
            ArticleTags = string.Join(" · ", (article.ArticleTags ?? [])
                .Where(tag => tag is not null && !string.IsNullOrWhiteSpace(tag.Name))
                .Select(tag => tag.Name))
        };
    }

    /// <summary>
    /// Produces the lookup key shared by IsAllowed and Resolve: trims the ends, removes every space
    /// character, then lowercases with invariant rules so the result does not depend on culture.
    /// </summary>
    private static string Normalize(string macroName)
    {
        // For example, "Resource. AgentName" becomes "resource.agentname"; only the space
        // character is removed inside the name, so inner tabs or other whitespace stay.
        return macroName.Trim().Replace(" ", string.Empty).ToLowerInvariant();
    }
}
