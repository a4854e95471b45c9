/*
 * Prepares the data that repository edit views need: it fills the caller's dynamic ViewBag with
 * JSON-serialized blank models, ids and captions, and returns a small view model carrying the page
 * title. API reads go through GetDataService, whose ApiCollection results are converted with
 * ToObject, and System Parameters fall back to a supplied value when they are empty or cannot be
 * read. For a new Article Document, EditArticle loads the linked Resource, Category and
 * Application, can seed content from a Template by substituting {{Name}} placeholders, and can
 * attach a Document Profile. Message Type retention defaults are read through the shared IAppCache
 * and kept for fifteen minutes per key.
 */
using LazyCache;
using LazyCache.Providers;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Config;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.WebClientCore.Helpers;

namespace Gallerel.WebClientCore.Services
{
    /// <summary>
    /// Configuration Repository Service.
    /// </summary>
    public class RepositoryService
    {
        /// <summary>
        /// Default reserved Article Tag names used when the <c>ReservedArticleTagNames</c> System Parameter is missing or not readable.
        /// </summary>
        public const string DefaultReservedArticleTagNames = "Template;Default;System";

        /// <summary>
        /// Matches a double-brace placeholder with optional whitespace inside and captures a name
        /// made of letters, digits, underscore, dot or hyphen, so "{{ Resource.Name }}" captures
        /// "Resource.Name" while "{{Resource Name}}" is not matched and stays as literal text.
        /// ResolveTemplateVariables and FindTemplateVariables both use it, so substitution and the
        /// unresolved-variable report agree on which tokens count.
        /// </summary>
        private static readonly Regex _templateVariableRegex = new Regex(@"\{\{\s*([A-Za-z0-9_.-]+)\s*\}\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Dates are parsed as DateTimeOffset, written in Microsoft date format and normalized to
        /// UTC, and reference loops are skipped instead of throwing. Only some reads and one
        /// SerializeObject call below pass these settings; the others do not.
        /// </summary>
        private static readonly JsonSerializerSettings _jSettings =
          new JsonSerializerSettings
          {
              DateParseHandling = DateParseHandling.DateTimeOffset,
              DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
              DateTimeZoneHandling = DateTimeZoneHandling.Utc,
              ReferenceLoopHandling = ReferenceLoopHandling.Ignore
          };

        private readonly Microsoft.Extensions.Logging.ILogger<RepositoryService> _logger;
        private readonly Settings _settings;
        private readonly GetDataService _getDataService;
        private readonly IAppCache _cache;

        public RepositoryService(Microsoft.Extensions.Logging.ILogger<RepositoryService> logger, ScopedSettings scopedSettings, GetDataService getDataService, IAppCache cache)
        {
            _logger = logger;
            // Only the Settings object is kept, not the ScopedSettings wrapper, so the reference
            // is captured once when the service is constructed.
            _settings = scopedSettings.Settings;
            _getDataService = getDataService;
            _cache = cache;
        }

        /// <summary>
        /// Configures the ViewBag values driving the Article workspace navigation and captions for a document type.
        /// </summary>
        public static void ConfigureArticleWorkspace(dynamic ViewBag, ArticleDocumentType documentType)
        {
            // The route name is the base for all three actions; the list action is it with an s
            // appended, so a route name of Guide would give a list action of Guides.
            string routeName = ArticleDocumentTypeInfo.RouteName(documentType);

            // Stored as the enum's integer value, so the view works with the number rather than
            // the enum name.
            ViewBag.ArticleDocumentType = (int)documentType;
            ViewBag.ArticleDisplayName = ArticleDocumentTypeInfo.DisplayName(documentType);
            ViewBag.ArticleDisplayNamePlural = ArticleDocumentTypeInfo.PluralName(documentType);
            ViewBag.ArticleListAction = $"{routeName}s";
            ViewBag.ArticleEditAction = routeName;
            ViewBag.ArticleReadAction = routeName;
        }

        /// <summary>
        /// Retrieves the value of a System Parameter, returning a fallback when the parameter is missing or cannot be read.
        /// </summary>
        public async Task<string> GetSystemParameterValueAsync(string key, string fallbackValue)
        {
            // The whole read sits inside the try, so any failure, from the request or from
            // conversion, ends in the fallback instead of reaching the caller.
            try
            {
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection($"api/systemParameters/GetByKey/{key}", _jSettings);
                // The null-conditional steps let a missing collection or a missing record flow
                // through to the fallback check below.
                SystemParameter systemParameter = apiCollection?.ToObject<SystemParameter>();
                string value = systemParameter?.Value;

                // Whitespace counts as missing, so a stored value of "  " also returns
                // fallbackValue.
                return string.IsNullOrWhiteSpace(value) ? fallbackValue : value;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read system parameter '{SystemParameterKey}'; using the fallback value.", key);
                return fallbackValue;
            }
        }

        /// <summary>
        /// Retrieves the semicolon separated list of reserved Article Tag names.
        /// </summary>
        public Task<string> GetReservedArticleTagNamesAsync()
        {
            // When the parameter is blank or unreadable the caller gets
            // DefaultReservedArticleTagNames, still as a single semicolon separated string.
            return GetSystemParameterValueAsync(Gallerel.Libraries.Core.SystemParameterKeys.ReservedArticleTagNames, DefaultReservedArticleTagNames);
        }

        /// <summary>
        /// Retrieves the current product version.
        /// </summary>
        public Task<string> GetProductVersionAsync()
        {
            // The fallback is an empty string, so callers receive "" rather than null when no
            // version is available.
            return GetSystemParameterValueAsync(Gallerel.Libraries.Core.SystemParameterKeys.Version, string.Empty);
        }

        /// <summary>
        /// Builds the editor for an Article of the given document type. The model sent to the view
        /// is always a blank Article; id only decides the caption, ViewBag.Id and whether Template
        /// or Profile seeding may run, which happens only for new Documents. Related ids load one
        /// entity each and are echoed into the ViewBag.
        /// </summary>
        public async Task<RepositoryItemViewModel> EditArticle(int? id, int? resourceId, int? categoryId, int? applicationId, ArticleDocumentType documentType, dynamic ViewBag, int? templateId = null, int? profileId = null)
        {
            // Macro definitions and the product version are placed in the ViewBag first, so they
            // are present whichever seeding branch runs below.
            ViewBag.DocumentMacroDefinitions = Gallerel.Libraries.Core.DocumentMacroRegistry.GetAvailableDefinitions();
            string productVersionSystemParameter = await GetProductVersionAsync();
            ViewBag.ProductVersionSystemParameter = productVersionSystemParameter;

            // Each of the three lists holds at most one entity, the one for the supplied id, and
            // stays empty when no id is given; exceptions from these reads are not caught here.
            List<Resource> resources = new();
            if (resourceId.HasValue)
            {
                ViewBag.ResourceId = resourceId;
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"api/Resources/{resourceId}");
                Resource resource = apiCollection.ToObject<Resource>();
                resources.Add(resource);
            }

            List<Category> categories = new();
            if (categoryId.HasValue)
            {
                ViewBag.CategoryId = categoryId;
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"api/Categories/{categoryId}");
                Category category = apiCollection.ToObject<Category>();
                categories.Add(category);
            }

            List<Application> applications = new();
            if (applicationId.HasValue)
            {
                ViewBag.ApplicationId = applicationId;
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"api/Applications/{applicationId}");
                Application application = apiCollection.ToObject<Application>();
                applications.Add(application);
            }

            // Empty strings and empty lists give the client-side editor defined fields instead of
            // nulls.
            Article article = new()
            {
                Title = "",
                Slug = "",
                ArticleTags = new List<ArticleTag>(),
                Content = "",
                DocumentType = documentType,
                Resources = resources,
                Categories = categories,
                Applications = applications
            };
            article.CustomMetaDatas = new List<CustomMetaData>();

            // Seed a new Article Document from a selected Template.
            if (!id.HasValue && templateId.HasValue && documentType == ArticleDocumentType.Document)
            {
                // An empty item collection is treated as no template, so a Template id that
                // returns nothing leaves the blank model unchanged.
                ApiCollection templateCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"api/Articles/{templateId.Value}");
                Article template = templateCollection?.Collection?.Items?.Count > 0 ? templateCollection.ToObject<Article>() : null;
                // The loaded Article must itself be a Template; any other document type is ignored
                // and the Document starts blank.
                if (template?.DocumentType == ArticleDocumentType.Template)
                {
                    // The variable set is built from the first, and only, related entity of each
                    // kind, so placeholders for a kind with no supplied id are not resolved.
                    Dictionary<string, string> templateVariables = BuildTemplateVariableValues(resources.FirstOrDefault(), categories.FirstOrDefault(), applications.FirstOrDefault());

                    // Null template content is treated as empty, so the new content is never null
                    // on this path.
                    article.Content = ResolveTemplateVariables(template.Content ?? string.Empty, templateVariables);
                    article.ContentType = template.ContentType;
                    // Tags and metadata are cloned through ArticleManager rather than assigned
                    // directly, so the new Document gets its own lists instead of the template's.
                    article.ArticleTags = Gallerel.Libraries.Core.ArticleManager.CloneArticleTags(template.ArticleTags);
                    article.CustomMetaDatas = Gallerel.Libraries.Core.ArticleManager.CloneCustomMetaDatas(template.CustomMetaDatas);

                    ViewBag.TemplateArticleId = template.ArticleId;
                    ViewBag.TemplateArticleTitle = template.Title;

                    // Stays empty unless the Template has a Document Profile, in which case the
                    // unresolved scan below covers only the main content.
                    List<DocumentProfileContentPartSave> contentParts = new();

                    // Structured Documents seed the multi Content Part editor from the Template content.
                    if (template.DocumentProfileId.HasValue)
                    {
                        // Structured Documents inherit the Template's profile and are forced to
                        // Html content, overriding the content type copied just above.
                        article.DocumentProfileId = template.DocumentProfileId;
                        article.ContentType = ArticleContentType.Html;

                        // ArticleId is nullable on the model; a Template read without one throws
                        // InvalidOperationException, which this method does not catch.
                        int templateIdValue = template.ArticleId ?? throw new InvalidOperationException($"Template {templateId.Value} was read without an ArticleId");
                        // Read failures inside this call are logged and yield an empty list, so
                        // the editor then opens with no Content Parts.
                        contentParts = await GetTemplateStarterContentParts(templateIdValue, templateVariables);
                        ViewBag.TemplateContentParts = contentParts;
                    }

                    // Scans the already substituted main content followed by each part's content,
                    // so only names left unreplaced are reported, such as {{Owner}} when no Owner
                    // variable exists. The list is distinct and sorted case-insensitively.
                    ViewBag.TemplateUnresolvedVariables = FindTemplateVariables(contentParts.Select(part => part.Content).Prepend(article.Content));
                }
            }

            // Seed a new Document from a selected Document Profile.
            if (!id.HasValue && profileId.HasValue && article.DocumentProfileId == null && documentType == ArticleDocumentType.Document)
            {
                // Runs only when no profile was already set, so a profile taken from a Template
                // wins over profileId.
                ApiCollection profileCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"api/Articles/{profileId.Value}");
                Article profile = profileCollection?.Collection?.Items?.Count > 0 ? profileCollection.ToObject<Article>() : null;
                // The loaded Article must be a Profile that is not deleted; otherwise no profile
                // is attached and the content type is left as it was.
                if (profile != null && profile.DocumentType == ArticleDocumentType.Profile && !profile.IsDeleted)
                {
                    // The profile Article's own id becomes the Document's DocumentProfileId, and
                    // the Document switches to Html content.
                    article.DocumentProfileId = profile.ArticleId;
                    article.ContentType = ArticleContentType.Html;
                }
            }

            // The same JSON string is stored under both ArticleModel and Article.
            ViewBag.ArticleModel = JsonConvert.SerializeObject(article);
            ViewBag.Article = ViewBag.ArticleModel;
            ViewBag.Id = id;

            string readDocType = Gallerel.WebClientCore.Helpers.ArticleDocumentTypeInfo.DisplayName(documentType);
            // The caption is "Edit " or "Add " followed by the type's display name, chosen by
            // whether id has a value.
            return new RepositoryItemViewModel(id.HasValue ? $"Edit {readDocType}" : $"Add {readDocType}");
        }

        /// <summary>
        /// Builds the standard template variable values that are resolved when a Document is seeded from a Template.
        /// </summary>
        private static Dictionary<string, string> BuildTemplateVariableValues(Resource resource, Category category, Application application)
        {
            // UTC is used so the date values do not depend on the server's time zone.
            DateTime now = DateTime.UtcNow;

            // Keys compare case-insensitively, so {{currentdate}} and {{CurrentDate}} resolve to
            // the same value. The date uses a year-month-day pattern with invariant culture.
            Dictionary<string, string> variables = new(StringComparer.OrdinalIgnoreCase)
            {
                ["CurrentDate"] = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["CurrentYear"] = now.Year.ToString(CultureInfo.InvariantCulture)
            };

            // When no Resource was supplied, no Resource keys are added at all, so those
            // placeholders stay in the text and are reported as unresolved.
            if (resource != null)
            {
                // Missing values become empty strings while the key is still added, so a
                // placeholder for a known key is always replaced, possibly with nothing.
                variables["Resource.Id"] = resource.ResourceId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                variables["Resource.Name"] = resource.Name ?? string.Empty;
                variables["Resource.Description"] = resource.Description ?? string.Empty;
                // Resource.Type is always the literal text Resource.
                variables["Resource.Type"] = "Resource";
                variables["Resource.Environment"] = resource.MonitorAgent?.Environment ?? string.Empty;
                // Resource.System and Resource.Application both take the name of the resource's
                // Application.
                variables["Resource.System"] = resource.Application?.Name ?? string.Empty;
                variables["Resource.Application"] = resource.Application?.Name ?? string.Empty;
                variables["Resource.Category"] = resource.Category?.Name ?? string.Empty;
                variables["Resource.MonitorAgent"] = resource.MonitorAgent?.Name ?? string.Empty;
            }

            if (category != null)
            {
                variables["Category.Id"] = category.CategoryId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                variables["Category.Name"] = category.Name ?? string.Empty;
                variables["Category.Description"] = category.Description ?? string.Empty;
            }

            if (application != null)
            {
                variables["Application.Id"] = application.ApplicationId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                variables["Application.Name"] = application.Name ?? string.Empty;
                variables["Application.Description"] = application.Description ?? string.Empty;
            }

            return variables;
        }

        /// <summary>
        /// Resolves standard template variables of the form <c>{{Name}}</c> using the provided variable set.
        /// Unknown variables are left untouched.
        /// </summary>
        private static string ResolveTemplateVariables(string content, IReadOnlyDictionary<string, string> variables)
        {
            // Null or empty content is returned as given, so null stays null; an empty or missing
            // variable set also leaves the content untouched.
            if (string.IsNullOrEmpty(content) || variables == null || variables.Count == 0)
            {
                return content;
            }

            // Each match is looked up by its captured name. A known name is replaced by its value,
            // with null written as empty, and an unknown one returns the whole match text
            // unchanged. For example, "Team {{ Category.Name }}" with Category.Name "Ops" becomes
            // "Team Ops".
            return _templateVariableRegex.Replace(content, match =>
            {
                string key = match.Groups[1].Value;
                return variables.TryGetValue(key, out string value) ? (value ?? string.Empty) : match.Value;
            });
        }

        /// <summary>
        /// Reads the Content Parts of a Template Document so a new Document can be seeded with the same Document Profile.
        /// Template variables are resolved from the provided variable set.
        /// </summary>
        private async Task<List<DocumentProfileContentPartSave>> GetTemplateStarterContentParts(int templateId, IReadOnlyDictionary<string, string> templateVariables)
        {
            try
            {
                // Reads the Template's composite view and lets ArticleManager flatten it into
                // storable Content Parts; a null collection is passed on as a null composite.
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection($"api/Articles/{templateId}/Composite", _jSettings);
                List<DocumentProfileContentPartSave> contentParts = Gallerel.Libraries.Core.ArticleManager.ToStoredContentParts(apiCollection?.ToObject<DocumentProfileComposite>());

                foreach (DocumentProfileContentPartSave part in contentParts)
                {
                    // Each part's content is replaced in place, so the returned list already
                    // carries the resolved text.
                    part.Content = ResolveTemplateVariables(part.Content, templateVariables);
                }

                return contentParts;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the conversion, is logged with the Template id
                // and an empty list is returned, so seeding continues without parts.
                _logger.LogError(ex, "Failed to read the Content Parts of Template {TemplateId}", templateId);
                return new List<DocumentProfileContentPartSave>();
            }
        }

        /// <summary>
        /// Finds all standard template variable names used in the provided contents.
        /// </summary>
        private static IReadOnlyList<string> FindTemplateVariables(IEnumerable<string> contents)
        {
            // Blank contents are skipped, and every placeholder name is collected, then
            // de-duplicated case-insensitively keeping the first spelling, then sorted
            // case-insensitively. For example, contents "{{B}} {{a}}" and "{{A}}" give the names
            // B, a and A, which become a and B.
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
        /// Fills the ViewBag with three blank models, Contract, System and Service, so the contract
        /// editor and its related dialogs start from empty objects.
        /// </summary>
        public async Task<RepositoryContractViewModel> EditContract(int? id, dynamic ViewBag)
        {
            // The Contract carries a nested TransportContract with empty EndPoints and
            // MessageTypes lists, so the client can add to them without creating them first.
            ViewBag.ContractModel = JsonConvert.SerializeObject(
                new Contract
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
                        MessageTypes = new List<MessageType>()
                    }
                });

            ViewBag.SystemModel = JsonConvert.SerializeObject(
                new Gallerel.Libraries.Model.Config.System
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            // A new Service defaults to the Inbound direction.
            ViewBag.ServiceModel = JsonConvert.SerializeObject(
                new Service
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    Direction = Direction.Inbound,
                    TransportContracts = new List<TransportContract>(),
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            ViewBag.Id = id;

            var name = id.HasValue ? "Edit Contract" : "Add Contract";
            return new RepositoryContractViewModel(name);
        }
        internal Task<RepositoryItemViewModel> EditCustomField(int? id, dynamic ViewBag)
        {
            // The same blank Custom Field, of value type id 1 named Text with multiple values
            // allowed, is serialized under both CustomFieldModel and CustomField.
            ViewBag.CustomFieldModel = JsonConvert.SerializeObject(
                new CustomField
                {
                    Name = "",
                    ValueType = new CustomFieldType
                    {
                        CustomFieldTypeId = 1,
                        Name = "Text"
                    },
                    Description = "",
                    SingleValue = false,
                    CustomValues = new List<CustomValue>()
                });

            ViewBag.CustomField = JsonConvert.SerializeObject(
                new CustomField
                {
                    Name = "",
                    ValueType = new CustomFieldType
                    {
                        CustomFieldTypeId = 1,
                        Name = "Text"
                    },
                    Description = "",
                    SingleValue = false,
                    CustomValues = new List<CustomValue>()
                });

            ViewBag.Id = id;

            var name = id.HasValue ? "Edit Custom Field" : "Add Custom Field";
            return Task.FromResult(new RepositoryItemViewModel(name));
        }
        internal Task<RepositoryItemViewModel> EditCustomMetaData(int? id, dynamic ViewBag)
        {
            // Both keys receive a blank Text metadata item; only this first one is serialized with
            // _jSettings.
            ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(
                new CustomMetaData
                {
                    Name = "",
                    DataType = CustomMetaDataType.Text,
                    Description = "",
                    CustomValues = new List<CustomValue>()
                }, _jSettings);

            ViewBag.CustomMetaData = JsonConvert.SerializeObject(
                new CustomMetaData
                {
                    Name = "",
                    DataType = CustomMetaDataType.Text,
                    Description = "",
                    CustomValues = new List<CustomValue>()
                });

            ViewBag.Id = id;

            var name = id.HasValue ? "Edit Custom Metadata" : "Add Custom Metadata";
            return Task.FromResult(new RepositoryItemViewModel(name));
        }

        internal async Task<RepositoryItemViewModel> EditMessageType(int? id, dynamic ViewBag)
        {
            // The blank Message Type comes from the retention defaults, so any failure reading
            // those System Parameters reaches the caller of this method.
            ViewBag.MessageTypeModel = JsonConvert.SerializeObject(await GetDaysToKeepDefaultValuesFromSystemParameters());
            ViewBag.Id = id;

            var name = id.HasValue ? "Edit Message Type" : "Add Message Type";
            return new RepositoryItemViewModel(name);
        }

        internal async Task<RepositoryItemViewModel> EditEndPoint(int? id, dynamic ViewBag)
        {
            // A blank End Point with empty custom field and metadata lists.
            ViewBag.EndPointModel = JsonConvert.SerializeObject(
                new EndPoint
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            // This Custom Field carries only a name and an empty value list and sets no value
            // type.
            ViewBag.CustomField = JsonConvert.SerializeObject(
                new CustomField
                {
                    Name = "",
                    CustomValues = new List<CustomValue>()
                });

            ViewBag.Id = id;

            var name = id.HasValue ? "Edit End Point" : "Add End Point";
            return new RepositoryItemViewModel(name);
        }
        
        internal async Task<RepositoryIntegrationViewModel> EditIntegration(int? id, dynamic ViewBag)
        {
            // A blank Integration with empty custom field and metadata lists.
            ViewBag.IntegrationModel = JsonConvert.SerializeObject(
                new Integration
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            ViewBag.Id = id;

            var name = id.HasValue ? "Edit Integration" : "Add Integration";
            return new RepositoryIntegrationViewModel(name);
        }

        internal async Task<RepositorySystemViewModel> EditSystem(int? id, dynamic ViewBag)
        {
            ViewBag.SystemModel = JsonConvert.SerializeObject(
                new Gallerel.Libraries.Model.Config.System
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            ViewBag.Id = id;
            
            var name = id.HasValue ? "Edit System" : "Add System";
            // Among the Edit methods here, only this one also sets Id on the returned view model.
            return new RepositorySystemViewModel(name) { Id = id };
        }

        internal async Task<RepositoryServiceViewModel> EditService(int? id, bool showRelations, dynamic ViewBag)
        {
            // The blank Service includes empty Integration, Transport Contract and both relation
            // lists, so the relations tab can start adding entries.
            ViewBag.ServiceModel = JsonConvert.SerializeObject(
                new Service
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>(),
                    Integrations = new List<Integration>(),
                    TransportContracts = new List<TransportContract>(),
                    ServiceRelationsInbound = new List<Service>(),
                    ServiceRelationsOutbound = new List<Service>()
                });

            ViewBag.SystemModel = JsonConvert.SerializeObject(
                new Gallerel.Libraries.Model.Config.System
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            ViewBag.Id = id;
            // showRelations is passed straight to the view to decide whether the relations tab is
            // shown.
            ViewBag.ShowTabRelations = showRelations;
            
            var name = id.HasValue ? "Edit Service" : "Add Service";
            return new RepositoryServiceViewModel(name);
        }

        internal async Task<RepositoryItemViewModel> EditBPM(int? id, dynamic ViewBag)
        {
            // Only the id and the caption are set for BPM, with no blank model in the ViewBag;
            // EditMap and EditDomain below do the same.
            ViewBag.Id = id;
            var name = id.HasValue ? "Edit BPM" : "Add BPM";
            return new RepositoryItemViewModel(name);
        }

        internal async Task<RepositoryItemViewModel> EditMap(int? id, dynamic ViewBag)
        {
            ViewBag.Id = id;
            var name = id.HasValue ? "Edit Map" : "Add Map";
            return new RepositoryItemViewModel(name);
        }

        internal async Task<RepositoryItemViewModel> EditDomain(int? id, dynamic ViewBag)
        {
            ViewBag.Id = id;
            var name = id.HasValue ? "Edit Domain" : "Add Domain";
            return new RepositoryItemViewModel(name);
        }

        internal async Task<RepositoryServiceViewModel> EditServiceAsync(int? id, bool showRelations, dynamic ViewBag)
        {
            // Sets the same ViewBag keys, with the same blank Service and System models, as
            // EditService.
            ViewBag.ServiceModel = JsonConvert.SerializeObject(
                new Service
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>(),
                    Integrations = new List<Integration>(),
                    TransportContracts = new List<TransportContract>(),
                    ServiceRelationsInbound = new List<Service>(),
                    ServiceRelationsOutbound = new List<Service>()
                });

            ViewBag.SystemModel = JsonConvert.SerializeObject(
                new Gallerel.Libraries.Model.Config.System
                {
                    Name = "",
                    Description = "",
                    WebSite = "",
                    CustomFields = new List<CustomField>(),
                    CustomMetaDatas = new List<CustomMetaData>()
                });

            ViewBag.Id = id;
            ViewBag.ShowTabRelations = showRelations;

            var name = id.HasValue ? "Edit Service" : "Add Service";
            return new RepositoryServiceViewModel(name);
        }

        public async Task<MessageTypeDto> GetDaysToKeepDefaultValuesFromSystemParameters()
        {
            // The request URIs also serve as the cache keys, so every RepositoryService sharing
            // this IAppCache reuses the same cached defaults.
            string messageDataDefaultKey = "api/systemParameters/DaysToKeepMessageDataDefault";
            string messageEventsDefaultKey = "api/systemParameters/DaysToKeepMessageEventsDefault";
            string messageContextDefaultKey = "api/systemParameters/DaysToKeepMessageContextDefault";

            // Name, Description and WebSite start empty; the three retention values are filled
            // from separate cached reads.
            MessageTypeDto messageType = new MessageTypeDto
            {
                Name = "",
                Description = "",
                WebSite = ""
            };

            // Each default is read and cached on its own, so a failure on one read throws from
            // this method and the remaining values are not read.
            messageType.DaysToKeepBodies = await GetCacheValue<int>(
                messageDataDefaultKey,
                async () =>
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection(requestUri: messageDataDefaultKey);
                    return apiCollection.ToObject<int>();
                },
                TimeSpan.FromMinutes(15));

            messageType.DaysToKeepEvents = await GetCacheValue<int>(
                messageEventsDefaultKey,
                async () =>
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection(requestUri: messageEventsDefaultKey);
                    return apiCollection.ToObject<int>();
                },
                TimeSpan.FromMinutes(15));

            messageType.DaysToKeepContext = await GetCacheValue<int>(
                messageContextDefaultKey,
                async () =>
                {
                    var apiCollection = await _getDataService.GetDataInApiCollection(requestUri: messageContextDefaultKey);
                    return apiCollection.ToObject<int>();
                },
                TimeSpan.FromMinutes(15));

            // Empty lists are set last so the serialized model always carries both collections.
            messageType.CustomFields = new List<CustomField>();
            messageType.CustomMetaDatas = new List<CustomMetaData>();

            return messageType;
        }

        /// <summary>
        /// The retriever runs only when the key is absent or its fifteen-minute entry has expired;
        /// otherwise the stored result is returned and dataRetriever is not called.
        /// </summary>
        public async Task<T> GetCacheValue<T>(string key, Func<Task<T>> dataRetriever, TimeSpan cacheDuration)
        {
            try
            {
                T cachedData = await _cache.GetOrAdd(key, () => dataRetriever(), cacheDuration);
                return cachedData;
            }
            catch
            {
                // A failed read is not kept, so the next call retries the API.
                _cache.Remove(key);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Gets CustomMetaDatas for dropdown in view.
        /// </summary>
        public async Task<List<CustomMetaData>> IsPermittedGetCustomMetaDatas(string requestUri, PermissionObjectTypes objectType, List<Permission> currentUserPermissions)
        {
            // The permission check runs before any request, so a user without permission for
            // objectType gets an empty list, and so an empty dropdown, instead of an error.
            if (Permission.IsPermitted(currentUserPermissions: currentUserPermissions, objectType: objectType))
            {
                // requestUri is used exactly as the caller supplies it, and the response is read
                // as a list of Custom Metadata items.
                ApiCollection apiCollection = await this._getDataService.GetDataInApiCollection(requestUri: $"{requestUri}");
                return apiCollection.ToObject<List<CustomMetaData>>();
            }
            else
            {
                return new List<CustomMetaData>();
            }
        }
    }
}
