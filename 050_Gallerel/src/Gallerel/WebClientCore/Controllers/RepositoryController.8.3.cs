using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Controllers
{
    // Edit action moved out of RepositoryController.8.cs: it needs types found nowhere (see the csproj).
    public partial class RepositoryController
    {
        /// <summary>
        /// edit.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="id">The id.</param>
        /// <param name="resourceId">The resource id.</param>
        /// <param name="categoryId">The category id.</param>
        /// <param name="applicationId">The application id.</param>
        /// <param name="templateId">Preselected template id.</param>
        /// <param name="showRelations">Whether to show relations.</param>
        /// <param name="profileId">Preselected document profile id.</param>
        /// <returns>The result.</returns>
        [Authorize(Policy = "Repository")]
        [GallerelActivePart(IntegrationManagerLight.SaveRepositoryItem)]
        public async Task<ViewResult> Edit(string item, int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null, int? templateId = null, bool showRelations = false, int? profileId = null) {
            // Logged before the security check, so denied requests are traced too.
            this._logger.LogDebug("Loading Repository item {item}, id {id}", item, id);

            //Security 
            if (!this.HasPermissionForRepositoryItem(id, item)) {
                // Access is checked before anything is loaded; a denied user gets the shared Error
                // view with these two messages and no model.
                ViewData["Error"] = $"Missing required access rights.";
                ViewData["ErrorDescription"] = "Please contact Gallerel administrator for more information about your security settings.";

                return this.View("Error");
            }

            //Adds the context for the view as JSON - used to inject data that should be added to all sub tabstrips and grids
            ViewBag.MonitorViewContainerParametersJSON = JsonConvert.SerializeObject(new { MonitorViewId = 1, ResourceId = resourceId ?? 0 });

            //Do the Ask
            var model = await this._webUserInformation.GetRepositoryViewModel();

            // A value here sends the request down the document workspace branch; without one, the
            // switch below fetches a plain repository object.
            var articleWorkspaceItemType = this.GetArticleWorkspaceItemType(item);

            if (articleWorkspaceItemType.HasValue) {
                // The composite from the view model is kept only if its type matches the requested
                // one. Otherwise an empty composite of the requested type replaces it, so opening
                // "Template" while the model holds a Snippet starts blank.
                if (model.ArticleComposite == null || model.ArticleComposite.DocumentType != articleWorkspaceItemType.Value) {
                    model.ArticleComposite = ArticleComposite.Empty(articleWorkspaceItemType.Value);
                }

                // The page title comes from the document type label, not from a stored article
                // name.
                model.Name = ArticleComposite.GetLabel(model.ArticleComposite.DocumentType);
                model.Id = id;

                // Enrich linked Actions for surface-agnostic master-detail rendering
                await this._webUserInformation.EnrichArticleActionsAsync(model.ArticleComposite);

                // Create-time template preselect (request-scoped)
                int? initialTemplateId = templateId;
                // A default template is looked up only when the request named none, the document
                // is not itself a template and the user may generate from templates. On create
                // model.Id is null, so the permission is checked against 0.
                if (initialTemplateId is null
                    && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && this._webUserInformation.HasPermissionForAction(model.Id ?? 0, (int)OperationType.GenerateFromTemplate)) {
                    var defaultTmpl = await this._webUserInformation.ArticleIntegrationService
                        .GetDefaultForTypeAsync(ArticleDocumentType.Template);
                    // The default counts only when its id is above zero, and a disabled default is
                    // used only by users who may read disabled items.
                    if (defaultTmpl?.ArticleId is > 0) {
                        bool visible = !defaultTmpl.IsDisabled
                            || this._webUserInformation.HasPermission((int)PermissionObjectTypes.DisabledIntegrationsReader);
                        if (visible)
                            initialTemplateId = defaultTmpl.ArticleId.Value;
                    }
                }

                // Document context: full list by default (lean projection)
                var allSources = this._webUserInformation.ArticleIntegrationService.GetDocumentContextSources() ?? new List<ArticleDocumentContextSource>();
                // Tokens are compared without case and a null token counts as empty, so "Customer"
                // and "customer" share one entry; duplicates already in the base list stay.
                var seenTokens = new HashSet<string>(allSources.Select(s => s.Token ?? string.Empty), StringComparer.OrdinalIgnoreCase);

                // If an initial template is supplied on create, fetch its tokens eagerly and merge
                if (initialTemplateId.HasValue && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template) {
                    try {
                        // On create the id part is 0, so template 7 gives
                        // "api/Articles/0/preview-source/7".
                        var apiPath = $"api/Articles/{model.Id ?? 0}/preview-source/{initialTemplateId.Value}";
                        var apiCollection = await this._getDataService.GetDataInApiCollection(apiPath, this._jSettings, null).ConfigureAwait(false);
                        var previewData = apiCollection != null ? apiCollection.ToObject<ArticlePreviewSourceResult>() : null;
                        if (previewData?.Tokens != null) {
                            foreach (var t in previewData.Tokens) {
                                var tok = t.Token ?? string.Empty;
                                // Template tokens are appended after the base list and only when
                                // unseen, so the base entry wins on a clash and repeats inside the
                                // template are added once.
                                if (!seenTokens.Contains(tok)) {
                                    allSources.Add(t);
                                    seenTokens.Add(tok);
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        // A failed fetch is only logged, and the page still renders with the base
                        // token list and the chosen template id.
                        this._logger.LogError(ex, "Failed to resolve preselected template {TemplateId} for Article {ArticleId}", initialTemplateId.Value, model.Id ?? 0);
                    }
                }

                // Both entries are set here, but ArticleInitialTemplateId is cleared again further
                // down and set again only for existing items.
                ViewBag.ArticleTokenSources = allSources;
                ViewBag.ArticleInitialTemplateId = initialTemplateId;

                // On-demand profile compose (Profile / Document only), request-scoped
                if (!profileId.HasValue
                    && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.DocumentProfile
                    && this._webUserInformation.HasPermissionForAction(model.Id ?? 0, (int)OperationType.GenerateFromProfile)) {
                    // Mirrors the template default: it applies only when no profileId was passed,
                    // the document is neither a template nor a profile, and the user may generate
                    // from profiles. A visible default overwrites the profileId parameter, and the
                    // second pass below then sees it as already set.
                    var defaultProf = await this._webUserInformation.ArticleIntegrationService
                        .GetDefaultForTypeAsync(ArticleDocumentType.DocumentProfile);
                    if (defaultProf?.ArticleId is > 0) {
                        bool visible = !defaultProf.IsDisabled
                            || this._webUserInformation.HasPermission((int)PermissionObjectTypes.DisabledIntegrationsReader);
                        if (visible) {
                            profileId = defaultProf.ArticleId.Value;
                        }
                    }
                }

                // Composition replaces the composite's snippets with the nested snippets returned
                // for the profile and exposes the server's status messages; a failed request is
                // logged and leaves the snippets as they were.
                if (profileId.HasValue && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.DocumentProfile) {
                    try {
                        // For article 12 and profile 5 the call is
                        // "api/Articles/12/Composite?profileArticleId=5".
                        var profApi = $"api/Articles/{model.Id ?? 0}/Composite?profileArticleId={profileId.Value}";
                        var apiCollection = await this._getDataService.GetDataInApiCollection(profApi, this._jSettings, null).ConfigureAwait(false);
                        var composite = apiCollection != null ? apiCollection.ToObject<ProfileComposeResult>() : null;
                        if (composite != null) {
                            ViewBag.ArticleProfileStatusMessages = composite.StatusMessages;
                            if (model.ArticleComposite.Snippets != null) {
                                model.ArticleComposite.Snippets.Clear();
                            }
                            if (composite.NestedSnippets != null) {
                                foreach (var ns in composite.NestedSnippets) {
                                    model.ArticleComposite.Snippets.Add(ns);
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        this._logger.LogError(ex, "Failed to compose profile-based Article {ArticleId}", model.Id ?? 0);
                    }
                }
            }
            else {
                // The lookup starts before the switch and is awaited inside the matching case. The
                // as casts give null when the result is another type, which leaves Name null.
                var repositoryItem = this._webUserInformation.GetRepositoryItem(item, id);
                // Matching is case-sensitive, so "integration" falls to the default and the page
                // shows "Not supported".
                switch (item) {
                    case "Integration":
                        model.Integration = await repositoryItem as Integration;
                        model.Name = model.Integration?.Name;
                        break;
                    case "System":
                        model.System = await repositoryItem as Instance;
                        model.Name = model.System?.Name;
                        break;
                    case "Service":
                        model.Service = await repositoryItem as IntegrationType;
                        model.Name = model.Service?.Name;
                        break;
                    case "Contract":
                        model.ContractType = await repositoryItem as ContractType;
                        model.Name = model.ContractType?.Name;
                        break;
                    case "MessageType":
                        // Message types show FullName rather than Name.
                        model.MessageType = await repositoryItem as Gallerel.Libraries.Core.Model.MessageType;
                        model.Name = model.MessageType?.FullName;
                        break;
                    case "EndPoint":
                        model.EndPoint = await repositoryItem as EndPointDefinition;
                        model.Name = model.EndPoint?.Name;
                        break;
                    case "CustomField":
                        model.CustomField = await repositoryItem as CustomField;
                        model.Name = model.CustomField?.Name;
                        break;
                    case "CustomMetaData":
                        model.CustomMetaData = await repositoryItem as CustomMetaData;
                        model.Name = model.CustomMetaData?.Name;
                        break;
                    case "Map":
                        model.Map = await repositoryItem as Transform;
                        model.Name = model.Map?.Name;
                        break;
                    case "BPM":
                        model.BPM = await repositoryItem as BusinessProcess;
                        model.Name = model.BPM?.Name;
                        break;
                    case "Domain":
                        model.Domain = await repositoryItem as Domain;
                        model.Name = model.Domain?.Name;
                        break;
                    default:
                        model.Name = "Not supported";
                        break;
                }
            }

            model.ResourceId = resourceId;
            model.CategoryId = categoryId;
            model.ApplicationId = applicationId;

            // By default, always show Properties tab first
            if (ViewBag.ArticleInitialTemplateId == null) {
                // Relations open first only when a preselected template id is in ViewBag;
                // non-document items never set that entry, so showRelations is always forced off
                // for them.
                showRelations = false;
            }
            ViewBag.ShowRelationsTab = showRelations;

            // These three entries are cleared on every request, while ArticleTokenSources and
            // ArticleProfileStatusMessages from above stay. On create the view therefore gets no
            // initial template id.
            ViewBag.ArticleDocumentContextSources = null;
            ViewBag.ArticleInitialTemplateId = null;
            ViewBag.ArticleComposite = null;
            // Runs only for document items that already exist, with an id above zero, and repeats
            // the template and profile steps so their values survive the reset above; the profile
            // composite is then requested a second time for the same article.
            if ((model.Id ?? 0) > 0 && articleWorkspaceItemType.HasValue) {
                // Document context sources: lean projection, defer until needed
                ViewBag.ArticleDocumentContextSources = null;

                // Initial template preselect on create
                int? initialTemplateId = templateId;
                // Same rules as the first pass: an explicit templateId wins; otherwise a visible
                // default template is used when the user has permission.
                if (!initialTemplateId.HasValue && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && this._webUserInformation.HasPermissionForAction(model.Id ?? 0, (int)OperationType.GenerateFromTemplate)) {
                    var defaultTmpl = await this._webUserInformation.ArticleIntegrationService
                        .GetDefaultForTypeAsync(ArticleDocumentType.Template);
                    if (defaultTmpl?.ArticleId is > 0) {
                        bool visible = !defaultTmpl.IsDisabled
                            || this._webUserInformation.HasPermission((int)PermissionObjectTypes.DisabledIntegrationsReader);
                        if (visible)
                            initialTemplateId = defaultTmpl.ArticleId.Value;
                    }
                }
                ViewBag.ArticleInitialTemplateId = initialTemplateId;
                // On-demand profile compose (Profile / Document only), request-scoped
                if (!profileId.HasValue
                    && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.DocumentProfile
                    && this._webUserInformation.HasPermissionForAction(
                            model.Id ?? 0,
                            (int)OperationType.GenerateFromProfile)) {
                    // Skipped when the first pass already filled profileId, in which case that id
                    // is composed again below.
                    var defaultProf = await this._webUserInformation.ArticleIntegrationService
                        .GetDefaultForTypeAsync(
                            Gallerel.Libraries.Model.Config.ArticleDocumentType.DocumentProfile);
                    if (defaultProf?.ArticleId is > 0) {
                        bool visible = !defaultProf.IsDisabled
                            || this._webUserInformation.HasPermission(
                                (int)Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes
                                    .DisabledIntegrationsReader);
                        if (visible) {
                            profileId = defaultProf.ArticleId.Value;
                        }
                    }
                }

                if (profileId.HasValue && model.ArticleComposite != null
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.Template
                    && model.ArticleComposite.DocumentType != ArticleDocumentType.DocumentProfile) {
                    try {
                        var profApi = $"api/Articles/{model.Id ?? 0}/Composite?profileArticleId={profileId.Value}";
                        var profCollection = await this._getDataService.GetDataInApiCollection(
                            profApi, this._jSettings, null).ConfigureAwait(false);
                        var composite = profCollection != null
                            ? profCollection.ToObject<Gallerel.Libraries.Model.Config.ProfileComposeResult>()
                            : null;
                        if (composite != null) {
                            ViewBag.ArticleProfileStatusMessages = composite.StatusMessages;
                            if (model.ArticleComposite.Snippets != null) {
                                model.ArticleComposite.Snippets.Clear();
                            }
                            if (composite.NestedSnippets != null) {
                                foreach (var ns in composite.NestedSnippets) {
                                    model.ArticleComposite.Snippets.Add(ns);
                                }
                            }
                            // Only this pass records the chain order, falling back to
                            // ArticlePreviewDescriptor.DefaultProfileChainOrder when the server
                            // returns none.
                            ViewBag.ArticleProfileComposedChain = composite.ChainOrder ?? ArticlePreviewDescriptor.DefaultProfileChainOrder;
                        }
                    }
                    catch (Exception ex) {
                        this._logger.LogError(ex, "Failed to compose profile-based Article {ArticleId}", model.Id ?? 0);
                    }
                }
            }
            // True only when ViewData holds the boolean true; a missing or non-boolean entry gives
            // false.
            ViewBag.ShowMonitorDataAttachmentMenu = this.ViewData["CanViewMonitoringData"] as bool? == true;

            return View("Edit", model);
        }
    }
}
