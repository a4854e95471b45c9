/*
 * Builds permission-aware HTML fragments and flags for Razor views and the AngularJS client:
 * links, Edit/View buttons and dropdowns, attribute snippets, navigation classes, C4 and direction
 * icons, and article content. Decisions combine licensed features from ViewBag.ActiveParts with
 * the user's rights. Rights are read through Settings.UserPermissions or from ViewBag entries such
 * as currentUserIsAdministrator and UseContracts, which the controller must set before the view
 * renders. Many helpers emit Angular expressions like {{item.Name}}, so the server fixes only
 * structure and access while the browser fills in the values. Article content runs through token
 * resolution, document macros and sanitizing, or through the Markdown converter.
 */
using LazyCache;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Processes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Gallerel.WebClientCore.Extensions;

public static class HtmlExtensions
{
    /// <summary>
    /// Values without a named member in the shared enums are pinned here as typed constants. The
    /// checks below use only these names, so changing a value changes every check that relies on
    /// it.
    /// </summary>
    private const PermissionObjectTypes AdministrationPermission = (PermissionObjectTypes)1;
    private const PermissionObjectTypes BpmViewPermission = (PermissionObjectTypes)490;
    private const PermissionObjectTypes MapViewPermission = (PermissionObjectTypes)530;
    private const PermissionObjectTypes C4DiagramViewPermission = (PermissionObjectTypes)550;
    private const PermissionObjectTypes FindAndReplacePermission = (PermissionObjectTypes)4801;
    private const IntegrationManagerLight MessageTypesAndEndPointsPart = (IntegrationManagerLight)16;
    private const C4BoundaryType RestrictedBoundaryType = (C4BoundaryType)5;

    /// <summary>
    /// Rewrites every "~/" in the markup to baseUrl, not only a leading one. For example, "&lt;img
    /// src='~/img/a.png'&gt;" with baseUrl "/app/" becomes "&lt;img src='/app/img/a.png'&gt;".
    /// Null, empty or whitespace input yields an empty HtmlString instead of a null reference.
    /// </summary>
    public static HtmlString ToHtmlString(this IHtmlHelper helper, string html, string baseUrl)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return HtmlString.Empty;
        }

        return new HtmlString(html.Replace("~/", baseUrl));
    }

    /// <summary>
    /// Maps the numeric value of the status code to a Bootstrap background class: 0 white, 1 info,
    /// 2 success, 3 warning, 4 danger. Any other value leaves cssClass empty, so the element
    /// renders with no background class rather than failing.
    /// </summary>
    public static HtmlString LogStatusCodeTypeBackgroundClass(this IHtmlHelper helper, LogStatusCodeType logStatusCodeType)
    {
        var cssClass = "";

        switch ((int)logStatusCodeType)
        {
            case 0:
                cssClass = "bg-white";
                break;
            case 1:
                cssClass = "bg-info";
                break;
            case 2:
                cssClass = "bg-success";
                break;
            case 3:
                cssClass = "bg-warning";
                break;
            case 4:
                cssClass = "bg-danger";
                break;
        }

        return new HtmlString(cssClass);
    }

    public static string CheckedAttr(this IHtmlHelper helper, bool b)
    {
        return b ? "checked=\"checked\"" : string.Empty;
    }

    /// <summary>
    /// Reads ViewBag.Id for the current page and writes it as a JavaScript literal. Only a boxed
    /// int is accepted. A missing Id, or one stored as another type such as the string "5",
    /// produces the literal null.
    /// </summary>
    public static HtmlString JsonIdOrNull(this IHtmlHelper helper)
    {
        int? id = null;

        if (helper.ViewBag.Id is int viewBagId)
        {
            id = viewBagId;
        }

        return helper.JsonIdOrNull(id);
    }

    /// <summary>
    /// Writes the number without quotes so it can sit directly in script, or the bare word null
    /// when there is no value. For example, 42 becomes 42 and an empty int? becomes null.
    /// </summary>
    public static HtmlString JsonIdOrNull(this IHtmlHelper helper, int? value)
    {
        if (!value.HasValue)
        {
            return new HtmlString("null");
        }

        return new HtmlString(value.Value.ToString());
    }

    /// <summary>
    /// Expects a boxed bool, because the cast throws for null or any other type. The result is the
    /// lowercase JavaScript literal, not .NET's "True"/"False".
    /// </summary>
    public static HtmlString JsonTrueFalse(this IHtmlHelper helper, object boolean)
    {
        return (bool)boolean ? new HtmlString("true") : new HtmlString("false");
    }

    public static string JsonSafe(this IHtmlHelper helper, string text)
    {
        return AngularSafeHtml.ExpressionText(text);
    }

    /// <summary>
    /// Non-administrators get the name as HTML-encoded plain text, so the same markup slot works
    /// for both audiences. Administrators get an anchor built by the private AddLink, which also
    /// encodes the name.
    /// </summary>
    public static HtmlString AddLinkIfAdmin(this IHtmlHelper helper, string url, string name, bool currentUserIsAdministrator)
    {
        if (!currentUserIsAdministrator)
        {
            return new HtmlString(HttpUtility.HtmlEncode(name));
        }

        return AddLink(url, name);
    }

    public static HtmlString AddNaIfIsNullOrWhiteSpace(this IHtmlHelper helper, string value)
    {
        return new HtmlString(AddNaIfIsNullOrWhiteSpace(value));
    }

    /// <summary>
    /// Non-blank values are HTML-encoded before output. Null, empty or whitespace-only values are
    /// replaced by a greyed N/A span, which is markup and therefore not encoded.
    /// </summary>
    private static string AddNaIfIsNullOrWhiteSpace(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            return HttpUtility.HtmlEncode(value);
        }

        return "<span class=\"text-black-20\">N/A</span>";
    }

    /// <summary>
    /// Returns the repository types whose licensed feature is active and ignores the user's rights.
    /// The next method additionally requires each type's view permission.
    /// </summary>
    public static List<RepositoryTypes> OrderedActiveParts(this IHtmlHelper helper, Settings settings)
    {
        return OrderedPermittedAndActiveParts(helper, true, settings);
    }

    public static List<RepositoryTypes> OrderedPermittedAndActiveParts(this IHtmlHelper helper, Settings settings)
    {
        return OrderedPermittedAndActiveParts(helper, false, settings);
    }

    /// <summary>
    /// Walks RepositoryOrder.List so the result keeps that fixed order. A type is added only when
    /// its licensed part is active and, unless ignoreIsPermitted is true, the user holds that
    /// type's view permission. Message Types and End Points share MessageTypesAndEndPointsPart, Map
    /// and C4 Diagram both depend on Mapify, and Domain uses the domain license check instead of a
    /// part flag. Types without a branch here are never returned.
    /// </summary>
    private static List<RepositoryTypes> OrderedPermittedAndActiveParts(IHtmlHelper helper, bool ignoreIsPermitted, Settings settings)
    {
        var parts = new List<RepositoryTypes>();

        foreach (var entry in RepositoryOrder.List)
        {
            var repositoryType = entry.Value;

            if (repositoryType == RepositoryTypes.Integration)
            {
                if (helper.IsPartActive(IntegrationManagerLight.BizTalk) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Integration_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.System)
            {
                if (helper.IsPartActive(IntegrationManagerLight.Orchestrations) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.System_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.Service)
            {
                if (helper.IsPartActive(IntegrationManagerLight.Orchestrations) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Service_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.Contract)
            {
                // Contracts also need ViewBag.UseContracts to be exactly true. A missing or
                // non-bool value hides Contracts even when they are licensed and permitted.
                if (helper.ViewBag.UseContracts is true && helper.IsPartActive(IntegrationManagerLight.Orchestrations) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Contract_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.MessageType)
            {
                if (helper.IsPartActive(MessageTypesAndEndPointsPart) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.MessageType_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.EndPoint)
            {
                if (helper.IsPartActive(MessageTypesAndEndPointsPart) && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.EndPoint_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.BPM)
            {
                if (helper.IsPartActive(GallerelFeatures.BPM) && (ignoreIsPermitted || helper.IsPermitted(BpmViewPermission, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.Domain)
            {
                if (helper.AreDomainsLicensed() && (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.Domain_View, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.Map)
            {
                if (helper.IsPartActive(GallerelFeatures.Mapify) && (ignoreIsPermitted || helper.IsPermitted(MapViewPermission, settings)))
                    parts.Add(repositoryType);
            }
            else if (repositoryType == RepositoryTypes.C4Diagram && helper.IsPartActive(GallerelFeatures.Mapify))
            {
                if (ignoreIsPermitted || helper.IsPermitted(C4DiagramViewPermission, settings))
                    parts.Add(repositoryType);
            }
        }

        return parts;
    }

    /// <summary>
    /// All license helpers read the feature helper that the controller stored in
    /// ViewBag.ActiveParts. It must be set before any view calls them, because each method calls
    /// straight into it after the cast.
    /// </summary>
    public static bool IsPartActive(this IHtmlHelper helper, IntegrationManagerLight part)
    {
        var activeParts = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;
        return activeParts.IsEnabled(part);
    }

    public static bool IsPartActive(this IHtmlHelper helper, GallerelFeatures part)
    {
        var activeParts = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;
        return activeParts.IsEnabled(part);
    }

    public static bool AreDomainsLicensed(this IHtmlHelper helper)
    {
        var activeParts = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;
        return activeParts.AreDomainsLicensed();
    }

    public static int DomainLimit(this IHtmlHelper helper)
    {
        var activeParts = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;
        return activeParts.DomainLimit();
    }

    public static int PartAmount(this IHtmlHelper helper, GallerelFeatures part)
    {
        var activeParts = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;
        return activeParts.Amount(part);
    }

    /// <summary>
    /// True only when ViewBag.currentUserIsAdministrator holds the bool true. An unset value, or
    /// any other value, counts as not administrator.
    /// </summary>
    public static bool IsAdministrator(this IHtmlHelper helper)
    {
        return helper.ViewBag.currentUserIsAdministrator is true;
    }

    /// <summary>
    /// Needs both administrator rights and the Mapify feature. The article refresh and selection
    /// checks below build on this test.
    /// </summary>
    public static bool CanRegenerateFromBizTalk(this IHtmlHelper helper)
    {
        return helper.IsAdministrator() && helper.IsPartActive(GallerelFeatures.Mapify);
    }

    /// <summary>
    /// Operator precedence makes this administrator OR (settings present AND
    /// FindAndReplacePermission granted). The null check keeps non-administrators from reaching
    /// IsPermitted with a missing Settings.
    /// </summary>
    public static bool CanFindAndReplace(this IHtmlHelper helper, Settings settings)
    {
        return helper.IsAdministrator() || settings != null && helper.IsPermitted(FindAndReplacePermission, settings);
    }

    /// <summary>
    /// Mapify must be licensed for everyone. Within that, administrators pass without
    /// MapViewPermission.
    /// </summary>
    public static bool CanUseMapify(this IHtmlHelper helper, Settings settings)
    {
        return helper.IsPartActive(GallerelFeatures.Mapify) && (helper.IsAdministrator() || helper.IsPermitted(MapViewPermission, settings));
    }

    /// <summary>
    /// All four conditions must hold and are evaluated in order, so a null article stops before its
    /// properties are read. The article must exist and not be marked deleted, its GenerationSource
    /// must pass the ArticleGenerationSource check, and the administrator-plus-Mapify test must
    /// pass.
    /// </summary>
    public static bool CanRefreshFromBizTalk(this IHtmlHelper helper, Article article)
    {
        return article != null
               && !((ConfigDeletedItem)article).IsDeleted
               && ArticleGenerationSource.IsBizTalk(article.GenerationSource)
               && helper.CanRegenerateFromBizTalk();
    }

    /// <summary>
    /// Narrows the refresh test further: the article's GenerationKey must also pass the
    /// integration-key check. Every article this allows is therefore also refreshable.
    /// </summary>
    public static bool CanEditBizTalkSelection(this IHtmlHelper helper, Article article)
    {
        return helper.CanRefreshFromBizTalk(article) && ArticleGenerationSource.IsBizTalkIntegrationKey(article.GenerationKey);
    }

    /// <summary>
    /// Indicates whether the application is currently displaying the Administration area.
    /// This improves readability in views that change labels or navigation targets based on context.
    /// </summary>
    /// <param name="helper">The Razor view helper exposing the current view context.</param>
    /// <returns><see langword="true"/> when the active controller is <c>Admin</c>; otherwise <see langword="false"/>.</returns>
    public static bool IsAdministrationArea(
        this IHtmlHelper helper)
    {
        return string.Equals(
            helper.CurrentController(),
            "Admin",
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the active controller name from the current Razor view context.
    /// This gives views and small helpers a direct way to compare the current section without reparsing request data.
    /// </summary>
    /// <param name="helper">The Razor view helper exposing the current view context.</param>
    /// <returns>The active controller name, defaulting to <c>Repository</c> when no route value is available.</returns>
    public static string CurrentController(
        this IHtmlHelper helper)
    {
        return helper.ViewContext.RouteData.Values["Controller"]?.ToString() ?? "Repository";
    }

    /// <summary>
    /// Derives the create and modify permission values arithmetically from the base object type.
    /// Create is the base value times ten and modify is create plus one, so a base of 7 checks 70
    /// and 71. Rights come from ViewBag.UserPermissions rather than Settings, so the controller
    /// must fill that entry. The Angular ng-show expressions are stored alongside for the input
    /// helpers below.
    /// </summary>
    public static PermittedCreateOrModify IsPermittedCreateOrModify(
        this IHtmlHelper helper,
        PermissionObjectTypes objectType,
        string ngShowCreate,
        string ngShowModify)
    {
        List<Gallerel.Libraries.Model.Config.Permission> currentUserPermissions = helper.ViewBag.UserPermissions;

        var model = new PermittedCreateOrModify
        {
            NgShowCreate = ngShowCreate
        };

        var createObjectType = (PermissionObjectTypes)((int)objectType * 10);
        model.IsPermittedCreate = Gallerel.Libraries.Model.Config.Permission.IsPermitted(currentUserPermissions, createObjectType);

        model.NgShowModify = ngShowModify;
        var modifyObjectType = (PermissionObjectTypes)((int)createObjectType + 1);
        model.IsPermittedModify = Gallerel.Libraries.Model.Config.Permission.IsPermitted(currentUserPermissions, modifyObjectType);

        return model;
    }

    /// <summary>
    /// Decide if support to run Mermaid directives, which must be disabled for non standard browsers,
    /// though such Mermaid directives should show an error message to the user.
    /// </summary>
    public static bool IsSupportingMermaid(this IHtmlHelper helper)
    {
        // Only a bool in ViewBag.SupportMermaid overrides the default, so when the controller sets
        // nothing, Mermaid is assumed to work. The overload taking HttpContext and a cache decides
        // by user agent instead.
        if (helper.ViewBag.SupportMermaid is bool b)
            return b;

        return true;
    }

    public static string MermaidTheme(this IHtmlHelper helper)
    {
        // Falls back to the neutral theme when no theme was put in ViewBag. The dynamic value is
        // converted to string on return, so it must hold a string.
        if (helper.ViewBag.MermaidTheme != null)
            return helper.ViewBag.MermaidTheme;

        return "neutral";
    }

    /// <summary>
    /// These input helpers all accept a null model, which means no permission restriction applies.
    /// With no model they return nothing, or only the caller's own ng-disabled expression. Whenever
    /// a model is supplied, its own properties are used.
    /// </summary>
    public static HtmlString InputNgDisabledSelect2(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify == null)
        {
            return HtmlString.Empty;
        }

        return permittedCreateOrModify.NgDisabledSelect2;
    }

    public static HtmlString InputNgDisabledSelect2(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify,
        string angularParameter)
    {
        // Without a model the field is disabled only by the caller's Angular expression, written
        // as ng-disabled="expr".
        if (permittedCreateOrModify == null)
        {
            return new HtmlString($"ng-disabled=\"{angularParameter}\"");
        }

        return permittedCreateOrModify.NgDisabledSelect2Parameter(angularParameter);
    }

    public static HtmlString InputNgDisabled(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify != null)
        {
            return permittedCreateOrModify.NgDisabled;
        }

        return HtmlString.Empty;
    }

    /// <summary>
    /// A null model means the page imposes no restriction, so the input stays editable. With a
    /// model, the input is read-only only when neither IsPermitted nor IsPermittedModify is set.
    /// </summary>
    public static bool ReadOnly(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify != null)
        {
            // Allowed to view or create.
            if (permittedCreateOrModify.IsPermitted) return false;

            // Allowed to modify.
            if (permittedCreateOrModify.IsPermittedModify) return false;

            return true;
        }

        return false;
    }

    public static HtmlString InputNgDisabled(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify,
        string angularParameter)
    {
        if (permittedCreateOrModify != null)
        {
            return permittedCreateOrModify.NgDisabledParameter(angularParameter);
        }

        return new HtmlString($"ng-disabled=\"{angularParameter}\"");
    }

    public static HtmlString InputNgHide(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify != null)
        {
            return permittedCreateOrModify.NgHide;
        }

        return HtmlString.Empty;
    }

    /// <summary>
    /// Returns the literal "true" when there is no model, so an ng-show built from it always shows
    /// the element.
    /// </summary>
    public static string InputNgShowExpression(
      this IHtmlHelper helper,
      PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify != null)
        {
            return permittedCreateOrModify.NgShowExpression;
        }

        return "true";
    }

    public static HtmlString InputNgIf(
        this IHtmlHelper helper,
        PermittedCreateOrModify permittedCreateOrModify)
    {
        if (permittedCreateOrModify != null)
        {
            return permittedCreateOrModify.NgIf;
        }

        return HtmlString.Empty;
    }

    /// <summary>
    /// Emits the ng-class attribute only when boolean is true. Otherwise nothing is written and no
    /// class expression reaches the page.
    /// </summary>
    public static HtmlString IfTrueAddNgClass(this IHtmlHelper helper, bool boolean, string angularParameter)
    {
        return boolean ? new HtmlString($"ng-class=\"{angularParameter}\"") : HtmlString.Empty;
    }

    /// <summary>
    /// The ViewBag flag is used here as a dynamic bool, so it must be set. Non-administrators get
    /// nothing at all, unlike AddLinkIfAdmin, which still shows the name.
    /// </summary>
    public static HtmlString AddExternalLinkIfAdmin(this IHtmlHelper helper, string url)
    {
        if (!helper.ViewBag.currentUserIsAdministrator)
            return new HtmlString("");

        return AddExternalLinkButton(url);
    }

    /// <summary>
    /// Collects view and modify rights for the C4 diagram page in one object. Contract flags are
    /// false whenever contracts are off, whatever the permissions say, and monitoring actions also
    /// need the view right. The nullable flags, such as CanModifyIntegrations and CanModifyDiagram,
    /// are left unset here, so C4PermissionsJson omits them unless the caller fills them in.
    /// </summary>
    public static C4PermissionsPart C4Permissions(this IHtmlHelper helper, Settings settings)
    {
        bool useContracts = helper.ViewBag.UseContracts is bool ucb && ucb;
        bool canViewMonitoring = helper.IsPermitted(PermissionObjectTypes.Monitor_View, settings);
        return new C4PermissionsPart
        {
            CanViewSystems = helper.IsPermitted(PermissionObjectTypes.System_View, settings),
            CanModifySystems = helper.IsPermitted(PermissionObjectTypes.System_Modify, settings),
            CanViewServices = helper.IsPermitted(PermissionObjectTypes.Service_View, settings),
            CanModifyServices = helper.IsPermitted(PermissionObjectTypes.Service_Modify, settings),
            CanViewDomains = helper.IsPermitted(PermissionObjectTypes.Domain_View, settings),
            CanModifyDomains = helper.IsPermitted(PermissionObjectTypes.Domain_Modify, settings),
            UseContracts = useContracts,
            UseBpm = helper.IsPartActive(GallerelFeatures.BPM),
            CanViewIntegrations = helper.IsPermitted(PermissionObjectTypes.Integration_View, settings),
            CanViewContracts = useContracts && helper.IsPermitted(PermissionObjectTypes.Contract_View, settings),
            CanModifyContracts = useContracts && helper.IsPermitted(PermissionObjectTypes.Contract_Modify, settings),
            CanViewMessageTypes = helper.IsPermitted(PermissionObjectTypes.MessageType_View, settings),
            CanViewEndPoints = helper.IsPermitted(PermissionObjectTypes.EndPoint_View, settings),
            CanViewLandscape = helper.IsPermittedViewLandscape(settings),
            CanViewMonitoring = canViewMonitoring,
            CanExecuteMonitoringActions = canViewMonitoring && helper.IsPermitted(PermissionObjectTypes.Monitor_Action_Modify, settings),
            UseMapify = helper.IsPartActive(GallerelFeatures.Mapify)
        };
    }

    /// <summary>
    /// Serializes C4 permission/feature flags into a JavaScript object literal for client-side $interpolate.
    /// Optional flags are only emitted when they have a value.
    /// </summary>
    public static HtmlString C4PermissionsJson(this IHtmlHelper helper, C4PermissionsPart permissions)
    {
        // Keys are unquoted, so the output is a JavaScript object literal rather than strict JSON,
        // for example "{ canViewSystems: true, canModifySystems: false, ... }". Required flags
        // always appear in a fixed order. Each nullable flag is added only when it has a value, so
        // the client sees that key as absent rather than false.
        static string Flag(bool value) => value ? "true" : "false";

        var parts = new List<string>
        {
            $"canViewSystems: {Flag(permissions.CanViewSystems)}",
            $"canModifySystems: {Flag(permissions.CanModifySystems)}",
            $"canViewServices: {Flag(permissions.CanViewServices)}",
            $"canModifyServices: {Flag(permissions.CanModifyServices)}",
            $"canViewDomains: {Flag(permissions.CanViewDomains)}",
            $"canModifyDomains: {Flag(permissions.CanModifyDomains)}",
            $"useContracts: {Flag(permissions.UseContracts)}",
            $"useBpm: {Flag(permissions.UseBpm)}",
            $"canViewIntegrations: {Flag(permissions.CanViewIntegrations)}"
        };

        if (permissions.CanModifyIntegrations.HasValue)
            parts.Add($"canModifyIntegrations: {Flag(permissions.CanModifyIntegrations.Value)}");

        parts.Add($"canViewContracts: {Flag(permissions.CanViewContracts)}");
        parts.Add($"canModifyContracts: {Flag(permissions.CanModifyContracts)}");
        parts.Add($"canViewMessageTypes: {Flag(permissions.CanViewMessageTypes)}");

        if (permissions.CanModifyMessageTypes.HasValue)
            parts.Add($"canModifyMessageTypes: {Flag(permissions.CanModifyMessageTypes.Value)}");

        parts.Add($"canViewEndPoints: {Flag(permissions.CanViewEndPoints)}");
        parts.Add($"canViewLandscape: {Flag(permissions.CanViewLandscape)}");
        parts.Add($"canViewMonitoring: {Flag(permissions.CanViewMonitoring)}");
        parts.Add($"canExecuteMonitoringActions: {Flag(permissions.CanExecuteMonitoringActions)}");
        parts.Add($"useMapify: {Flag(permissions.UseMapify)}");

        if (permissions.CanModifyDiagram.HasValue)
            parts.Add($"canModifyDiagram: {Flag(permissions.CanModifyDiagram.Value)}");

        if (permissions.CanModifyArticles.HasValue)
            parts.Add($"canModifyArticles: {Flag(permissions.CanModifyArticles.Value)}");

        if (permissions.CanCreateDiagram.HasValue)
            parts.Add($"canCreateDiagram: {Flag(permissions.CanCreateDiagram.Value)}");

        if (permissions.CanUseDiagramActions.HasValue)
            parts.Add($"canUseDiagramActions: {Flag(permissions.CanUseDiagramActions.Value)}");

        if (permissions.EnableC4AiAssistance.HasValue)
            parts.Add($"enableC4AiAssistance: {Flag(permissions.EnableC4AiAssistance.Value)}");

        // Joined with comma-space and wrapped in braces. The list always holds at least the nine
        // flags set up front, so the object is never empty.
        return new HtmlString("{ " + string.Join(", ", parts) + " }");
    }

    // Used to hide "Show Landscape" that highlights a System/Service in the Integration Landscape.
    public static bool IsPermittedViewLandscape(this IHtmlHelper helper, Settings settings)
    {
        // Every condition must hold: both licensed parts active, view rights on integrations,
        // services and systems, and contract view as well when contracts are on.
        // ViewBag.UseContracts is negated dynamically here, so it must hold a bool whenever the
        // earlier checks pass.
        return helper.IsPartActive(IntegrationManagerLight.BizTalk) && helper.IsPermitted(PermissionObjectTypes.Integration_View, settings)
                && helper.IsPartActive(IntegrationManagerLight.Orchestrations) && helper.IsPermitted(PermissionObjectTypes.Service_View, settings)
                && helper.IsPermitted(PermissionObjectTypes.System_View, settings) &&
                (!helper.ViewBag.UseContracts || helper.IsPermitted(PermissionObjectTypes.Contract_View, settings));
    }

    /// <summary>
    /// Generate the "Show in Landscape" buttons.
    /// </summary>
    /// <param name="helper">Manages Associated LIO by checking permissions and Contracts on/off.</param>
    /// <param name="id">id = Id of the entry that should be landscape.</param>
    /// <param name="what">What type of item to "landscapify": Integration, System, Service, MessageType, EndPoint"</param>
    private static List<(string Url, string Name)> GenerateShowIntegrationLandscapeButton(
        IHtmlHelper helper,
        string controller,
        int id,
        string what,
        Settings settings)
    {
        // Each entry pairs a URL with inner HTML. An empty URL marks raw markup, which
        // AddIRepositoryItemLinkIfAccess appends without wrapping it in an anchor.
        var allLandscapes = new List<(string Url, string Name)>();
        var countAllowed = 0;

        if (helper.IsPermittedViewLandscape(settings))
        {
            // ViewBag.Integrations must hold tuples of exactly this shape, or the cast in the
            // foreach fails. Judging by the filters, Item1 is the landscape id used in the URL and
            // Item2 its display name. Item3 and Item4 list the service and system ids it contains,
            // and Item5 and Item6 are single message type and end point ids.
            foreach (Tuple<int, string, List<int>, List<int>, int, int> landscapeItem in helper.ViewBag.Integrations)
            {
                // Only the filter that matches what is applied, and any other value of what lists
                // every landscape. The comparisons are case-sensitive, so callers pass lowercase
                // names.
                if (what == "service")
                {
                    if (landscapeItem.Item3.Any(s => s == id) == false)
                        continue;
                }
                if (what == "system")
                {
                    if (landscapeItem.Item4.Any(s => s == id) == false)
                        continue;
                }
                if (what == "messagetype")
                {
                    if (landscapeItem.Item5 != id)
                        continue;
                }
                if (what == "endpoint")
                {
                    if (landscapeItem.Item6 != id)
                        continue;
                }

                // The search query highlights the item inside the landscape. For example,
                // controller C, landscape 12 and system 5 give
                // "C/IntegrationLandscape/12?search=system:5". The landscape name passes through
                // AngularSafeHtml.Text before it is placed in the markup.
                allLandscapes.Add(($"{controller}/IntegrationLandscape/{landscapeItem.Item1}?search={what}:{id}",
                $"<i class=\"far fa-fw fa-map\"></i> {AngularSafeHtml.Text(landscapeItem.Item2)} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>"));

                countAllowed++;
            }
        }


        // With two or more matches the entries are grouped into a submenu. A header entry with an
        // empty URL opens the toggle and a div, and a closing entry ends it, both emitted as raw
        // markup. A single match stays a plain entry, and no match leaves the list empty.
        if (countAllowed > 1)
        {
            allLandscapes.Insert(0, (string.Empty, "<a class='dropdown-item dropdown-item-link dropdown-toggle-submenu' data-toggle='dropdown'><i class=\"far fa-fw fa-map\"></i> Show Landscape <i class='fas fa-xs fa-chevron-right'></i></a><div class='dropdown-menu dropdown-submenu'>"));
            allLandscapes.Add((string.Empty, "</div>"));
        }

        return allLandscapes;
    }

    public static HtmlString AddIRepositoryItemLinkIfAccess(this IHtmlHelper helper,
       string controller,
       RepositoryBaseItemPanelViewModel viewModel,
       Settings settings)
    {
        // repoType stays null when the item's type is unsupported or its feature or view right is
        // missing, and then no button is rendered at all. Types are matched by GetType() equality,
        // so a subclass of one of these models matches nothing.
        string repoType = null;
        int? edit = null;
        bool canModify = false;

        IRepositoryItem repoItem = viewModel.RepositoryItem;

        var submenus = new List<(string Url, string Name)>();

        if (repoItem.GetType() == typeof(Gallerel.Libraries.Model.Config.Integration))
        {
            if (helper.IsPartActive(IntegrationManagerLight.BizTalk) && helper.IsPermitted(PermissionObjectTypes.Integration_View, settings))
            {
                repoType = "Integration";
                edit = ((Gallerel.Libraries.Model.Config.Integration)repoItem).IntegrationId;
                canModify = helper.IsPermitted(PermissionObjectTypes.Integration_Modify, settings);

                // Integrations link straight to their own landscape, without the tuple lookup the
                // other types use.
                if (helper.IsPermittedViewLandscape(settings))
                {
                    submenus.Add(($"{controller}/IntegrationLandscape/{edit}",
                        "<i class=\"far fa-fw fa-map\"></i> Integration Landscape <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>"));
                }

            }
        }
        else if (repoItem.GetType() == typeof(Gallerel.Libraries.Model.Config.System))
        {
            if (helper.IsPartActive(IntegrationManagerLight.Orchestrations) && helper.IsPermitted(PermissionObjectTypes.System_View, settings))
            {
                repoType = "System";
                canModify = helper.IsPermitted(PermissionObjectTypes.System_Modify, settings);
                edit = ((Gallerel.Libraries.Model.Config.System)repoItem).SystemId;

                // Landscape lookups run only when the controller supplied ViewBag.Integrations.
                // Without it the item still gets its Edit or View entry.
                if (helper.ViewBag.Integrations != null && edit != null)
                {
                    submenus.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, edit.Value, "system", settings));
                }
            }
        }
        else if (repoItem.GetType() == typeof(Gallerel.Libraries.Model.Config.Service))
        {
            if (helper.IsPartActive(IntegrationManagerLight.Orchestrations) && helper.IsPermitted(PermissionObjectTypes.Service_View, settings))
            {
                repoType = "Service";
                canModify = helper.IsPermitted(PermissionObjectTypes.Service_Modify, settings);
                edit = ((Gallerel.Libraries.Model.Config.Service)repoItem).ServiceId;

                if (helper.ViewBag.Integrations != null && edit != null)
                {
                    submenus.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, edit.Value, "service", settings));
                }
            }
        }
        else if (repoItem.GetType() == typeof(Contract))
        {
            // Contracts get an Edit or View entry only, never a landscape submenu.
            if (helper.ViewBag.UseContracts is true)
                if (helper.IsPartActive(IntegrationManagerLight.Orchestrations) && helper.IsPermitted(PermissionObjectTypes.Contract_View, settings))
                {
                    repoType = "Contract";
                    edit = ((Gallerel.Libraries.Model.Config.Contract)repoItem).ContractId;
                    canModify = helper.IsPermitted(PermissionObjectTypes.Contract_Modify, settings);
                }
        }
        else if (repoItem.GetType() == typeof(Gallerel.Libraries.Model.Config.MessageType))
        {
            if (helper.IsPartActive(MessageTypesAndEndPointsPart) && helper.IsPermitted(PermissionObjectTypes.MessageType_View, settings))
            {
                repoType = "MessageType";
                canModify = helper.IsPermitted(PermissionObjectTypes.MessageType_Modify, settings);
                edit = ((Gallerel.Libraries.Model.Config.MessageType)repoItem).MessageTypeId;

                if (helper.ViewBag.Integrations != null && edit != null)
                {
                    submenus.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, edit.Value, "messagetype", settings));
                }
            }
        }
        else if (repoItem.GetType() == typeof(Gallerel.Libraries.Model.Config.EndPoint))
        {
            if (helper.IsPartActive(MessageTypesAndEndPointsPart) && helper.IsPermitted(PermissionObjectTypes.EndPoint_View, settings))
            {
                repoType = "EndPoint";
                canModify = helper.IsPermitted(PermissionObjectTypes.EndPoint_Modify, settings);
                edit = ((Gallerel.Libraries.Model.Config.EndPoint)repoItem).EndPointId;

                if (helper.ViewBag.Integrations != null && edit != null)
                {
                    submenus.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, edit.Value, "endpoint", settings));
                }
            }
        }

        if (repoType != null)
        {
            // When the user may modify, the URL ends in /edit. Otherwise the same path without the
            // suffix opens the read-only view, for example ".../System/5/edit" versus
            // ".../System/5".
            string title = "<i class=\"far fa-fw fa-pen-to-square\"></i> Edit <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>";
            string url = $"{controller}/{repoType}/{edit}/edit";

            /* Permission Less edit, switch to view */
            if (!canModify)
            {
                title = "<i class=\"far fa-fw fa-telescope\"></i> View <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>";
                url = $"{controller}/{repoType}/{edit}";
            }

            // A wrapped panel leaves out the Edit/View entry, so only landscape entries remain.
            // When nothing is left, nothing is rendered.
            if (!viewModel.IsWrapped)
            {
                submenus.Insert(0, (url, title));
            }

            if (submenus.Count == 0)
                return HtmlString.Empty;

            var sb = new StringBuilder();

            sb.Insert(0, "<div class=\"float-right btn-group btn-group-sm\">");

            // The layout depends on the entry count. One entry renders as a single primary button,
            // and two or more render an Action dropdown with each URL entry as a dropdown item.
            // For example, an unwrapped system in three landscapes has six entries: Edit, the
            // submenu header, three landscapes and the closing div.
            if (submenus.Count > 1)
            {
                sb.Append("<button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\">Action</button><div class=\"dropdown-menu dropdown-menu-right\">");
            }

            foreach (var (Url, Name) in submenus)
            {
                (url, title) = (Url, Name);

                // Entries without a URL are the submenu header and closing div from
                // GenerateShowIntegrationLandscapeButton, and they are written as-is.
                if (string.IsNullOrEmpty(url))
                {
                    sb.Append(title);
                }
                else if (submenus.Count > 1)
                {
                    sb.Append($"<a class='dropdown-item' href=\"{url}\" target=\"_blank\">{title}</a>");
                }
                else
                {
                    sb.Append($"<a class='btn btn-sm btn-primary' href=\"{url}\" target=\"_blank\">{title}</a>");
                }
            }

            if (submenus.Count > 1)
            {
                sb.Append("</div>");
            }
            sb.Append("</div>");

            return new HtmlString(sb.ToString());
        }

        return HtmlString.Empty;
    }

    /// <summary>
    /// Unlike the exact GetType() checks above, this switch uses type patterns, so subclasses match
    /// too. Contracts count only when ViewBag.UseContracts is true. Any other item, or one without
    /// an id, renders as encoded plain text.
    /// </summary>
    public static HtmlString RepositoryItemNameLink(
        this IHtmlHelper helper,
        IUrlHelper url,
        IRepositoryItem item,
        Settings settings)
    {
        (string actionName, PermissionObjectTypes permission, int? id)? repoInfo = item switch
        {
            Gallerel.Libraries.Model.Config.Integration integration => ("Integration", PermissionObjectTypes.Integration_Modify, integration.IntegrationId),
            Gallerel.Libraries.Model.Config.System system => ("System", PermissionObjectTypes.System_Modify, system.SystemId),
            Gallerel.Libraries.Model.Config.Service service => ("Service", PermissionObjectTypes.Service_Modify, service.ServiceId),
            Contract c when helper.ViewBag.UseContracts is true => ("Contract", PermissionObjectTypes.Contract_Modify, c.ContractId),
            Gallerel.Libraries.Model.Config.MessageType m => ("MessageType", PermissionObjectTypes.MessageType_Modify, m.MessageTypeId),
            Gallerel.Libraries.Model.Config.EndPoint e => ("EndPoint", PermissionObjectTypes.EndPoint_Modify, e.EndPointId),
            _ => null
        };

        var name = AngularSafeHtml.Text(item.ArtifactRenamingOrNameAsString());

        if (repoInfo == null || repoInfo.Value.id == null)
            return new HtmlString(name);


        // Delegates to NameViewEditUrl with no angularItem but an explicit id, name and
        // controller, so no Angular defaults are derived from the missing item. The Repository
        // location fixes the URLs, and the created/changed badges and edit button are switched
        // off. What remains is just the name, linked when the rights allow.
        return helper.NameViewEditUrl(
            url,
            settings,
            repoInfo.Value.permission,
            null,
            repoInfo.Value.id.Value.ToString(CultureInfo.InvariantCulture),
            name,
            null,
            repoInfo.Value.actionName,
            location: "Repository",
            includeChangedCreated: false,
            includeEditButton: false);
    }

    public static HtmlString AddLink(this IHtmlHelper helper, string url, string name)
    {
        return AddLink(url, name);
    }

    public static HtmlString AddExternalLink(this IHtmlHelper helper, string url, string name)
    {
        return AddExternalLink(url, name);
    }

    public static HtmlString AddExternalLinkJsonId(this IHtmlHelper helper, string url, string id, string name)
    {
        return AddExternalLink(url + "/" + id, name);
    }

    /// <summary>
    /// A null URL becomes an empty href rather than failing. AddExternalLink opens the Message
    /// Types page in a new tab.
    /// </summary>
    public static HtmlString ReindexGlobalExpressionsInfo(this IHtmlHelper helper, string messageTypesUrl)
    {
        var info = "<strong>One or more Expression is Global.</strong> Global Search Field Expressions are not reindexed. A global expression applies to every Message Type, reindexing every message type is not recommended. The Expression will be applied to new Log Events as they are logged. To apply it to the existing Log Events of a specific ";
        return new HtmlString(info + $"Message Type, reindex that Message Type manually from the {AddExternalLink(messageTypesUrl ?? string.Empty, "Message Types")} page.");
    }

    /// <summary>
    /// Joins with a single slash, so url should not end with one: "/Systems" and "7" give
    /// "/Systems/7".
    /// </summary>
    public static HtmlString AddLinkJsonId(this IHtmlHelper helper, string url, string id, string name)
    {
        return AddLink(url + "/" + id, name);
    }

    /// <summary>
    /// Consistent NAME with ANCHOR (link) in lists, including sub-menu for VIEW/EDIT (if in edit mode)
    /// </summary>
    /// <param name="url">@url</param>
    /// <param name="angularItem">The angular.forEach Item</param>
    /// <param name="angularId">{{resource.ResourceId}} (Built from angularItem or Provide the direct syntax to get the ID, e.g. {{x.Id==0?x.Global_ServiceId:x.Service_ServiceId}})</param>
    /// <param name="angularName">{{resource.ResourceName}} or Format "{0}" + HttpUtility.HtmlEncode(item.ResourceName)</param>
    /// <param name="displayName">Link text</param>
    /// <param name="controllerName">Artifact Name which probably is angularItem.First-CHAR-UPPER().</param>
    public static HtmlString ArtifactRenamingNameUrl(
        this IHtmlHelper helper,
        IUrlHelper url,
        Settings settings,
        PermissionObjectTypes permission,
        string angularItem,
        string angularId = null,
        string angularName = null,
        string displayName = null,
        string controllerName = null,
        bool showArtifactRenaming = true,
        bool showDescription = true,
        string containerElement = ".item-wordwrap")
    {

        // The Angular defaults come from angularItem. For "service" the id becomes
        // "{{service.ServiceId}}", the name "{{service.Name}}" and the controller "Service", with
        // each doubled brace in the interpolated string producing one literal brace. angularItem
        // must then be non-empty, because UpperFirst reads its first character.
        if (String.IsNullOrWhiteSpace(angularId)) angularId = $"{{{{{angularItem}.{UpperFirst(angularItem)}Id}}}}";
        if (String.IsNullOrWhiteSpace(angularName)) angularName = "{{" + angularItem + ".Name}}";
        if (String.IsNullOrWhiteSpace(controllerName)) controllerName = UpperFirst(angularItem);

        if (String.IsNullOrWhiteSpace(displayName)) displayName = controllerName;
        // Only these two controller names get spaced labels. The label is used in the deleted
        // badge and in the renaming tooltip.
        if (displayName == "EndPoint") displayName = "End Point";
        if (displayName == "MessageType") displayName = "Message Type";

        // The deleted badge is always emitted, and Angular shows it only when the item's IsDeleted
        // is truthy.
        var html = new List<string>
        {
            $"<span class=\"badge badge-warning\" ng-show=\"{angularItem}.IsDeleted\" title=\"This {displayName} is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>"
        };

        string nEditIcon = null;

        // The edit right is derived as permission times ten plus one hundred and one, so a
        // permission value of 12 checks 221. Administrators skip the check.
        if (helper.IsAdministrator() || helper.IsPermitted((PermissionObjectTypes)((int)permission * 10 + 101), settings))
        {
            // Edit links stay in the Admin area when browsing there and otherwise go to
            // Repository, whatever other controller hosts the list. The route value must exist,
            // since ToString is called on it directly.
            var actionName = helper.ViewContext.RouteData.Values["Controller"].ToString();
            if (actionName != "Repository" && actionName != "Admin")
                actionName = "Repository";

            // UrlHelperExtensions.Action takes the action first, so controllerName is the action
            // and Repository or Admin is the controller. The Angular id is appended after an empty
            // id route value, and only Repository URLs get /Edit.
            var editUrl = Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url,
                    controllerName,
                    actionName,
                    new { id = "" }) + $"/{angularId}";

            if (actionName == "Repository")
                editUrl += "/Edit";

            nEditIcon = $"<a class='btn btn-xxxs btn-secondary align-baseline mr-1' title='Edit' href='{editUrl}'><i class='far fa-pen-to-square'></i></a>";
        }

        // Opens an outer span that is closed only near the end of the method, so everything added
        // in between sits inside it. When ArtifactRenaming is set, the first inner span shows the
        // edit icon and the renamed text. In that case the outer span also becomes a secondary
        // badge with a tooltip and a renaming icon.
        if (showArtifactRenaming)
        {
            html.Add($@"
                    <span ng-show=""!({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)"">
                        {nEditIcon ?? string.Empty}
                        {{{{{angularItem}.ArtifactRenaming}}}}
                    </span>
					<span 
                        ng-class=""{{ 'badge badge-secondary' : !({angularItem}.ArtifactRenaming === '' || {angularItem}.ArtifactRenaming === null)}}"" 
                        ng-attr-title=""{{({angularItem}.ArtifactRenaming === '' || {angularItem}.ArtifactRenaming === null)?'':'This {displayName} is artifact renamed'}}"">
						<span ng-show=""!({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)"">
							<span class=""fa-layers n-icon-1-5"">
                                <i class=""far fa-font"" data-fa-transform=""shrink-6 left-8""></i>
                                <i class=""fas fa-right"" data-fa-transform=""shrink-8""></i>
                                <i class=""far fa-bold"" data-fa-transform=""shrink-6 right-8""></i>
                            </span>
						</span>");
        }

        // Users with the view right, and administrators, get the name as a link rendered by the
        // read-more directive. Everyone else sees the bare Angular name.
        if (helper.IsAdministrator() || helper.IsPermitted(permission, settings))
        {
            var repoUrl = Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url,
                controllerName,
                "Repository",
                new { id = "" }) + $"/{angularId}";

            // When renaming is shown, the icon already appears beside the renamed text. Here it is
            // therefore wrapped in a span that shows only while ArtifactRenaming is empty, which
            // keeps exactly one icon visible. Without renaming it is added directly.
            if (!showArtifactRenaming && nEditIcon != null)
            {
                html.Add(nEditIcon);
            }
            else
            {
                html.Add($"<span ng-show=\"({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)\">{nEditIcon}</span>");
            }

            html.Add($"<a href=\"{repoUrl}\"><span valrito-read-more valrito-parent=\"{containerElement}\" valrito-text=\"{angularName}\"></span></a>");
        }
        else
        {
            html.Add($"<span>{angularName}</span>");
        }


        // Closes the outer span opened in the renaming block. Both steps share the same flag, so
        // the markup stays balanced either way.
        if (showArtifactRenaming)
        {
            html.Add("</span>");
        }

        // The description is read from the same Angular item through CardDescription.
        if (showDescription)
        {
            html.Add(helper.CardDescription($"{angularItem}.Description").ToString());
        }

        return new HtmlString(string.Join("", html));
    }

    /// <summary>
    /// ng-show hides the block while the description is empty or missing. The same expression is
    /// wrapped in {{ }} to give the read-more directive its text.
    /// </summary>
    public static HtmlString CardDescription(this IHtmlHelper helper, string angularDescription)
    {
        return new HtmlString($@"
                    <div class=""d-flex flex-row flex-nowrap"" style=""gap:4px"" ng-show=""{angularDescription}"">
                        <span class=""align-top small text-black-50"" title=""Description"">
                            <i class=""far fa-quote-right""></i>
                        </span>
                        <span valrito-read-more valrito-text=""{{{{{angularDescription}}}}}"" class=""small text-black-50""></span>
                    </div>");
    }

    /// <summary>
    /// The ng-show compares the literal item name to 'messageView', so for any other item it is
    /// always true, and for messageView the badges hide when LogViewId is 0. The "..." span shows
    /// until Angular runs. After that, ng-show flips the two spans and the humanized durations
    /// replace it.
    /// </summary>
    public static HtmlString CreatedChanged(this IHtmlHelper helper, string what)
    {
        return new HtmlString($@"<div ng-show=""'{what}' != 'messageView' || {what}.LogViewId != 0"">
                    <span class=""badge badge-secondary"" title=""Created: {{{{nCommon.fromOffsetToLocalFormatted({what}.Created)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-plus""></i> {{{{nCommon.formatDurationHumanized({what}.Created)}}}}</span>
                    </span>
                    <span class=""badge badge-secondary"" title=""Changed: {{{{nCommon.fromOffsetToLocalFormatted({what}.Changed)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-pen""></i> {{{{nCommon.formatDurationHumanized({what}.Changed)}}}}</span>
                    </span>
                </div>");
    }

    /// <summary>
    /// Shows the same badges as CreatedChanged. Here the container is forced visible when the
    /// ng-table named by ngTable sorts by Created or Changed, so the sorted dates stay on screen.
    /// </summary>
    public static HtmlString CreatedChangedSort(this IHtmlHelper helper, string what, string ngTable = "tableParams")
    {
        return new HtmlString($@"<div class=""extra-buttons-container"" ng-show=""'{what}' != 'messageView' || {what}.LogViewId != 0""
                   ng-class=""{{'extra-buttons-container-show':{ngTable}.isSortBy('Created') || {ngTable}.isSortBy('Changed')}}"">
                    <span class=""badge badge-secondary"" title=""Created: {{{{nCommon.fromOffsetToLocalFormatted({what}.Created)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-plus""></i> {{{{nCommon.formatDurationHumanized({what}.Created)}}}}</span>
                    </span>
                    <span class=""badge badge-secondary"" title=""Changed: {{{{nCommon.fromOffsetToLocalFormatted({what}.Changed)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-pen""></i> {{{{nCommon.formatDurationHumanized({what}.Changed)}}}}</span>
                    </span>
                </div>");
    }

    /// <summary>
    /// Server-side variant: the titles carry the formatted dates directly, and the ISO form is
    /// passed as a quoted string to the client's humanizer, so no Angular item is needed.
    /// </summary>
    public static HtmlString CreatedChanged(this IHtmlHelper helper, IConfigCreatedChangedItem repositoryItem)
    {
        return new HtmlString($@"<div class=""repository-item-other extra-buttons-container"">
                    <span class=""badge badge-secondary"" title=""Created: {repositoryItem.Created.LogDateTime()}"">
                        <i class=""far fa-calendar-plus""></i> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true"" ng-bind=""nCommon.formatDurationHumanized('{repositoryItem.Created.LogDateTimeISO()}')""></span>
                    </span>
                    <span class=""badge badge-secondary"" title=""Changed: {repositoryItem.Changed.LogDateTime()}"">
                        <i class=""far fa-calendar-pen""></i> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true"" ng-bind=""nCommon.formatDurationHumanized('{repositoryItem.Changed.LogDateTimeISO()}')""></span>
                    </span>
                </div>");
    }

    /// <summary>
    /// Combines the user's permissions with the contracts, BPM and Mapify switches and returns the
    /// permitted set as an int for the view. settings must not be null, since its UserPermissions
    /// is read first.
    /// </summary>
    public static int PermittedCustomMetaDataRepositoryTypes(this IHtmlHelper helper, Settings settings)
    {
        var currentUserPermissions = settings.UserPermissions;

        var useContracts = helper.ViewBag.UseContracts is true;

        var useBpm = helper.IsPartActive(GallerelFeatures.BPM);

        var useMapify = helper.IsPartActive(GallerelFeatures.Mapify);

        return (int)CustomMetaDataRepositoryTypePermissions.PermittedToView(
            currentUserPermissions,
            useContracts,
            useBpm,
            useMapify);
    }

    /// <summary>
    /// Returns true as soon as one permission passes. Contract_View always fails while contracts
    /// are off, so a list holding only Contract_View yields false. ViewBag.UseContracts is read as
    /// a dynamic bool only for that entry, so it must be set whenever Contract_View is passed.
    /// </summary>
    public static bool IsPermittedAny(this IHtmlHelper helper, Settings settings, params PermissionObjectTypes[] permissions)
    {
        return permissions.Any(p =>
        {
            if (p == PermissionObjectTypes.Contract_View && !helper.ViewBag.UseContracts)
                return false;

            return helper.IsPermitted(p, settings);
        });
    }

    /// <summary>
    /// Produces a quoted JavaScript string with a -tab suffix, so ViewBag.ActiveTab "details" gives
    /// 'details-tab'. When no tab was chosen it returns the literal null.
    /// </summary>
    public static HtmlString ActiveTab(this IHtmlHelper helper)
    {
        if (helper.ViewBag.ActiveTab != null)
        {
            return new HtmlString(string.Format("'{0}-tab'", helper.ViewBag.ActiveTab));
        }

        return new HtmlString("null");
    }

    public static string IfTrueAddClass(this IHtmlHelper helper, bool boolean, string cssClass)
    {
        return boolean ? cssClass : string.Empty;
    }

    /// <summary>
    /// Returns the class when controller_action matches any candidate through Strings.Compare with
    /// its true flag. While the sidebar is toggled, the class is never returned. The overloads
    /// below drop the sidebar condition or compare against exactly two candidates.
    /// </summary>
    public static string NavIfTrueAddClass(this IHtmlHelper helper, string cssClass, bool sidebarToggled, string controller_action, params string[] values)
    {
        if (sidebarToggled == false)
        {
            foreach (var action in values)
            {
                if (Strings.Compare(controller_action, action, true))
                {
                    return cssClass;
                }
            }
        }

        return string.Empty;
    }

    public static string NavIfTrueAddClass(this IHtmlHelper helper, string cssClass, string controller_action, params string[] values)
    {
        foreach (var action in values)
        {
            if (Strings.Compare(controller_action, action, true))
            {
                return cssClass;
            }
        }

        return string.Empty;
    }

    public static string NavIfTrueAddClass(this IHtmlHelper helper, string viewBag, string l, string s, string cssClass)
    {
        if (Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true))
        {
            return cssClass;
        }

        return string.Empty;
    }

    /// <summary>
    /// Determines whether the navigation item should be marked as active for the specified view context and candidate names.
    /// </summary>
    /// <param name="helper">The view helper exposing the current Razor view context.</param>
    /// <param name="viewBag">The normalized current view identifier, typically <c>controller_action</c>.</param>
    /// <param name="l">The first accepted view identifier to compare against <paramref name="viewBag"/>.</param>
    /// <param name="s">The second accepted view identifier to compare against <paramref name="viewBag"/>.</param>
    /// <returns><see langword="true"/> when the navigation item should render as active; otherwise <see langword="false"/>.</returns>
    public static bool NavIfTrueAdd(this IHtmlHelper helper, string viewBag, string l, string s, string cssClass)
    {

        if (Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true))
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Uses the same matching as the NavIfTrueAddClass overloads but returns a bool. An empty
    /// menuNames gives false.
    /// </summary>
    public static bool MenuActive(this IHtmlHelper helper, string action, params string[] menuNames)
    {
        for (var i = 0; i < menuNames.Length; i++)
        {
            if (Strings.Compare(action, menuNames[i], true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Joins with single spaces. Empty or null entries leave doubled spaces, which browsers ignore
    /// in class lists.
    /// </summary>
    public static string ConcatCssClasses(this IHtmlHelper helper, params string[] classes)
    {
        return string.Join(" ", classes);
    }

    public static string AssemblyVersion(this IHtmlHelper helper)
    {
        return AssemblyVersion();
    }

    /// <summary>
    /// Content resolves "~/" against the request's PathBase first. IFileVersionProvider then
    /// appends a hash of the file as a v query value, so the URL changes whenever the file does and
    /// cached copies are replaced.
    /// </summary>
    public static string VersionedUrl(this IHtmlHelper helper, string appRelativePath)
    {
        HttpContext httpContext = helper.ViewContext.HttpContext;
        UrlHelper urlHelper = new UrlHelper(helper.ViewContext);
        string path = urlHelper.Content(appRelativePath);

        // Provide the full version information into the versionedPath.
        // <script src="/Scripts/app.js?v=oo-aMVwzx49so-qxmH7JqEQ4hVzFLU9QZUORxI80dHE"> 
        return httpContext.RequestServices.GetRequiredService<IFileVersionProvider>()
            .AddFileVersionToPath(httpContext.Request.PathBase, path);
    }

    /// <summary>
    /// Supplies the display version to ProductInformation and to the public overload above.
    /// </summary>
    internal static string AssemblyVersion()
    {
        return Gallerel.WebClientCore.Infrastructure.WebClientVersion.Display;
    }

    /// <summary>
    /// Returned as a string literal so it can be embedded in script.
    /// </summary>
    public static string AssemblyIsPreview()
    {
        return Gallerel.WebClientCore.Infrastructure.WebClientVersion.IsPreview ? "true" : "false";
    }

    private static string GetExecutingAssembly()
    {
        return Assembly.GetExecutingAssembly().Location;
    }

    /// <summary>
    /// The banner appears only for preview builds whose assembly file was last written six or more
    /// months ago, using that write time as the release date. An assembly written seven months ago
    /// shows it, while one written five months ago does not. If the write time cannot be read, no
    /// banner is shown.
    /// </summary>
    public static bool DisplayPreviewBanner()
    {
        var showPreview = Gallerel.WebClientCore.Infrastructure.WebClientVersion.IsPreview;

        if (!showPreview)
            return false;

        DateTime releaseDate;

        try
        {
            releaseDate = System.IO.File.GetLastWriteTime(GetExecutingAssembly());
        }
        catch (Exception)
        {
            return false;
        }

        // Has it been more than 6 months since release?
        if (releaseDate.AddMonths(6) <= DateTime.Now)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A blank colour renders nothing. Otherwise a 4px strip in that CSS colour spans the top of
    /// the positioned container.
    /// </summary>
    public static HtmlString AddEnvironmentColor(this IHtmlHelper helper, string environmentColor)
    {
        var html = string.Empty;

        if (string.IsNullOrWhiteSpace(environmentColor) == false)
        {
            html = "<div style=\"position:absolute;height:4px;background-color:" + environmentColor + ";top:0;left:0;right:0;\"></div>";
        }

        return new HtmlString(html);
    }

    /// <summary>
    /// When showBranding is true, the header gets the custom logo and display name, and the footer
    /// adds the powered-by line above the version. When it is false, the header stays empty and the
    /// footer shows only the version. The inverted local just restates the flag for the tests
    /// below.
    /// </summary>
    public static HtmlString ProductInformation(this IHtmlHelper helper, bool showBranding, string displayName, string logo, bool isHeader)
    {
        var showGallerelBranding = !showBranding;

        string html = string.Empty;

        if (isHeader)
        {
            if (!showGallerelBranding)
            {
                html = $"<div class=\"navbar-brand p-0 mr-0 rotate\"><img src=\"{logo}\" alt=\"{displayName}\"/></div> <span class=\"navbar-brand navbar-brand-logo d-none d-md-inline\">{displayName}</span>";
            }
        }
        else
        {
            var version = AssemblyVersion();
            html = !showGallerelBranding
                ? $"<div>Powered by <a href=\"https://www.gallerel.example/\" target=\"_blank\" title=\"Visit the home of nodes at gallerel.example\">GALLEREL</a> <div title=\"Version\">{version}</div></div>"
                : $"<div title=\"Version\">{version}</div>";
        }

        return new HtmlString(html);
    }

    public static string IfPrintTrueOrFalse(this IHtmlHelper helper, bool boolean)
    {
        return boolean ? "true" : "false";
    }

    /// <summary>
    /// Every permission check in this class that takes Settings ends here, in the shared
    /// Permission.IsPermitted, so settings must not be null.
    /// </summary>
    public static bool IsPermitted(this IHtmlHelper helper, PermissionObjectTypes objectType, Settings settings)
    {
        List<Gallerel.Libraries.Model.Config.Permission> currentUserPermissions = settings.UserPermissions;

        return Gallerel.Libraries.Model.Config.Permission.IsPermitted(currentUserPermissions, objectType);
    }

    /// <summary>
    /// An explicit grant wins first. Administrators are otherwise allowed unless a deny for this
    /// object type appears anywhere in their permission tree. Non-administrators without a grant
    /// are refused, and a null settings skips the grant check without failing.
    /// </summary>
    public static bool IsPermittedOrAdministratorUnlessDenied(
        this IHtmlHelper helper,
        PermissionObjectTypes objectType,
        Settings settings)
    {
        if (settings != null && helper.IsPermitted(objectType, settings))
            return true;

        if (helper.IsAdministrator())
            return !HasExplicitPermissionDeny(settings?.UserPermissions, objectType);

        return false;
    }

    /// <summary>
    /// Recurses depth-first through each permission's nested Permissions list and stops at the
    /// first entry for this object type with Permitted false. Null lists count as no deny.
    /// </summary>
    private static bool HasExplicitPermissionDeny(
        IEnumerable<Gallerel.Libraries.Model.Config.Permission> permissions,
        PermissionObjectTypes objectType)
    {
        if (permissions == null)
            return false;

        foreach (var permission in permissions)
        {
            if (permission.ObjectType == objectType && permission.Permitted == false)
                return true;

            if (HasExplicitPermissionDeny(permission.Permissions, objectType))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Decide if support to run Mermaid directives, which must be disabled for non standard browsers,
    /// though such Mermaid directives should show an error message to the user.
    /// </summary>
    public static bool IsSupportingMermaid(this IHtmlHelper helper,
        HttpContext httpContext,
        LazyCache.IAppCache cache)
    {
        // Results are cached per full User-Agent string, so the regex runs once per distinct
        // browser string. A missing HttpContext skips the check and allows Mermaid.
        if (httpContext == null)
            return true;

        var cacheKey = $"SupportMermaid-{httpContext.Request.Headers["User-Agent"].ToString()}";

        var result = cache.GetOrAdd(
            cacheKey,
            () => InternalIsSupportingMermaid(httpContext));

        return result;
    }

    /// <summary>
    /// Decide if support to run Mermaid directives, which must be disabled for non standard browsers,
    /// though such Mermaid directives should show an error message to the user.
    /// </summary>
    private static bool InternalIsSupportingMermaid(HttpContext httpContext)
    {
        // An empty User-Agent is treated as unsupported. Any exception while reading or matching
        // falls through to true.
        try
        {
            var ua = httpContext.Request.Headers["User-Agent"].ToString();

            if (string.IsNullOrEmpty(ua))
                return false;

            // Internet Explorer 9-11 cannot run Mermaid.
            if (Regex.IsMatch(ua, @"rv:11\.0\).*like Gecko|MSIE (?:11|10|9)", RegexOptions.Compiled))
                return false;
        }
        catch
        {
        }

        return true;
    }

    /// <summary>
    /// Only an explicit false in ViewBag.MermaidAutoStart disables auto start. Unset or non-bool
    /// values give "true".
    /// </summary>
    public static string MermaidAutoStart(this IHtmlHelper helper)
    {
        if (helper.ViewBag.MermaidAutoStart is bool autoStart && autoStart == false)
            return "false";

        return "true";
    }

    /// <summary>
    /// Unknown types fall back to the same icon as Integration.
    /// </summary>
    public static string GetIcon(RepositoryTypes repositoryType)
    {
        return _icons.TryGetValue(repositoryType, out var icon) ? icon : "fa-puzzle-piece";
    }

    public static string GetIcon(this IHtmlHelper helper, RepositoryTypes repositoryType)
    {
        return GetIcon(repositoryType);
    }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <param name="helper">The helper.</param>
    /// <param name="repositoryType">Type of the repository.</param>
    public static string GetDisplayName(this IHtmlHelper helper, RepositoryTypes repositoryType)
    {
        // Two-word types, Map and C4 Diagram get hand-written plurals. Every other type appends
        // "s" to its enum name, so Integration becomes "Integrations" and Bpm becomes "Bpms".
        if (repositoryType == RepositoryTypes.MessageType)
            return "Message Types";
        if (repositoryType == RepositoryTypes.EndPoint)
            return "End Points";
        if (repositoryType == RepositoryTypes.Map)
            return "Maps";
        if (repositoryType == RepositoryTypes.C4Diagram)
            return "C4 Diagrams";

        return Enum.GetName(typeof(RepositoryTypes), repositoryType) + "s";
    }

    public static string GetVariableName(this IHtmlHelper helper, RepositoryTypes repositoryType)
    {
        return Enum.GetName(typeof(RepositoryTypes), repositoryType);
    }

    /// <summary>
    /// The first pass splits before an upper-then-lower pair that follows a non-lowercase
    /// character, which keeps acronyms together. The second pass splits a lowercase letter from the
    /// next non-lowercase one. "XMLHttpRequest" becomes "XML HttpRequest" and then "XML Http
    /// Request". Digits and spaces also count as non-lowercase.
    /// </summary>
    public static string SplitCamelCase(this IHtmlHelper helper, string str)
    {
        return Regex.Replace(Regex.Replace(str, @"(\P{Ll})(\P{Ll}\p{Ll})", "$1 $2"), @"(\p{Ll})(\P{Ll})", "$1 $2");
    }

    /// <summary>
    /// Encodes the UTF-8 bytes of the string, so "ab" becomes "YWI=".
    /// </summary>
    public static string ToBase64(this IHtmlHelper helper, string str)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
    }

    /// <summary>
    /// Font Awesome icon names per repository type, read only through GetIcon.
    /// </summary>
    private static Dictionary<RepositoryTypes, string> _icons = new()
    {
        { RepositoryTypes.Integration, "fa-puzzle-piece"},
        { RepositoryTypes.System, "fa-cube"},
        { RepositoryTypes.Service, "fa-gear"},
        { RepositoryTypes.Contract, "fa-handshake"},
        { RepositoryTypes.MessageType, "fa-file"},
        { RepositoryTypes.EndPoint, "fa-right-to-bracket"},
        { RepositoryTypes.BPM, "fa-arrow-progress" },
        { RepositoryTypes.Domain, "fa-users-between-lines"},
        { RepositoryTypes.Map, "fa-chart-network"},
        { RepositoryTypes.C4Diagram, "fa-chart-diagram"}
    };


    /// <summary>
    /// The name is HTML-encoded, and the link opens in a new tab with an external-link marker.
    /// </summary>
    private static HtmlString AddExternalLink(string url, string name)
    {
        return new HtmlString($"<a href='{url}' target='_blank'>{HttpUtility.HtmlEncode(name)} <sup><i class='far fa-arrow-up-right-from-square'></i></sup></a>");
    }

    private static HtmlString AddExternalLinkButton(string url)
    {
        return new HtmlString("<a class='btn btn-xxs btn-light float-right' href='" + url + "' target='_blank'><i class='far fa-arrow-up-right-from-square'></i></a>");
    }

    private static HtmlString AddLink(string url, string name)
    {
        return new HtmlString($"<a href=\"{url}\">{HttpUtility.HtmlEncode(name)}</a>");
    }

    /// <summary>
    /// Maps container types to icon classes. None, and any type missing here, use the dashed-circle
    /// unset icon through C4ContainerTypeIconClass.
    /// </summary>
    private static readonly Dictionary<C4ContainerType, string> C4ContainerTypeIcons = new()
    {
        { C4ContainerType.None, C4UnsetIcon },
        { C4ContainerType.WebApplication, "far fa-fw fa-globe" },
        { C4ContainerType.SingleApplication, "far fa-fw fa-mobile-screen-button" },
        { C4ContainerType.Api, "far fa-fw fa-plug" },
        { C4ContainerType.Database, "far fa-fw fa-database" },
        { C4ContainerType.MicroService, "far fa-fw fa-layer-group" },
        { C4ContainerType.MobileApplicaton, "far fa-fw fa-microchip" },
        { C4ContainerType.Function, "far fa-fw fa-bolt" },
        { C4ContainerType.Queue, "far fa-fw fa-bars-staggered" },
        { C4ContainerType.StaticFile, "far fa-fw fa-folder-open" },
        { C4ContainerType.WebForm, "far fa-fw fa-window-restore" },
        { C4ContainerType.Logic, "far fa-fw fa-list-ol" },
        { C4ContainerType.File, "far fa-fw fa-memory" }
    };

    /// <summary>
    /// Enterprise gets a circle, the four scoped boundary types get a square, and
    /// RestrictedBoundaryType gets a lock.
    /// </summary>
    private static readonly Dictionary<C4BoundaryType, string> C4BoundaryTypeIcons = new()
    {
        { C4BoundaryType.Enterprise, "far fa-fw fa-circle" },
        { C4BoundaryType.SystemInstall, "far fa-fw fa-square" },
        { C4BoundaryType.Domain, "far fa-fw fa-square" },
        { C4BoundaryType.Environment, "far fa-fw fa-square" },
        // C4BoundaryType.Deployment is DeploymentNode = 5 in 018, the RestrictedBoundaryType key below.
        { RestrictedBoundaryType, "far fa-fw fa-building-lock" }
    };

    private static readonly Dictionary<C4Type, string> C4TypeIcons = new()
    {
        { C4Type.None, C4UnsetIcon },
        { C4Type.SoftwareSystem, "far fa-fw fa-building" },
        { C4Type.ExternalSoftwareSystem, "far fa-fw fa-cloud" },
        { C4Type.Person, "far fa-fw fa-user" }
    };

    /// <summary>
    /// Casting an int to an enum never fails, so out-of-range values simply miss the lookup and get
    /// the unset icon.
    /// </summary>
    public static string C4ContainerTypeIconClass(this IHtmlHelper helper, int containerType)
    {
        return C4ContainerTypeIcons.TryGetValue((C4ContainerType)containerType, out var icon)
            ? icon
            : C4UnsetIcon;
    }

    /// <summary>
    /// Numbers not defined in the enum are labelled "None" before they reach
    /// C4DiagramHelper.GetDisplayName.
    /// </summary>
    public static string C4ContainerTypeLabel(this IHtmlHelper helper, int containerType)
    {
        if (!Enum.IsDefined(typeof(C4ContainerType), containerType))
            return "None";

        return C4DiagramHelper.GetDisplayName((C4ContainerType)containerType);
    }

    public static string C4TypeIconClass(this IHtmlHelper helper, int c4Type)
    {
        return C4TypeIcons.TryGetValue((C4Type)c4Type, out var icon)
            ? icon
            : C4UnsetIcon;
    }

    /// <summary>
    /// Whether a type is defined is taken from the icon dictionary rather than the enum, so any
    /// C4Type without an icon entry is labelled "None".
    /// </summary>
    public static string C4TypeLabel(this IHtmlHelper helper, int c4Type)
    {
        if (!C4TypeIcons.ContainsKey((C4Type)c4Type))
            return "None";

        return C4DiagramHelper.GetDisplayName((C4Type)c4Type);
    }

    /// <summary>
    /// Null and unknown boundaries both get the unset icon. The label method below calls them "Not
    /// set".
    /// </summary>
    public static string C4BoundaryTypeIconClass(this IHtmlHelper helper, int? boundaryType)
    {
        if (boundaryType == null)
            return C4UnsetIcon;

        return C4BoundaryTypeIcons.TryGetValue((C4BoundaryType)boundaryType.Value, out var icon)
            ? icon
            : C4UnsetIcon;
    }

    public static string C4BoundaryTypeLabel(this IHtmlHelper helper, int? boundaryType)
    {
        if (boundaryType == null || !Enum.IsDefined(typeof(C4BoundaryType), boundaryType.Value))
            return "Not set";

        return C4DiagramHelper.GetDisplayName((C4BoundaryType)boundaryType.Value);
    }

    /// <summary>
    /// Because this is a const, its value is fixed at compile time, so the static dictionaries
    /// above can use it even though they are initialized earlier in the class. As a static readonly
    /// field it would still be null when they are built.
    /// </summary>
    private const string C4UnsetIcon = "far fa-fw fa-circle-dashed";

    /// <summary>
    /// Print mode writes the Direction member name as text. Otherwise the icon markup is produced
    /// on the client. Any exception is swallowed into empty output.
    /// </summary>
    public static HtmlString AddDirectionIcon(this IHtmlHelper helper, int directionId, bool isPrintMode = false)
    {
        try
        {
            var dir = (Direction)directionId;
            return isPrintMode
                ? new HtmlString(Enum.GetName(typeof(Direction), directionId))
                : AddDirectionIcon(helper, dir);
        }
        catch
        {
            return HtmlString.Empty;
        }
    }

    /// <summary>
    /// Return Font Awesome icons for Direction
    /// </summary>
    public static HtmlString AddDirectionIcon(this IHtmlHelper helper, Direction direction)
    {
        return new HtmlString(GetDirectionIcon(direction));
    }

    /// <summary>
    /// Only the numeric direction is emitted. directionHelper.getIcon in the page's Angular scope
    /// turns it into icon HTML through ng-bind-html.
    /// </summary>
    internal static string GetDirectionIcon(this Direction direction)
    {
        var sb = new StringBuilder();
        sb.Append(
            $"<div class=\"d-inline\" ng-bind-html=\"directionHelper.getIcon({(int)direction},null,null,true)\"></div>");
        return sb.ToString();
    }

    /// <summary>
    /// The as attribute comes from the file extension, so bundleUrl must point at a CSS or JS file
    /// or rendering throws.
    /// </summary>
    public static HtmlString PreloadAsset(this IHtmlHelper htmlHelper, IHtmlString bundleUrl)
    {
        return new HtmlString($"<link rel=\"preload\" href=\"{bundleUrl}\" as=\"{GetAssetPreloadType(bundleUrl.ToString())}\" />");
    }

    /// <summary>
    /// Strips the query string, then takes everything from the last dot, so "site.min.css?v=x"
    /// gives ".css" and "style", and "app.bundle.js" gives ".js" and "script".
    /// </summary>
    private static string GetAssetPreloadType(string assetFileName)
    {
        if (assetFileName.Contains("?"))
        {
            assetFileName = assetFileName.Substring(0, assetFileName.IndexOf('?'));
        }

        var type = assetFileName.Substring(assetFileName.LastIndexOf('.'));
        switch (type)
        {
            case ".min.css":
                return "style";
            case ".css":
                return "style";
            case ".min.js":
                return "script";
            case ".js":
                return "script";
            default:
                throw new Exception($"Can't find asset type of \"{type}\" for {assetFileName} !");
        }
    }

    private static string GetMediaAttributeType(string mediaType)
    {
        switch (mediaType)
        {
            case "all":
                return "all";
            case "screen":
                return "screen";
            case "print":
                return "print";
            default:
                return "all";
        }
    }

    /// <summary>
    /// Outside the Admin area, the add page is the controller's URL plus "/{repoItem}/add". In
    /// Admin, repoItem becomes the action on that controller with an empty Id.
    /// </summary>
    public static string GetUrl(this IHtmlHelper helper, IUrlHelper IUrlHelper, string controller, string repoItem)
    {
        if (InAdminModeNavigation(helper, controller) == false)
            return $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(IUrlHelper, "", controller)}" + "/" + repoItem + "/add";
        return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(IUrlHelper, repoItem, controller, values: new { Id = "" });
    }

    /// <summary>
    /// Routes the same way as GetUrl but ends in "/edit" outside Admin. In Admin both methods
    /// produce the same URL.
    /// </summary>
    public static string GetEditUrl(this IHtmlHelper helper, IUrlHelper IUrlHelper, string controller, string repoItem)
    {
        if (InAdminModeNavigation(helper, controller) == false)
            return $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(IUrlHelper, "", controller)}" + "/" + repoItem + "/edit";

        return Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(IUrlHelper, repoItem, controller, values: new { Id = "" });
    }

    public static bool InAdminModeNavigation(this IHtmlHelper helper, string controller)
    {
        return Strings.Compare(controller, "Admin", true);
    }

    /// <summary>
    /// Checkboxes appear only for users who may modify one or all log views. Print mode never shows
    /// them.
    /// </summary>
    public static bool IsCheckboxVisible(this IHtmlHelper helper, LogView logView, bool isPrintMode)
    {
        return !isPrintMode &&
               (logView.IsPermitted(PermissionObjectTypes.Log_View_Modify_One) ||
                logView.IsPermitted(PermissionObjectTypes.Log_View_Modify_All));
    }

    /// <summary>
    /// Resolves all {{ndi-url}} tokens in an HTML string to HTML-attribute-safe URLs for the current Gallerel WebClient host.
    /// Use for content embedded inside HTML attribute values where HTML or Markdown conversion would corrupt the result.
    /// Returns null/empty input unchanged.
    /// </summary>
    /// <param name="html">The HTML or Markdown string that may contain {{ndi-url}} tokens.</param>
    /// <param name="pathBase">
    /// ASP.NET Core PathBase (virtual directory), e.g. "/webclientcore" when deployed under a sub-directory.
    /// Emits root-relative paths such as "/webclientcore/Repository/Systems/List".
    /// When empty (default) the host root is used and paths are emitted as "/Repository/Systems/List".
    /// </param>
    /// <returns>HTML with all {{ndi-url}} tokens replaced.</returns>
    public static string ResolveNdiTokens(string html, string pathBase = "")
    {
        if (string.IsNullOrEmpty(html))
            return html;

        return MarkdownConverter.ResolveNdiTokens(html, pathBase);
    }

    /// <summary>
    /// Resolves all {{ndf-url}} tokens in an HTML string to HTML-attribute-safe URLs for the current Gallerel WebClient host.
    /// ndf-url tokens produce a "Set Ndf" URL that configures the Slide Panel with a specific LIO filter.
    /// Returns null/empty input unchanged.
    /// </summary>
    /// <param name="html">The HTML or Markdown string that may contain {{ndf-url}} tokens.</param>
    /// <param name="pathBase">ASP.NET Core PathBase (virtual directory), e.g. "/webclientcore". When empty the host root is used.</param>
    /// <returns>HTML with all {{ndf-url}} tokens replaced.</returns>
    public static string ResolveNdfTokens(string html, string pathBase = "")
    {
        if (string.IsNullOrEmpty(html))
            return html;

        return MarkdownConverter.ResolveNdfTokens(html, pathBase);
    }

    /// <summary>
    /// Resolves all {{nda-url}} tokens in an HTML string to HTML-attribute-safe URLs for the current Gallerel WebClient host.
    /// nda-url tokens produce a "Set Nda" URL that loads an Article in the right Slide Panel.
    /// Returns null/empty input unchanged.
    /// </summary>
    /// <param name="html">The HTML or Markdown string that may contain {{nda-url}} tokens.</param>
    /// <param name="pathBase">ASP.NET Core PathBase (virtual directory), e.g. "/webclientcore". When empty the host root is used.</param>
    /// <returns>HTML with all {{nda-url}} tokens replaced.</returns>
    public static string ResolveNdaTokens(string html, string pathBase = "")
    {
        if (string.IsNullOrEmpty(html))
            return html;

        return MarkdownConverter.ResolveNdaTokens(html, pathBase);
    }

    /// <summary>
    /// Resolves all {{ndx-url}} tokens in an HTML string to HTML-attribute-safe URLs for the current Gallerel WebClient host.
    /// Use for content embedded inside HTML attribute values where HTML or Markdown conversion would corrupt the result.
    /// Returns null/empty input unchanged.
    /// </summary>
    /// <param name="html">The HTML or Markdown string that may contain {{ndx-url}} tokens.</param>
    /// <param name="pathBase">ASP.NET Core PathBase (virtual directory), e.g. "/webclientcore". When empty the host root is used.</param>
    /// <returns>HTML with all {{ndx-url}} tokens replaced.</returns>
    public static string ResolveNdxTokens(string html, string pathBase = "")
    {
        if (string.IsNullOrEmpty(html))
            return html;

        return MarkdownConverter.ResolveNdxTokens(html, pathBase);
    }

    /// <summary>
    /// Renders Article content as HTML. HTML content gets its tokens and document macros resolved and is sanitized;
    /// Markdown content is converted by the Markdown pipeline.
    /// </summary>
    /// <param name="article">The article whose content should be rendered.</param>
    /// <param name="pathBase">
    /// ASP.NET Core PathBase (virtual directory), e.g. "/webclientcore" when deployed under a sub-directory.
    /// Must be supplied via <c>Url.Content("~/")</c> so that internal anchor hrefs resolve correctly
    /// when rendered inside an Angular page (where bare anchors without target="_blank" navigate away).
    /// Defaults to empty string (host-root relative).
    /// </param>
    /// <returns>An HtmlString ready for display.</returns>
    /// <param name="currentHost">
    /// Current request host (e.g. "https://localhost:19005") passed to MarkdownConverter.Convert for mermaid parsing.
    /// </param>
    /// <param name="documentMacroContext">
    /// Optional pre-built document macro context providing resolved AI subject values.
    /// When null the context is built from <paramref name="article"/> alone.
    /// </param>
    public static HtmlString ArticleContent(this Article article, string pathBase = "", string currentHost = "", DocumentMacroContext documentMacroContext = null, ArticleSecurityPolicy securityPolicy = null)
    {
        // Build a fresh context and take over the values supplied by the caller.
        var fallbackContext = DocumentMacroRegistry.CreateArticleMacroContext(article).CopySubjectsFrom(documentMacroContext);
        // Caller values replace the article's own only where present: the created and updated
        // dates when non-null, and the tags when non-blank. ArticleUrl is copied even when blank,
        // and the next step rebuilds it from the article in that case.
        if (documentMacroContext != null)
        {
            fallbackContext.ArticleCreated = documentMacroContext.ArticleCreated ?? fallbackContext.ArticleCreated;
            fallbackContext.ArticleUpdated = documentMacroContext.ArticleUpdated ?? fallbackContext.ArticleUpdated;
            fallbackContext.ArticleUrl = documentMacroContext.ArticleUrl;
            fallbackContext.ArticleTags = string.IsNullOrWhiteSpace(documentMacroContext.ArticleTags) ? fallbackContext.ArticleTags : documentMacroContext.ArticleTags;

        }

        // Populate the article-specific URL if the caller hasn't supplied one.
        // This URL is used by {@nd-this.url} macros which link back to the article itself,
        // allowing it to be used as a backlink from other documents (AI summaries, diagrams, reports).
        if (string.IsNullOrWhiteSpace(fallbackContext.ArticleUrl))
        {
            fallbackContext.ArticleUrl = BuildArticleUrl(article, pathBase);
        }

        // HTML content passes through the four token resolvers in the order ndi, ndf, nda, ndx,
        // then through document macros, and is sanitized last. The sanitizer therefore sees the
        // final markup, including any URLs that tokens and macros inserted.
        if (article.Content != null && article.ContentType == ArticleContentType.Html)
        {
            var htmlResolved = ResolveNdiTokens(article.Content, pathBase);
            htmlResolved = ResolveNdfTokens(htmlResolved, pathBase);
            htmlResolved = ResolveNdaTokens(htmlResolved, pathBase);
            htmlResolved = ResolveNdxTokens(htmlResolved, pathBase);
            htmlResolved = MarkdownConverter.ResolveDocumentMacros(htmlResolved, fallbackContext);
            return new HtmlString(ArticleHtmlSanitizer.Sanitize(htmlResolved, securityPolicy));
        }

        // Markdown goes to MarkdownConverter.Convert with the same context and security policy,
        // instead of the HTML steps above.
        if (article.Content != null && article.ContentType == ArticleContentType.Markdown)
        {
            // Pass the fallback context (with PathBase and ArticleUrl defaults) so that
            // {@nd-this.url} macros embedded in the article are resolved correctly.
            return new HtmlString(MarkdownConverter.Convert(article.Content, false, pathBase, currentHost, fallbackContext, securityPolicy: securityPolicy));
        }

        // Null content, or a content type other than HTML or Markdown, shows N/A.
        return new HtmlString("N/A");
    }
    /// <summary>
    /// Builds the root-relative (or "https://…" absolute when <paramref name="pathBase"/> starts
    /// with "http") URL for the article's Repository edit/view page.
    /// Used as the default value for {@nd-this.url} macros so articles can link back to themselves.
    /// </summary>
    /// <param name="article">The article whose URL should be built. Must have ArticleId and DocumentType set.</param>
    /// <param name="pathBase">Current host base, e.g. "/webclientcore" or "https://host". Empty for root-relative only.</param>
    /// <returns>The article URL, e.g. "/webclientcore/Repository/Markdowns/42", or string.Empty when no ID is available.</returns>
    internal static string BuildArticleUrl(Article article, string pathBase)
    {
        // A null article, or an id of zero or less, yields an empty string. Trailing slashes on
        // pathBase are trimmed so the segments join cleanly. For example, "/webclientcore/" and
        // article 42 give "/webclientcore/Repository/{route}/42", with the route name taken from
        // ArticleDocumentTypeInfo.
        if (article is not { ArticleId: > 0 })
            return string.Empty;

        var routeName = ArticleDocumentTypeInfo.RouteName(article.DocumentType);
        var sanitizedBase = string.IsNullOrWhiteSpace(pathBase) ? string.Empty : pathBase.TrimEnd('/');
        return $"{sanitizedBase}/Repository/{routeName}/{article.ArticleId}";
    }

    /// <summary>
    /// Null optional codes fall back to 0, 1, 2 and 3 for the OK, warning, error and unavailable
    /// expectations, and a null ResourceId falls back to 0. A null list gives an empty list ("[]");
    /// any failure is swallowed and returns an empty string, so script reading this must handle that.
    /// </summary>
    public static string ResourceStatusCodeJson(this IHtmlHelper helper, List<Resource> resources)
    {
        var json = string.Empty;
        try
        {
            json = JsonConvert.SerializeObject((resources ?? []).Select(r =>
                new
                {
                    ResourceId = r.ResourceId ?? 0,
                    StatusCode = (int)r.StatusCode,
                    ExpectedStatusCode = (int)r.ExpectedStatusCode,
                    ExpectedOkStatusCode = r.ExpectedOkStatusCode.HasValue ? (int)r.ExpectedOkStatusCode.Value : 0,
                    ExpectedWarningStatusCode = r.ExpectedWarningStatusCode.HasValue ? (int)r.ExpectedWarningStatusCode.Value : 1,
                    ExpectedErrorStatusCode = r.ExpectedErrorStatusCode.HasValue ? (int)r.ExpectedErrorStatusCode.Value : 2,
                    ExpectedUnavailableStatusCode = r.ExpectedUnavailableStatusCode.HasValue ? (int)r.ExpectedUnavailableStatusCode.Value : 3,
                    r.UsingExpectedState
                }));
        }
        catch
        {
        }

        return json;
    }

    /// <summary>
    /// Capitalizes only the first character, so "service" becomes "Service". str must have at least
    /// one character, since Substring(0, 1) throws on an empty string.
    /// </summary>
    public static string UpperFirst(string str)
    {
        return str.Substring(0, 1).ToUpperInvariant() + str.Substring(1);
    }

    /// <summary>NameViewEditUrl whose Created/Changed badges follow the sort of table sortBy; showNgSortBy false leaves them out.</summary>
    public static HtmlString NameViewEditUrl(this IHtmlHelper helper, IUrlHelper url, Settings settings, PermissionObjectTypes permission, string angularItem, string sortBy, bool showNgSortBy) =>
        helper.NameViewEditUrl(url, settings, permission, angularItem, ngTable: sortBy, includeChangedCreated: showNgSortBy);

    /// <summary>NameViewEditUrl plus searchableText in a hidden span, so the table's text filter also finds it.</summary>
    public static HtmlString NameViewEditUrl(this IHtmlHelper helper, IUrlHelper url, Settings settings, PermissionObjectTypes permission, string angularItem, string angularId, string angularName, string searchableText, bool includeChangedCreated = true) =>
        new(helper.NameViewEditUrl(url, settings, permission, angularItem, angularId, angularName, includeChangedCreated: includeChangedCreated) + $"<span class='d-none'>{searchableText}</span>");

    /// <summary>
    /// Indentation of Artifact Renaming and Name!
    /// </summary>
    /// <param name="button">For Integration Landscape</param>
    /// <param name="noWrap">For Integration Landscape</param>
    /// <param name="location">For Activity Log repeater</param>
    /// <param name="buttonsInlineInsteadOfBelow">Still showing extra buttons below name but inline instead of float right, used for Rules As they got many buttons.</param>
    public static HtmlString NameViewEditUrl(
        this IHtmlHelper helper,
        IUrlHelper url,
        Settings settings,
        PermissionObjectTypes permission,
        string angularItem,
        string angularId = null,
        string angularName = null,
        string angularTooltip = null,
        string controllerName = null,
        bool alignMiddle = false,
        bool button = false,
        bool noWrap = false,
        string location = null,
        bool includeChangedCreated = true,
        string ngTable = "tableParams",
        List<(string tooltip, string url, string icon)> extraButtons = null,
        bool buttonsInlineInsteadOfBelow = false,
        string angularControllerName = null,
        bool includeEditButton = true)
    {
        // The defaults come from angularItem, as in ArtifactRenamingNameUrl. When angularItem is
        // null, as in RepositoryItemNameLink, the caller must supply angularId, angularName and
        // controllerName.
        if (String.IsNullOrWhiteSpace(angularId)) angularId = $"{{{{{angularItem}.{UpperFirst(angularItem)}Id}}}}";
        if (String.IsNullOrWhiteSpace(angularName)) angularName = "{{" + angularItem + ".Name}}";
        if (String.IsNullOrWhiteSpace(controllerName)) controllerName = UpperFirst(angularItem);

        // Log and monitor permissions switch to the monitoring rules: only administrators edit,
        // the name links into Log or Monitor, and the edit button is hidden for id 0.
        bool monitoring = (permission == PermissionObjectTypes.Log_Read || permission == PermissionObjectTypes.Monitor_View);

        // Without an explicit location, Log_Read goes to Log, Monitor_View goes to Monitor, and
        // anything else goes to the current controller, whose route value must exist.
        if (location == null)
        {
            if (permission == PermissionObjectTypes.Log_Read)
            {
                location = "Log";
            }
            else if (permission == PermissionObjectTypes.Monitor_View)
            {
                location = "Monitor";
            }
            else
            {
                location = helper.ViewContext.RouteData.Values["Controller"].ToString();
            }
        }

        bool isAdminPage = string.Equals(location, "Admin");

        string icon = (permission == PermissionObjectTypes.Monitor_View) ? "table-monitor-status-link" : "";

        string nliUrl;
        // Repository items edit under Repository/{controller}/{id}/Edit, so "service" gives
        // ".../Service/{{service.ServiceId}}/Edit". Monitoring and Admin pages edit under the
        // Admin controller instead. They use angularControllerName as a path segment when it is
        // given, and otherwise controllerName as the action.
        if ((monitoring || isAdminPage) == false)
        {
            nliUrl =
                $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url, "", "Repository")}" +
                $"/{angularControllerName ?? controllerName}/{angularId}/Edit";
        }
        else
        {
            if (angularControllerName != null)
            {
                nliUrl = $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url, "", "Admin")}" +
                    $"/{angularControllerName}/{angularId}";
            }
            else
            {
                nliUrl = Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url,
                         controllerName,
                         "Admin") + $"/{angularId}";
            }
        }

        bool allowEditAsIfNavigatingTo;
        bool allowViewOrEdit;

        // AdministrationPermission lets only administrators view or edit. Monitoring lets anyone
        // holding the permission view but only administrators edit. Otherwise the permission is
        // the edit right, and viewing also passes with the value permission / 10 - 10 in integer
        // division (1201 gives 110), or for administrators on an Admin page.
        if (permission == AdministrationPermission)
        {
            allowEditAsIfNavigatingTo = helper.IsAdministrator();
            allowViewOrEdit = allowEditAsIfNavigatingTo;
        }
        else if (monitoring)
        {
            allowEditAsIfNavigatingTo = helper.IsAdministrator();
            allowViewOrEdit = helper.IsPermitted(permission, settings);
        }
        else
        {
            allowEditAsIfNavigatingTo = helper.IsPermitted(permission, settings);

            var forRepoEditPage = helper.IsPermitted((PermissionObjectTypes)(((int)permission / 10) - 10), settings);

            var forAdminToPage = isAdminPage && helper.IsAdministrator();

            allowViewOrEdit = allowEditAsIfNavigatingTo || forRepoEditPage || forAdminToPage;
        }

        string html = string.Empty;
        var list = new List<string>();

        var cssAlign = (button || buttonsInlineInsteadOfBelow) ? "align-baseline" : string.Empty;
        var nShowDublicatedEditIcon = string.Empty;

        // The edit button never appears on Admin pages, where the name link already points at the
        // same Admin URL. Monitoring rows hide it while the id is 0.
        if (allowEditAsIfNavigatingTo && isAdminPage == false && includeEditButton)
        {
            nShowDublicatedEditIcon = monitoring ? $"ng-show='{angularId} != 0'" : "";

            list.Add($"<a {nShowDublicatedEditIcon} class='btn btn-xxxs btn-secondary {cssAlign}' title='Edit' href='{nliUrl}'><i class='far fa-pen-to-square'></i></a>");
        }

        // Extra buttons may use the %editUrl% placeholder, which is replaced by the edit URL
        // computed above. Their url must not be null.
        if (extraButtons != null)
        {
            foreach (var extraButton in extraButtons)
            {
                var extraButtonUrl = extraButton.url;
                extraButtonUrl = extraButtonUrl.Replace("%editUrl%", nliUrl);
                list.Add($"<a class='btn btn-xxxs btn-secondary {cssAlign}' title='{extraButton.tooltip}' href='{extraButtonUrl}'><i class='{extraButton.icon}'></i></a>");
            }
        }

        // Shows the same created/changed badges as CreatedChanged, tagged badge-created and
        // badge-changed and aligned with the buttons.
        if (includeChangedCreated)
        {
            list.Add(
                @$"<span class=""badge badge-secondary badge-created {cssAlign}"" title=""Created: {{{{nCommon.fromOffsetToLocalFormatted({angularItem}.Created)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-plus""></i> {{{{nCommon.formatDurationHumanized({angularItem}.Created)}}}}</span>
                    </span>");
            list.Add(
                @$"<span class=""badge badge-secondary badge-changed {cssAlign}"" title=""Changed: {{{{nCommon.fromOffsetToLocalFormatted({angularItem}.Changed)}}}}""> <span ng-show=""false"">...</span>
                        <span class=""ng-hide"" ng-show=""true""><i class=""far fa-calendar-pen""></i> {{{{nCommon.formatDurationHumanized({angularItem}.Changed)}}}}</span>
                    </span>");
        }

        // Log views get a crown prefix, shown only for the entry whose LogViewId is 0.
        if (permission == PermissionObjectTypes.Log_Read) // showCurrentSign
        {
            angularName = "<span ng-show=\"messageView.LogViewId==0\"><i class=\"far fa-fw fa-crown\"></i></span> " + angularName;
        }

        // Resources link to their history details under Monitor. This runs after the edit URL was
        // built, so only the name link uses the new names.
        if (controllerName == "Resource")
        {
            location = "Monitor";
            controllerName = "ResourceHistoryDetails";
        }

        string nTooltipAttr = string.Empty;
        if (angularTooltip != null)
        {
            nTooltipAttr = "title='" + angularTooltip + "'";
        }

        // noWrap truncates the name and lets the flex container shrink below its content width.
        string nStyle = string.Empty;
        if (noWrap)
        {
            icon += " text-truncate";
            nStyle = "style=\"min-width:0px;\"";
        }

        string nClassAlign = (alignMiddle) ? "align-middle" : "align-baseline";

        // Without view rights, the name is a plain span with the same classes. In button mode it
        // becomes a small secondary button with an eye icon and no alignment class.
        if (allowViewOrEdit)
        {
            string textBeforeIcon = string.Empty;

            if (button)
            {
                textBeforeIcon = "<i class='far fa-fw fa-eye'></i>";
                icon += " btn btn-secondary btn-xxxs";
                nClassAlign = string.Empty;
            }

            // Fix file-upload-admin.component URL's by building them directly, not with the helpful "Url" extensions.
            var nUrl = (angularControllerName == null) ?
                    $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url,
                    controllerName,
                    location)}" +
                    $"/{angularId}" :
                    $"{Microsoft.AspNetCore.Mvc.UrlHelperExtensions.Action(url, "", location)}/{angularControllerName}/{angularId}";

            // The name link uses location as the controller. It takes controllerName as the action
            // plus /id, or, when angularControllerName is given, an empty action followed by
            // /{angularControllerName}/{id}.
            html = $"<a class='{icon} {nClassAlign}' {nTooltipAttr} href='{nUrl}'>{textBeforeIcon} {angularName}</a>";
        }
        else
        {
            html = $"<span class='{icon} {nClassAlign}' {nTooltipAttr}>{angularName}</span>";
        }

        var nButtons = string.Join("", list);

        // Button and inline modes put the buttons and the name together in an always-visible
        // container. Otherwise the buttons follow the name in a container that is forced visible
        // only when ngTable sorts by Created or Changed. That container is hidden for messageView
        // rows whose LogViewId is 0.
        if ((button || buttonsInlineInsteadOfBelow))
        {
            html = $"<div class=\"extra-buttons-container extra-buttons-container-show\" {nStyle}>" +
               $"    {nButtons} {html}" +
               $"</div>";
        }
        else
        {
            nShowDublicatedEditIcon = string.IsNullOrWhiteSpace(angularItem)
                ? string.Empty
                : $"ng-show=\"'{angularItem}' != 'messageView' || {angularItem}.LogViewId != 0\"";

            html = $"{html} <div class=\"extra-buttons-container\" {nShowDublicatedEditIcon} {nStyle}" +
                   $"    ng-class=\"{{'extra-buttons-container-show':{ngTable}.isSortBy('Created') || {ngTable}.isSortBy('Changed')}}\">" +
                   $"    {nButtons}" +
                   $"</div>";
        }

        return new HtmlString(html);
    }
}
