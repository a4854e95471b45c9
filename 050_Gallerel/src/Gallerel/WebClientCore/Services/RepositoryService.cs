/*
 * Builds the data that the repository editor pages start from, and reads settings through a data
 * service that calls the backend Web API. The editor methods put JSON-serialized blank models, ids
 * and extra values on the dynamic ViewBag. Each returns a view model whose title starts with
 * "Edit" when an id is given and "Add" when it is not. For a new Article started from a Template,
 * EditArticle fetches the linked Resource, Category and Application, fills placeholders in the
 * template text and its content parts, and lists the placeholders left unfilled. Message type
 * retention defaults are cached for fifteen seconds, and most reads log the error and fall back to
 * an empty or default value when the API call fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Config;
using RepositorySystem = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.WebClientCore.Services;

/// <summary>
/// Loads Repository editor documents from the Gallerel Web API.
/// </summary>
public class RepositoryService
{
    /// <summary>
    /// Semicolon-separated fallback that GetReservedArticleTagNamesAsync returns when the system
    /// parameter is missing, blank or cannot be read.
    /// </summary>
    public const string DefaultReservedArticleTagNames = "Template;Default;System";

    /// <summary>
    /// Matches a placeholder written as two opening braces, optional whitespace, a name of letters,
    /// digits, underscores, dots or hyphens, optional whitespace and two closing braces; group 1
    /// holds the bare name, so "{{ Application.Name }}" and "{{Application.Name}}" both yield
    /// "Application.Name".
    /// </summary>
    private static readonly Regex _templateVariableRegex = new("\\{\\{\\s*([A-Za-z0-9_.-]+)\\s*\\}\\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Shared by the reads below: dates are parsed as DateTimeOffset and written in ISO form in
    /// UTC, and reference loops are skipped instead of throwing.
    /// </summary>
    private static readonly JsonSerializerSettings _jSettings = new()
    {
        DateParseHandling = DateParseHandling.DateTimeOffset,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    }; // For JSON.NET To JSON functions.

    private readonly ILogger<RepositoryService> _logger;
    private readonly Settings _settings;
    private readonly GetDataService _getDataService;
    private readonly IAppCache _cache;
    /// <summary>
    /// Used only to read the request path base for the entity macro links.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;

    public RepositoryService(ILogger<RepositoryService> logger, ScopedSettings scopedSettings, GetDataService getDataService, IAppCache cache, IHttpContextAccessor httpContextAccessor)
    {
        _logger = logger;
        // Keeps the Settings object of the current scope, taken once at construction.
        _settings = scopedSettings.Settings;
        _getDataService = getDataService;
        _cache = cache;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Stores shared Article editor text on ViewBag without coupling the whole service to ASP.NET ViewBag.
    /// </summary>
    public static void ConfigureArticleWorkspace(dynamic viewBag, ArticleDocumentType documentType)
    {
        // The route name also builds the action names: the list action is the route name with "s"
        // appended, so a route name of "Template" gives "Templates", and the edit and read actions
        // both use the route name unchanged.
        string displayName = ArticleDocumentTypeInfo.RouteName(documentType);

        // The document type is stored as its integer value, not as the enum name.
        viewBag.ArticleDocumentType = (int)documentType;
        viewBag.ArticleDisplayName = ArticleDocumentTypeInfo.DisplayName(documentType);
        viewBag.ArticleDisplayNamePlural = ArticleDocumentTypeInfo.PluralName(documentType);
        viewBag.ArticleListAction = $"{displayName}s";
        viewBag.ArticleEditAction = displayName;
        viewBag.ArticleReadAction = displayName;
    }

    /// <summary>
    /// Reads a Repository System Parameter by key and returns a fallback when it is missing or unavailable.
    /// </summary>
    /// <param name="key">The System Parameter key to read.</param>
    /// <param name="fallbackValue">The value to return when the System Parameter cannot be read or has no value.</param>
    /// <returns>The System Parameter value or the supplied fallback value.</returns>
    public async Task<string> GetSystemParameterValueAsync(string key, string fallbackValue)
    {
        try
        {
            // The key is inserted into the request path unchanged, so the caller supplies it
            // already in the form the API route expects.
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/systemParameters/GetByKey/{key}", _jSettings);
            SystemParameter systemParameter = apiCollection?.ToObject<SystemParameter>();

            // A null response, a missing parameter and a value that is empty or only whitespace
            // all give the fallback.
            return string.IsNullOrWhiteSpace(systemParameter?.Value) ? fallbackValue : systemParameter.Value;
        }
        catch (Exception exception)
        {
            // Any failure, such as a network error or a deserialization error, is logged as a
            // warning rather than thrown, so callers always get a string.
            _logger.LogWarning(exception, "Could not read system parameter '{SystemParameterKey}'; using the fallback value.", key);
            return fallbackValue;
        }
    }

    public Task<string> GetReservedArticleTagNamesAsync()
    {
        // Returns DefaultReservedArticleTagNames whenever the ReservedArticleTagNames parameter
        // cannot supply a non-blank value.
        return GetSystemParameterValueAsync(SystemParameterKeys.ReservedArticleTagNames, DefaultReservedArticleTagNames);
    }

    public static string GetProductVersion()
    {
        return DocumentMacroRegistry.RunningProductVersion;
    }

    /// <summary>
    /// Prepares the Article editor. Each supplied resource, category or application id adds exactly
    /// one fetched entity to its list and is echoed on ViewBag. A new Article can then be seeded
    /// from a Template or tied to a Document Profile. Subject macro values are computed only
    /// for an existing Article, and the blank or seeded Article is serialized for the view. The
    /// Template step runs before the Document Profile step, so a Template that sets a document profile
    /// wins over profileId.
    /// </summary>
    public async Task<RepositoryItemViewModel> EditArticle(int? id, int? resourceId, int? categoryId, int? applicationId, ArticleDocumentType documentType, dynamic ViewBag, int? templateId = null, int? profileId = null)
    {
        ViewBag.DocumentMacroDefinitions = DocumentMacroRegistry.GetAvailableDefinitions();
        ViewBag.ProductVersion = GetProductVersion();

        List<Resource> resources = new();
        // The lists hold at most one item each, which is why the template variables below read
        // FirstOrDefault.
        if (resourceId.HasValue)
        {
            ViewBag.ResourceId = resourceId;
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/Resources/{resourceId}", null);
            Resource resource = apiCollection.ToObject<Resource>();
            resources.Add(resource);
        }

        List<Category> categories = new();
        if (categoryId.HasValue)
        {
            ViewBag.CategoryId = categoryId;
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/Categories/{categoryId}", null);
            Category category = apiCollection.ToObject<Category>();
            categories.Add(category);
        }

        List<Application> applications = new();
        if (applicationId.HasValue)
        {
            ViewBag.ApplicationId = applicationId;
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/Applications/{applicationId}", null);
            Application application = apiCollection.ToObject<Application>();
            applications.Add(application);
        }

        // Empty strings and collections, rather than nulls, make the serialized model carry "" and
        // [] for a new Article.
        Article article = new()
        {
            Title = "",
            Slug = "",
            Tags = new List<Tag>(),
            Content = "",
            DocumentType = documentType,
            Resources = resources,
            Categories = categories,
            Applications = applications
        };

        article.CustomMetaDatas = new List<CustomMetaData>();

        // A brand-new Article editor can start from an existing Template.
        if (!id.HasValue && templateId.HasValue && documentType == ArticleDocumentType.Article)
        {
            ApiCollection templateResponse = await _getDataService.GetDataInApiCollection($"api/Articles/{templateId.Value}", null);
            // An empty item collection yields null, so an unknown templateId leaves the blank
            // Article unchanged.
            Article template = templateResponse?.Collection?.Items?.Count > 0 ? templateResponse.ToObject<Article>() : null;

            // Only an Article whose type is Template seeds the new Article; any other type is
            // ignored without error.
            if (template?.DocumentType == ArticleDocumentType.Template)
            {
                // Built from the same single linked entities the page was opened with, so a
                // template placeholder such as "{{ Category.Name }}" resolves only when a
                // categoryId was passed.
                Dictionary<string, string> templateVariables = BuildTemplateVariableValues(resources.FirstOrDefault(), categories.FirstOrDefault(), applications.FirstOrDefault());
                article.Content = ResolveTemplateVariables(template.Content ?? string.Empty, templateVariables);
                article.ContentType = template.ContentType;
                article.Tags = ArticleManager.CloneArticleTags(template.Tags);
                article.CustomMetaDatas = ArticleManager.CloneCustomMetaDatas(template.CustomMetaDatas);
                ViewBag.TemplateArticleId = template.ArticleId;
                ViewBag.TemplateArticleTitle = template.Title;

                List<DocumentProfileContentPartSave> templateContentParts = new();
                // Starter content parts are read only when the template has a document profile;
                // otherwise the list stays empty and only the main content is checked for unfilled
                // placeholders.
                if (template.DocumentProfileId.HasValue)
                {
                    article.DocumentProfileId = template.DocumentProfileId;
                    // The composite request needs the template's own ArticleId, so a template read
                    // without one stops the page with an exception instead of requesting an
                    // invalid path.
                    int templateId2 = template.ArticleId ?? throw new InvalidOperationException($"Template {templateId.Value} was read without an ArticleId");
                    templateContentParts = await GetTemplateStarterContentParts(templateId2, templateVariables);
                    ViewBag.TemplateContentParts = templateContentParts;
                }

                // Runs after the replacement, so it lists only the names with no value. For
                // example, "{{ Owner }}" left in the content and "{{owner}}" left in a part are
                // reported once, sorted together with the others.
                ViewBag.TemplateUnresolvedVariables = FindTemplateVariables(templateContentParts
                    .Select(part => part.Content)
                    .Prepend(article.Content));
            }
        }

        // A brand-new Article editor can also start from an existing Document Profile.
        if (!id.HasValue && profileId.HasValue && article.DocumentProfileId == null && documentType == ArticleDocumentType.Article)
        {
            // Skipped when the Template step already set a document profile. A deleted Document
            // Profile, or an Article of any other type, leaves the new Article unchanged.
            ApiCollection profileResponse = await _getDataService.GetDataInApiCollection($"api/Articles/{profileId.Value}", null);
            Article profile = profileResponse?.Collection?.Items?.Count > 0 ? profileResponse.ToObject<Article>() : null;

            if (profile?.DocumentType == ArticleDocumentType.DocumentProfile && !profile.IsDeleted)
            {
                article.DocumentProfileId = profile.ArticleId;
                // Tying the Article to a Document Profile also switches its content type to Html.
                article.ContentType = ArticleContentType.Html;
            }
        }

        // A new Article gets an empty ordinal dictionary, because the subject lookup needs the
        // saved Article's links.
        ViewBag.ArticleSubjectValues = id.HasValue ? await GetArticleSubjectValuesAsync(id.Value) : new Dictionary<string, string>(StringComparer.Ordinal);
        ViewBag.ArticleModel = JsonConvert.SerializeObject(article);
        // ArticleModel and Article hold the same JSON string under two ViewBag names.
        ViewBag.Article = ViewBag.ArticleModel;
        ViewBag.Id = id;

        string label = ArticleDocumentTypeInfo.DisplayName(documentType);
        // The title uses the display name of the document type, so a Template editor opened with
        // an id is titled "Edit " followed by that name.
        return new RepositoryItemViewModel(id.HasValue ? $"Edit {label}" : $"Add {label}");
    }

    /// <summary>
    /// Finds the single subject among the Article's stored links through DocumentMacroRegistry,
    /// reads that entity and resolves the context-bound macro values for it. No links, no subject
    /// link, an unsupported entity type or a failed read all give an empty ordinal dictionary
    /// instead of an error.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, string>> GetArticleSubjectValuesAsync(int articleId)
    {
        IReadOnlyList<RepositoryEntityInArticle> links = await GetArticleLinksAsync(articleId);
        RepositoryEntityInArticle subjectLink = DocumentMacroRegistry.ResolveSubjectEntityLink(links);
        DocumentEntityInfo subjectEntity = subjectLink == null ? null : await GetMacroEntityAsync((int)subjectLink.EntityType, subjectLink.EntityId);
        if (subjectEntity == null)
        {
            return new Dictionary<string, string>(StringComparer.Ordinal);
        }

        // Outside an HTTP request, or when the application has no path base, the base is an empty
        // string, so the first value passed is "/".
        string pathBase = _httpContextAccessor.HttpContext?.Request.PathBase.Value ?? string.Empty;
        return DocumentMacroRegistry.ResolveContextBound(DocumentEntityMacroContext.Apply(new DocumentMacroContext(), subjectEntity, $"{pathBase}/", pathBase));
    }

    /// <summary>
    /// Reads the Article Links so that entity macros can be resolved from the persisted relation model.
    /// </summary>
    public async Task<List<RepositoryEntityInArticle>> GetArticleLinksAsync(int articleId)
    {
        // A failed read is logged and returns an empty list, so the macro values end up empty and
        // the editor still opens.
        try
        {
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/Articles/{articleId}/Links", _jSettings);
            return apiCollection?.ToObject<List<RepositoryEntityInArticle>>() ?? new List<RepositoryEntityInArticle>();
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not read the links of Article {ArticleId} for the entity macros", articleId);
            return new List<RepositoryEntityInArticle>();
        }
    }

    /// <summary>
    /// Reads an entity from the Web API by its entity type and entity ID and maps it to a minimal resolver entity.
    /// </summary>
    public async Task<DocumentEntityInfo> GetMacroEntityAsync(int? entityType, int? entityId)
    {
        // Returns null without calling the API when the type or id is missing, the id is zero or
        // negative, or the registry does not treat the type as an entity macro kind.
        if (!entityType.HasValue || !entityId.HasValue || entityId.Value <= 0 || !DocumentMacroRegistry.IsEntityMacroKind((ArticleLinkEntityType)entityType.Value))
        {
            return null;
        }

        try
        {
            int id = entityId.Value;
            // Each supported link type maps to its own API path and model before being reduced to
            // a DocumentEntityInfo; a type that passes the check above but has no case here gives
            // null.
            return (ArticleLinkEntityType)entityType.Value switch
            {
                ArticleLinkEntityType.System => DocumentEntityInfo.From(await GetApiItemAsync<RepositorySystem>($"api/Systems/{id}")),
                ArticleLinkEntityType.Service => DocumentEntityInfo.From(await GetApiItemAsync<Service>($"api/Services/{id}")),
                ArticleLinkEntityType.Integration => DocumentEntityInfo.From(await GetApiItemAsync<Integration>($"api/Integrations/{id}")),
                ArticleLinkEntityType.Contract => DocumentEntityInfo.From(await GetApiItemAsync<Contract>($"api/Contracts/{id}")),
                ArticleLinkEntityType.MessageType => DocumentEntityInfo.From(await GetApiItemAsync<MessageType>($"api/MessageTypes/{id}")),
                ArticleLinkEntityType.EndPoint => DocumentEntityInfo.From(await GetApiItemAsync<EndPoint>($"api/EndPoints/{id}")),
                ArticleLinkEntityType.Domain => DocumentEntityInfo.From(await GetApiItemAsync<Domain>($"api/Domains/{id}")),
                _ => null
            };
        }
        catch (Exception exception)
        {
            // The empty-response exception raised by GetApiItemAsync also ends here, so the caller
            // sees null rather than an exception.
            _logger.LogWarning(exception, "Could not read the entity {EntityType} {EntityId} for the entity macros", entityType, entityId);
            return null;
        }
    }

    /// <summary>
    /// Throws on a null response so that GetMacroEntityAsync can log the failed path instead of
    /// converting a null collection.
    /// </summary>
    private async Task<T> GetApiItemAsync<T>(string requestUri)
    {
        ApiCollection apiCollection = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);
        if (apiCollection == null)
        {
            throw new InvalidOperationException($"The Web API returned an empty response for {requestUri}");
        }

        return apiCollection.ToObject<T>();
    }

    /// <summary>
    /// Keys are matched case-insensitively, so "{{ currentyear }}" resolves as well. CurrentDate
    /// (yyyy-MM-dd) and CurrentYear always come from UTC with invariant culture. An absent entity
    /// adds none of its keys, so its placeholders stay in the text and are reported as unfilled. A
    /// present entity with a null property gives an empty string for that key.
    /// </summary>
    private static Dictionary<string, string> BuildTemplateVariableValues(Resource resource, Category category, Application application)
    {
        DateTime utcNow = DateTime.UtcNow;
        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase)
        {
            ["CurrentDate"] = utcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["CurrentYear"] = utcNow.Year.ToString(CultureInfo.InvariantCulture)
        };

        if (resource != null)
        {
            values["Resource.Id"] = resource.ResourceId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            values["Resource.Name"] = resource.Name ?? string.Empty;
            values["Resource.Description"] = resource.Description ?? string.Empty;
            values["Resource.Type"] = nameof(Resource);
            values["Resource.Environment"] = resource.MonitorAgent?.Environment ?? string.Empty;
            values["Resource.System"] = resource.Application?.Name ?? string.Empty;
            values["Resource.Application"] = resource.Application?.Name ?? string.Empty;
            values["Resource.Category"] = resource.Category?.Name ?? string.Empty;
            values["Resource.MonitorAgent"] = resource.MonitorAgent?.Name ?? string.Empty;
        }

        if (category != null)
        {
            values["Category.Id"] = category.CategoryId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            values["Category.Name"] = category.Name ?? string.Empty;
            values["Category.Description"] = category.Description ?? string.Empty;
        }

        if (application != null)
        {
            values["Application.Id"] = application.ApplicationId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            values["Application.Name"] = application.Name ?? string.Empty;
            values["Application.Description"] = application.Description ?? string.Empty;
        }

        return values;
    }

    /// <summary>
    /// Null or empty content is returned as it is, so a part with null content stays null. A
    /// placeholder with no matching key keeps its original text, spacing included, which lets
    /// FindTemplateVariables report it afterwards.
    /// </summary>
    private static string ResolveTemplateVariables(string content, IReadOnlyDictionary<string, string> variables)
    {
        if (string.IsNullOrEmpty(content) || variables == null || variables.Count == 0)
        {
            return content;
        }

        return _templateVariableRegex.Replace(content, match =>
        {
            string variableName = match.Groups[1].Value;
            // For example, with Application.Name set to "Billing", "Owner: {{ Application.Name }}"
            // becomes "Owner: Billing", while "{{ Missing }}" stays as written.
            return variables.TryGetValue(variableName, out string value) ? value ?? string.Empty : match.Value;
        });
    }

    /// <summary>
    /// Reads the template's composite, turns it into stored content parts and fills their
    /// placeholders with the same values as the main content. Any failure is logged as an error and
    /// returns an empty list, so the new Article opens without starter parts.
    /// </summary>
    private async Task<List<DocumentProfileContentPartSave>> GetTemplateStarterContentParts(int templateId, IReadOnlyDictionary<string, string> templateVariables)
    {
        try
        {
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection($"api/Articles/{templateId}/Composite", _jSettings);
            List<DocumentProfileContentPartSave> contentParts = ArticleManager.ToStoredContentParts(apiCollection?.ToObject<DocumentProfileComposite>());

            foreach (DocumentProfileContentPartSave part in contentParts)
            {
                part.Content = ResolveTemplateVariables(part.Content, templateVariables);
            }

            return contentParts;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to read the Content Parts of Template {TemplateId}", templateId);
            return new List<DocumentProfileContentPartSave>();
        }
    }

    /// <summary>
    /// Skips blank contents, collects every placeholder name, removes duplicates without regard to
    /// case (keeping the first spelling seen) and sorts the names the same way.
    /// </summary>
    private static IReadOnlyList<string> FindTemplateVariables(IEnumerable<string> contents)
    {
        return contents
            .Where(content => !string.IsNullOrWhiteSpace(content))
            .SelectMany(content => _templateVariableRegex.Matches(content).Cast<Match>())
            .Select(match => match.Groups[1].Value)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Besides the contract, puts blank System and Service models on ViewBag for dialogs on the
    /// same page. The collections are created empty so the JSON carries [] instead of null.
    /// </summary>
    public async Task<RepositoryContractViewModel> EditContract(int? id, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.ContractModel = JsonConvert.SerializeObject(new Contract
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
            TransportContract = new TransportContract
            {
                Name = "",
                EndPoints = new List<EndPoint>(),
                MessageTypes = new List<MessageType>(),
            }
        });

        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.SystemModel = JsonConvert.SerializeObject(new RepositorySystem
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
        });
        // The blank Service starts as BiDirectional, which the view receives as its initial
        // direction.
        ViewBag.ServiceModel = JsonConvert.SerializeObject(new Service
        {
            Name = "",
            Description = "",
            WebSite = "",
            Direction = Direction.BiDirectional,
            TransportContracts = new List<TransportContract>(),
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>()
        });
        ViewBag.Id = id;

        return new RepositoryContractViewModel(id.HasValue ? "Edit Contract" : "Add Contract");
    }

    /// <summary>
    /// Puts the same blank Custom Field JSON under two ViewBag names. The value type starts as
    /// Text, with both its numeric id and its name taken from the CustomFieldTypes enum.
    /// </summary>
    internal Task<RepositoryItemViewModel> EditCustomField(int? id, dynamic ViewBag)
    {
        ViewBag.CustomFieldModel = JsonConvert.SerializeObject(new CustomField
        {
            Name = "",
            ValueType = new CustomFieldType { CustomFieldTypeId = (int?)CustomFieldTypes.Text, Name = CustomFieldTypes.Text.ToString() },
            Description = "",
            SingleValue = false,
            CustomValues = new List<CustomValue>()
        });

        ViewBag.CustomField = JsonConvert.SerializeObject(new CustomField
        {
            Name = "",
            ValueType = new CustomFieldType { CustomFieldTypeId = (int?)CustomFieldTypes.Text, Name = CustomFieldTypes.Text.ToString() },
            Description = "",
            SingleValue = false,
            CustomValues = new List<CustomValue>()
        });

        ViewBag.Id = id;

        return Task.FromResult(new RepositoryItemViewModel(id.HasValue ? "Edit Custom Field" : "Add Custom Field"));
    }

    internal Task<RepositoryItemViewModel> EditCustomMetaData(int? id, dynamic ViewBag)
    {
        // This copy is serialized with the shared settings, and the copy below with the default
        // settings.
        ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(new CustomMetaData
        {
            Name = "",
            DataType = CustomMetaDataType.Text,
            Description = "",
            CustomValues = new List<CustomValue>()

        }, _jSettings);

        ViewBag.CustomMetaData = JsonConvert.SerializeObject(new CustomMetaData
        {
            Name = "",
            DataType = CustomMetaDataType.Text,
            Description = "",
            CustomValues = new List<CustomValue>()
        });

        ViewBag.Id = id;

        return Task.FromResult(new RepositoryItemViewModel(id.HasValue ? "Edit Custom Metadata" : "Add Custom Metadata"));
    }

    /// <summary>
    /// The blank message type carries the retention days read from the system parameters, so
    /// opening this editor depends on those three API reads.
    /// </summary>
    internal async Task<RepositoryItemViewModel> EditMessageType(int? id, dynamic ViewBag)
    {
        ViewBag.MessageTypeModel = JsonConvert.SerializeObject(await GetDaysToKeepDefaultValuesFromSystemParameters());
        ViewBag.Id = id;

        return new RepositoryItemViewModel(id.HasValue ? "Edit Message Type" : "Add Message Type");
    }

    /// <summary>
    /// Also supplies a blank Custom Field with an empty value list for the page.
    /// </summary>
    internal async Task<RepositoryItemViewModel> EditEndPoint(int? id, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.EndPointModel = JsonConvert.SerializeObject(new EndPoint
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
        });
        ViewBag.CustomField = JsonConvert.SerializeObject(new CustomField
        {
            Name = "",
            CustomValues = new List<CustomValue>()
        });
        ViewBag.Id = id;

        return new RepositoryItemViewModel(id.HasValue ? "Edit End Point" : "Add End Point"); ;
    }

    /// <summary>
    /// The returned view model carries only the title.
    /// </summary>
    internal async Task<RepositoryIntegrationViewModel> EditIntegration(int? id, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.IntegrationModel = JsonConvert.SerializeObject(new Integration
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>()
        });
        ViewBag.Id = id;

        return new RepositoryIntegrationViewModel(id.HasValue ? "Edit Integration" : "Add Integration"); ;
    }

    internal async Task<RepositorySystemViewModel> EditSystem(int? id, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.SystemModel = JsonConvert.SerializeObject(new RepositorySystem
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
        });

        ViewBag.Id = id;

        // The id is passed both on ViewBag and on the view model.
        return new RepositorySystemViewModel(id.HasValue ? "Edit System" : "Add System") { Id = id };
    }

    /// <summary>
    /// showRelations is passed to ViewBag.ShowTabRelations, which the view receives to decide about
    /// the relations tab.
    /// </summary>
    internal async Task<RepositoryServiceViewModel> EditService(int? id, bool showRelations, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.ServiceModel = JsonConvert.SerializeObject(new Service
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
            Integrations = new List<Integration>(),
            TransportContracts = new List<TransportContract>(),
            ServiceRelationsInbound = new List<Service>(),
            ServiceRelationsOutbound = new List<Service>(),
        });

        ViewBag.SystemModel = JsonConvert.SerializeObject(new RepositorySystem
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
        });

        ViewBag.Id = id;
        ViewBag.ShowTabRelations = showRelations;

        return new RepositoryServiceViewModel(id.HasValue ? "Edit Service" : "Add Service");
    }

    /// <summary>
    /// Only the id and the title are prepared; the page gets no blank model from here.
    /// </summary>
    internal async Task<RepositoryItemViewModel> EditBPM(int? id, dynamic ViewBag)
    {
        ViewBag.Id = id;

        return new RepositoryItemViewModel(id.HasValue ? "Edit BPM" : "Add BPM"); ;
    }

    internal async Task<RepositoryItemViewModel> EditMap(int? id, dynamic ViewBag)
    {
        ViewBag.Id = id;

        return new RepositoryItemViewModel(id.HasValue ? "Edit Map" : "Add Map"); ;
    }

    internal async Task<RepositoryItemViewModel> EditDomain(int? id, dynamic ViewBag)
    {
        ViewBag.Id = id;

        return new RepositoryItemViewModel(id.HasValue ? "Edit Domain" : "Add Domain"); ;
    }

    /// <summary>
    /// Builds the same blank Service and System models and title as EditService.
    /// </summary>
    internal async Task<RepositoryServiceViewModel> EditServiceAsync(int? id, bool showRelations, dynamic ViewBag)
    {
        // View will make Ajax call to server when in edit mode (id != 0)
        ViewBag.ServiceModel = JsonConvert.SerializeObject(new Service
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
            Integrations = new List<Integration>(),
            TransportContracts = new List<TransportContract>(),
            ServiceRelationsInbound = new List<Service>(),
            ServiceRelationsOutbound = new List<Service>(),
        });

        ViewBag.SystemModel = JsonConvert.SerializeObject(new RepositorySystem
        {
            Name = "",
            Description = "",
            WebSite = "",
            CustomFields = new List<CustomField>(),
            CustomMetaDatas = new List<CustomMetaData>(),
        });

        ViewBag.Id = id;
        ViewBag.ShowTabRelations = showRelations;

        return new RepositoryServiceViewModel(id.HasValue ? "Edit Service" : "Add Service");
    }

    /// <summary>
    /// Reads the three default retention periods for message data, events and context and puts them
    /// into a blank message type. The request paths also serve as cache keys, so each value is
    /// cached on its own and shared by every caller for fifteen seconds. The three reads run one
    /// after another.
    /// </summary>
    public async Task<MessageTypeDto> GetDaysToKeepDefaultValuesFromSystemParameters()
    {
        string messageDataDefaultKey = $"api/systemParameters/DaysToKeepMessageDataDefault";
        string messageEventsDefaultKey = $"api/systemParameters/DaysToKeepMessageEventsDefault";
        string messageContextDefaultKey = $"api/systemParameters/DaysToKeepMessageContextDefault";
        // Absolute lifetime, counted from the moment an entry is added; a change to the parameter
        // shows up at most this long after it was cached.
        TimeSpan defaultsCacheDuration = TimeSpan.FromSeconds(15);

        MessageTypeDto messageTypeDto = new()
        {
            Name = "",
            Description = "",
            WebSite = ""
        };

        // Passes no serializer settings, so the response is read with the data service's own
        // defaults.
        async Task<ApiCollection> GetCollectionAsync(string key)
        {
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection(key, null);
            return apiCollection;
        }

        // The retriever runs only when the key is not already cached, and the API response is read
        // directly as an integer.
        var messageDataDays = await GetCacheValue(
            messageDataDefaultKey,
            async () =>
            {
                ApiCollection apiCollection = await GetCollectionAsync(messageDataDefaultKey);
                return apiCollection.ToObject<int>();
            },
            defaultsCacheDuration);

        messageTypeDto.DaysToKeepBodies = messageDataDays;

        var messageEventsDays = await GetCacheValue(
            messageEventsDefaultKey,
            async () =>
            {
                ApiCollection apiCollection = await GetCollectionAsync(messageEventsDefaultKey);
                return apiCollection.ToObject<int>();
            },
            defaultsCacheDuration);

        messageTypeDto.DaysToKeepEvents = messageEventsDays;

        var messageContextDays = await GetCacheValue(
            messageContextDefaultKey,
            async () =>
            {
                ApiCollection apiCollection = await GetCollectionAsync(messageContextDefaultKey);
                return apiCollection.ToObject<int>();
            },
            defaultsCacheDuration);

        messageTypeDto.DaysToKeepContext = messageContextDays;

        // ViewModel is required
        messageTypeDto.CustomFields = new List<CustomField>();
        messageTypeDto.CustomMetaDatas = new List<CustomMetaData>();

        return messageTypeDto;
    }

    public async Task<T> GetCacheValue<T>(string key, Func<Task<T>> dataRetriever, TimeSpan cacheDuration)
    {
        // The cached item is the Task returned by the retriever, so callers within the lifetime
        // await the same result instead of calling the API again. The expiry is an absolute time
        // computed from DateTimeOffset.Now when this call is made.
        try
        {
            var cachedValue = await _cache.GetOrAdd(key, () => dataRetriever(), DateTimeOffset.Now.Add(cacheDuration));
            return cachedValue;
        }
        catch
        {
            // A failed read is not kept, so the next call retries the API.
            _cache.Remove(key);
            throw;
        }
    }

    /// <summary>
    /// Returns the custom metadata at requestUri only when the user's permissions allow the object
    /// type. Otherwise it returns an empty list without calling the API.
    /// </summary>
    public async Task<List<CustomMetaData>> IsPermittedGetCustomMetaDatas(
        string requestUri,
        PermissionObjectTypes objectType,
        List<Permission> currentUserPermissions)
    {
        List<CustomMetaData> customMetaDatas = new();

        bool isPermitted = Permission.IsPermitted(currentUserPermissions, objectType);

        if (isPermitted)
        {
            ApiCollection apiCollection = await _getDataService.GetDataInApiCollection(requestUri, null);
            customMetaDatas = apiCollection.ToObject<List<CustomMetaData>>();
        }

        return customMetaDatas;
    }
}
