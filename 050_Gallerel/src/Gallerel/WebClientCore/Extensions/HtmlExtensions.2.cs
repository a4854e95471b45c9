/*
 * Static view helpers for Razor views that turn the current view state into HTML fragments,
 * Angular attribute text, JavaScript literals and booleans. Many helpers read values the
 * controller must already have put in the ViewBag (ActiveParts, UseContracts,
 * currentUserIsAdministrator, Integrations, UserPermissions, Mermaid flags) or the user
 * permissions carried by a Settings argument. Permission and feature checks go through IsPermitted
 * and IsPartActive; the repository ordering, item link, C4 and name-link builders combine those
 * checks with ViewBag flags before assembling markup strings. Other groups map enum values to Font
 * Awesome or Bootstrap class names and labels, resolve article content through MarkdownConverter,
 * and read version data from the executing assembly's file.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Data.SearchResults;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Processes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Gallerel.WebClientCore.Extensions
{
    public static class HtmlExtensions
    {
        /// <summary>
        /// Replaces every "~/" in the markup with baseUrl, so "~/img/a.png" with baseUrl "/app/"
        /// becomes "/app/img/a.png". The rest of the text is wrapped as an HtmlString without
        /// encoding, so the markup is written to the page as given.
        /// </summary>
        public static HtmlString ToHtmlString(this IHtmlHelper helper, string html, string baseUrl)
        {
            // Null, empty or whitespace-only markup short-circuits to HtmlString.Empty, so no
            // replacement runs and nothing is written.
            if (string.IsNullOrWhiteSpace(html))
                return HtmlString.Empty;

            return new HtmlString(html.Replace("~/", baseUrl));
        }

        /// <summary>
        /// Maps a log status code to a Bootstrap background class, for example Warning gives
        /// "bg-warning" and Error gives "bg-danger". A value outside the five listed cases takes
        /// the default branch, keeps the empty initial string, and yields an empty HtmlString.
        /// </summary>
        public static HtmlString LogStatusCodeTypeBackgroundClass(this IHtmlHelper helper, LogStatusCodeType logStatusCodeType)
        {
            var logStatusCodeTypeBackgroundClass = "";

            switch (logStatusCodeType)
            {
                case LogStatusCodeType.Unset:
                    logStatusCodeTypeBackgroundClass = "bg-white";
                    break;
                case LogStatusCodeType.None:
                    logStatusCodeTypeBackgroundClass = "bg-info";
                    break;
                case LogStatusCodeType.Ok:
                    logStatusCodeTypeBackgroundClass = "bg-success";
                    break;
                case LogStatusCodeType.Warning:
                    logStatusCodeTypeBackgroundClass = "bg-warning";
                    break;
                case LogStatusCodeType.Error:
                    logStatusCodeTypeBackgroundClass = "bg-danger";
                    break;
                default:
                    break;
            }

            return new HtmlString(logStatusCodeTypeBackgroundClass);
        }

        /// <summary>
        /// Returns the attribute text checked="checked" for splicing straight into an input tag
        /// when b is true, and an empty string otherwise, so the tag is written without the
        /// attribute.
        /// </summary>
        public static string CheckedAttr(this IHtmlHelper helper, bool b)
        {
            if (!b)
                return string.Empty;

            return @"checked=""checked""";
        }

        /// <summary>
        /// Forwards ViewBag.Id only when it holds a boxed int; a missing entry, a null or a value
        /// of another type, such as a string "5", becomes null and renders the literal null.
        /// </summary>
        public static HtmlString JsonIdOrNull(this IHtmlHelper helper)
        {
            int? id = null;

            if (helper.ViewBag.Id is int viewBagId)
                id = viewBagId;

            return helper.JsonIdOrNull(id);
        }

        /// <summary>
        /// Produces a JavaScript literal for inline script: the digits of the value, so 42 gives
        /// "42", or the bare word null when there is no value.
        /// </summary>
        public static HtmlString JsonIdOrNull(this IHtmlHelper helper, int? value)
        {
            if (!value.HasValue)
                return new HtmlString("null");

            return new HtmlString(value.Value.ToString());
        }

        /// <summary>
        /// The argument must be a boxed bool, because the unboxing cast throws for null or for any
        /// other type; a boolean gives the lowercase JavaScript literal true or false rather than
        /// the capitalized bool.ToString text.
        /// </summary>
        public static HtmlString JsonTrueFalse(this IHtmlHelper helper, object boolean)
        {
            if (!(bool)boolean)
                return new HtmlString("false");

            return new HtmlString("true");
        }

        /// <summary>
        /// Escapes text for use inside a single-quoted JavaScript string that itself sits in a
        /// double-quoted HTML attribute, for example O'Neil "x" plus a line break becomes O\'Neil
        /// &amp;quot;x&amp;quot; followed by a space.
        /// </summary>
        public static string JsonSafe(this IHtmlHelper helper, string text)
        {
            // Backslashes are doubled first; if they were doubled after the quote step, the
            // backslash added in front of each single quote would be doubled too and the quote
            // would end the string. The three line-break replacements run with CRLF first so a
            // Windows line break becomes one space, not two.
            if (!string.IsNullOrWhiteSpace(text))
                return
                    text

                    .Replace(@"\", @"\\")
                        .Replace("\r\n", " ")
                        .Replace("\r", " ")
                        .Replace("\n", " ")
                        .Replace("'", @"\'")
                        .Replace("\"", "&quot;");

            // Null, empty and whitespace-only text all return an empty string, so whitespace-only
            // input is dropped rather than kept.
            return "";
        }

        /// <summary>
        /// HTML-encodes the text through HttpUtility.HtmlEncode before wrapping it, so markup
        /// characters such as &lt;, &gt; and &amp; arrive as entities and the HtmlString is not
        /// encoded a second time by Razor.
        /// </summary>
        public static HtmlString AngularSafe(this IHtmlHelper helper, string text)
        {
            return new HtmlString(System.Web.HttpUtility.HtmlEncode(text));
        }

        /// <summary>
        /// Non-administrators get only the HTML-encoded name as text; administrators get an anchor
        /// from the private AddLink, which encodes the name and inserts the url into the href as
        /// given.
        /// </summary>
        public static HtmlString AddLinkIfAdmin(this IHtmlHelper helper, string url, string name, bool currentUserIsAdministrator)
        {
            if (!currentUserIsAdministrator)
                return new HtmlString(HttpUtility.HtmlEncode(name));

            return AddLink(url, name);
        }

        /// <summary>
        /// Adds N/A if value is null, empty or white space
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static HtmlString AddNaIfIsNullOrWhiteSpace(this IHtmlHelper helper, string value)
        {
            // Wraps the private string overload, whose result is either already encoded text or
            // fixed markup, so marking it as HtmlString keeps Razor from encoding it again.
            return new HtmlString(AddNaIfIsNullOrWhiteSpace(value));
        }

        /// <summary>
        /// Adds N/A if value is null, empty or white space
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string AddNaIfIsNullOrWhiteSpace(string value)
        {
            // Non-blank values are HTML-encoded and returned; null, empty or whitespace-only
            // values get a muted N/A span instead, so a value of three spaces renders the span,
            // not the spaces.
            if (!string.IsNullOrWhiteSpace(value))
            {
                return HttpUtility.HtmlEncode(value);
            }

            return "<span class=\"text-black-20\">N/A</span>";
        }

        /// <summary>
        /// Providing "A repository items ordered list" where .
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <returns>List&lt;RepositoryTypes&gt;.</returns>
        public static List<RepositoryTypes> OrderedActiveParts(this IHtmlHelper helper, Settings settings)
        {
            // Passes true for ignoreIsPermitted, so only the active-feature checks and, for
            // contracts, the ViewBag.UseContracts flag decide which repository types appear; user
            // permissions are not consulted.
            return helper.OrderedPermittedAndActiveParts(true, settings);
        }

        /// <summary>
        /// Providing "A repository items ordered list" where .
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <returns>List&lt;RepositoryTypes&gt;.</returns>
        public static List<RepositoryTypes> OrderedPermittedAndActiveParts(this IHtmlHelper helper, Settings settings)
        {
            // Passes false, so each repository type must also pass its View...Overview permission
            // check in addition to its feature check.
            return helper.OrderedPermittedAndActiveParts(false, settings);
        }

        /// <summary>
        /// Walks RepositoryOrder.List in its stored order and keeps each type whose feature part is
        /// active and, unless ignoreIsPermitted is set, whose view permission is granted, so the
        /// result keeps the display order of that list. Types with no matching branch below are
        /// dropped, and a type listed twice would be added twice because nothing removes
        /// duplicates.
        /// </summary>
        private static List<RepositoryTypes> OrderedPermittedAndActiveParts(this IHtmlHelper helper, bool ignoreIsPermitted, Settings settings)
        {
            var listToReturn = new List<RepositoryTypes>();

            //Get Sorted List.
            var repositoryOrderList = Gallerel.WebClientCore.Models.RepositoryOrder.List;

            foreach (var repo in repositoryOrderList)
            {
                // Each branch evaluates IsPartActive first; with && short-circuiting, the
                // permission lookup runs only when the feature is active, and with
                // ignoreIsPermitted set it is skipped entirely.
                if (repo.Value == RepositoryTypes.Integrations)
                {
                    if (
                        helper.IsPartActive(IntegrationManagerLight.Integrations)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryIntegrationsOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.Systems)
                {
                    // Systems, services and contracts all depend on the EndPoints part of the
                    // light licence enum rather than on a part of their own.
                    if (
                        helper.IsPartActive(IntegrationManagerLight.EndPoints)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositorySystemsOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.Services)
                {
                    if (
                        helper.IsPartActive(IntegrationManagerLight.EndPoints)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryServicesOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.Contracts)
                {
                    // Contracts additionally need ViewBag.UseContracts to be exactly the boolean
                    // true; a missing, null or non-bool entry excludes them without throwing.
                    if (
                        helper.ViewBag.UseContracts is true
                        &&
                        helper.IsPartActive(IntegrationManagerLight.EndPoints)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryContractsOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.MessageTypes)
                {
                    if (
                        helper.IsPartActive(IntegrationManagerLight.MessageTypes)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryMessageTypesOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.EndPoints)
                {
                    if (
                        helper.IsPartActive(IntegrationManagerLight.MessageTypes)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryEndPointsOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if (repo.Value == RepositoryTypes.BusinessProcesses)
                {
                    if (
                        helper.IsPartActive(GallerelFeatures.BPM)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryBusinessProcessOverview, settings)))
                        listToReturn.Add(repo.Value);
                }
                else if ((int)repo.Value == 128) // BusinessProcessMonitor
                {
                    // This branch and the next two compare the raw enum value, 128, 256 or 512,
                    // instead of a named member; the business process monitor branch needs the BPM
                    // feature, the same as business processes, and differs only in the permission
                    // checked.
                    if (
                        helper.IsPartActive(GallerelFeatures.BPM)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryBusinessProcessMonitorsOverview, settings))
                        )
                        listToReturn.Add(repo.Value);
                }
                else if ((int)repo.Value == 256) // Maps
                {
                    // Maps and C4 diagrams (512, below) both depend on the Mapify feature and
                    // differ only in their view permission.
                    if (
                        helper.IsPartActive(GallerelFeatures.Mapify)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryMapsOverview, settings)))
                        listToReturn.Add(repo.Value);
                }
                else if ((int)repo.Value == 512) // C4 Diagrams
                {
                    if (
                        helper.IsPartActive(GallerelFeatures.Mapify)
                        &&
                        (ignoreIsPermitted || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryC4DiagramsOverview, settings)))
                        listToReturn.Add(repo.Value);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Casts ViewBag.ActiveParts to GallerelFeaturesHelper, so the controller must have stored
        /// one there; a missing entry leaves svm null and the IsEnabled call then throws a
        /// NullReferenceException, while an object of another type fails the cast.
        /// </summary>
        public static bool IsPartActive(this IHtmlHelper helper, Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight part)
        {
            GallerelFeaturesHelper svm = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;

            return svm.IsEnabled(part);
        }

        /// <summary>
        /// Same ViewBag.ActiveParts lookup as the overload above, but for a value of the web client
        /// feature enum, such as the BPM and Mapify flags used by the repository helpers.
        /// </summary>
        public static bool IsPartActive(this IHtmlHelper helper, Gallerel.WebClientCore.Helpers.GallerelFeatures part)
        {
            GallerelFeaturesHelper svm = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;

            return svm.IsEnabled(part);
        }

        /// <summary>
        /// Uses the same ActiveParts object but returns the count from Amount for the feature
        /// instead of an enabled flag; the same null and cast rules apply.
        /// </summary>
        public static int PartAmount(this IHtmlHelper helper, Gallerel.WebClientCore.Helpers.GallerelFeatures part)
        {
            GallerelFeaturesHelper svm = (GallerelFeaturesHelper)helper.ViewBag.ActiveParts;

            return svm.Amount(part);
        }

        /// <summary>
        /// Pattern matching against true means a missing, null or non-bool ViewBag entry counts as
        /// not administrator instead of throwing, unlike AddExternalLinkIfAdmin, which casts the
        /// same entry.
        /// </summary>
        public static bool IsAdministrator(this IHtmlHelper helper)
        {
            return helper.ViewBag.currentUserIsAdministrator is true;
        }

        /// <summary>
        /// Determines If the current route is in the Administration area regardless of whether the user is an administrator.
        /// </summary>
        public static bool IsAdministrationArea(this IHtmlHelper helper)
        {
            // Reads the controller route value and compares it with "Admin" ignoring case; a
            // missing route value becomes null through ?. and gives false.
            return string.Equals(helper.ViewContext.RouteData.Values["Controller"]?.ToString(), "Admin", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Derives both permission ids arithmetically from objectType: create is objectType times
        /// 10 and modify is create plus 1, so an objectType of 12 checks 120 and 121. The two
        /// Angular ng-show expressions are stored next to the results for the Input* helpers below.
        /// </summary>
        public static PermittedCreateOrModify IsPermittedCreateOrModify(this IHtmlHelper helper, PermissionObjectTypes objectType, string ngShowCreate, string ngShowModify)
        {
            // Permissions here come from ViewBag.UserPermissions, whereas IsPermitted reads them
            // from Settings, so both sources must be filled for pages that use both helpers.
            List<Gallerel.Libraries.Model.Config.Permission> permissions = helper.ViewBag.UserPermissions;
            PermissionObjectTypes create = (PermissionObjectTypes)((int)objectType * 10);
            PermissionObjectTypes modify = (PermissionObjectTypes)((int)create + 1);

            var vm = new PermittedCreateOrModify()
            {
                NgShowCreate = ngShowCreate,
                IsPermittedCreate = Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissions, create),
                NgShowModify = ngShowModify,
                IsPermittedModify = Gallerel.Libraries.Model.Config.Permission.IsPermitted(permissions, modify)
            };

            return vm;
        }

        /// <summary>
        /// Determines whether Mermaid diagrams are supported by the current user's browser.
        /// </summary>
        public static bool IsSupportingMermaid(this IHtmlHelper helper)
        {
            // Only a boxed bool in ViewBag.SupportMermaid is honored; a value of any other type,
            // like a missing entry, falls through to the default.
            if (helper.ViewBag.SupportMermaid is bool supportMermaid)
            {
                return supportMermaid;
            }
            return true; // Default to true if not set
        }

        /// <summary>
        /// ViewBag.MermaidTheme provided from Controller.
        /// </summary>
        public static string MermaidTheme(this IHtmlHelper helper)
        {
            // The value is returned through dynamic binding to a string, so when
            // ViewBag.MermaidTheme is set it must hold a string.
            return helper.ViewBag.MermaidTheme != null ? helper.ViewBag.MermaidTheme : "neutral"; // Default to "neutral" if not set
        }

        public static HtmlString InputNgDisabledSelect2(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // With no permission model nothing is emitted, so the select2 input carries no
            // ng-disabled attribute.
            if (permittedCreateOrModify == null)
                return HtmlString.Empty;

            return permittedCreateOrModify.NgDisabledSelect2;
        }

        public static HtmlString InputNgDisabledSelect2(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify, string angularParameter)
        {
            // Without a permission model the caller's expression is used alone as ng-disabled;
            // angularParameter is inserted verbatim between double quotes, so it must not itself
            // contain a double quote.
            if (permittedCreateOrModify == null)
                return new HtmlString("ng-disabled=\"" + angularParameter + "\"");

            return permittedCreateOrModify.NgDisabledSelect2Parameter(angularParameter);
        }

        public static HtmlString InputNgDisabled(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // A null model again emits nothing, so the input is written without ng-disabled;
            // otherwise the model's own NgDisabled markup is returned.
            if (permittedCreateOrModify == null)
                return HtmlString.Empty;

            return permittedCreateOrModify.NgDisabled;
        }

        public static bool ReadOnly(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // A missing permission model means the field is editable, so ReadOnly returns false.
            if (permittedCreateOrModify == null)
                return false;

            // Return true (readonly) if user does not have Create or Modify permission
            return !permittedCreateOrModify.IsPermitted && !permittedCreateOrModify.IsPermittedModify;
        }

        public static HtmlString InputNgDisabled(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify, string angularParameter)
        {
            // Same fallback as the select2 overload: with no model the caller's expression alone
            // becomes the ng-disabled attribute, otherwise the model combines it through
            // NgDisabledParameter.
            if (permittedCreateOrModify == null)
                return new HtmlString("ng-disabled=\"" + angularParameter + "\"");

            return permittedCreateOrModify.NgDisabledParameter(angularParameter);
        }

        public static HtmlString InputNgHide(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // A null model emits no ng-hide attribute, so the element stays visible.
            if (permittedCreateOrModify == null)
                return HtmlString.Empty;

            return permittedCreateOrModify.NgHide;
        }

        public static string InputNgShowExpression(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // Returns the literal expression "true", so an ng-show bound to this result shows the
            // element when no permission model is given.
            if (permittedCreateOrModify == null)
                return "true";

            return permittedCreateOrModify.NgShowExpression;
        }

        public static HtmlString InputNgIf(this IHtmlHelper helper, PermittedCreateOrModify permittedCreateOrModify)
        {
            // A null model emits no ng-if attribute, so the element is always rendered by Angular.
            if (permittedCreateOrModify == null)
                return HtmlString.Empty;

            return permittedCreateOrModify.NgIf;
        }

        /// <summary>
        /// Emits an ng-class attribute holding angularParameter verbatim only when boolean is true;
        /// the parameter is not encoded, so a double quote inside it would end the attribute early.
        /// </summary>
        public static HtmlString IfTrueAddNgClass(this IHtmlHelper helper, bool boolean, string angularParameter)
        {
            if (boolean)
                return new HtmlString("ng-class=\"" + angularParameter + "\"");

            return HtmlString.Empty;
        }

        /// <summary>
        /// Casts ViewBag.currentUserIsAdministrator straight to bool, so the entry must be set to a
        /// bool before this helper runs; a null or missing entry makes the cast throw rather than
        /// counting as false.
        /// </summary>
        public static HtmlString AddExternalLinkIfAdmin(this IHtmlHelper helper, string url)
        {
            if (!(bool)helper.ViewBag.currentUserIsAdministrator)
                return new HtmlString("");

            return AddExternalLinkButton(url);
        }

        /// <summary>
        /// Collects the permissions and active features used by the C4 diagram views.
        /// </summary>
        public static C4PermissionsPart C4Permissions(this IHtmlHelper helper, Settings settings)
        {
            // Contract flags are forced to false when UseContracts is not exactly true, and
            // CanExecuteMonitoringActions also requires CanViewMonitoring, so a user holding only
            // the execute permission gets false.
            bool useContracts = helper.ViewBag.UseContracts is true;
            bool canViewMonitoring = helper.IsPermitted(PermissionObjectTypes.ViewMonitoring, settings);

            // Domains reuse the business process monitor view and modify permissions. This
            // initializer does not assign the nullable flags, such as CanModifyIntegrations, that
            // C4PermissionsJson writes only when they hold a value.
            return new C4PermissionsPart()
            {
                CanViewSystems = helper.IsPermitted(PermissionObjectTypes.ViewRepositorySystemsOverview, settings),
                CanModifySystems = helper.IsPermitted(PermissionObjectTypes.ModifyRepositorySystemsOverview, settings),
                CanViewServices = helper.IsPermitted(PermissionObjectTypes.ViewRepositoryServicesOverview, settings),
                CanModifyServices = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryServicesOverview, settings),
                CanViewDomains = helper.IsPermitted(PermissionObjectTypes.ViewRepositoryBusinessProcessMonitorsOverview, settings),
                CanModifyDomains = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryBusinessProcessMonitorsOverview, settings),
                UseContracts = useContracts,
                UseBpm = helper.IsPartActive(GallerelFeatures.BPM),
                CanViewIntegrations = helper.IsPermitted(PermissionObjectTypes.ViewRepositoryIntegrationsOverview, settings),
                CanViewContracts = useContracts && helper.IsPermitted(PermissionObjectTypes.ViewRepositoryContractsOverview, settings),
                CanModifyContracts = useContracts && helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryContractsOverview, settings),
                CanViewMessageTypes = helper.IsPermitted(PermissionObjectTypes.ViewRepositoryMessageTypesOverview, settings),
                CanViewEndPoints = helper.IsPermitted(PermissionObjectTypes.ViewRepositoryEndPointsOverview, settings),
                CanViewLandscape = helper.IsPermittedViewLandscape(settings),
                CanViewMonitoring = canViewMonitoring,
                CanExecuteMonitoringActions = canViewMonitoring && helper.IsPermitted(PermissionObjectTypes.ExecuteMonitoringActions, settings),
                UseMapify = helper.IsPartActive(GallerelFeatures.Mapify)
            };
        }

        /// <summary>
        /// Renders the C4 permissions as a JavaScript object literal.
        /// </summary>
        public static HtmlString C4PermissionsJson(this IHtmlHelper helper, C4PermissionsPart permissions)
        {
            // Flag writes lowercase JavaScript booleans, because bool.ToString would give True and
            // False, which are not valid JavaScript.
            string Flag(bool value) => value ? "true" : "false";

            // Keys are unquoted identifiers, so the result is a JavaScript object literal for
            // inline script rather than strict JSON, for example { canViewSystems: true,
            // canModifySystems: false, ... }.
            var flags = new List<string>
            {
                "canViewSystems: " + Flag(permissions.CanViewSystems),
                "canModifySystems: " + Flag(permissions.CanModifySystems),
                "canViewServices: " + Flag(permissions.CanViewServices),
                "canModifyServices: " + Flag(permissions.CanModifyServices),
                "canViewDomains: " + Flag(permissions.CanViewDomains),
                "canModifyDomains: " + Flag(permissions.CanModifyDomains),
                "useContracts: " + Flag(permissions.UseContracts),
                "useBpm: " + Flag(permissions.UseBpm),
                "canViewIntegrations: " + Flag(permissions.CanViewIntegrations)
            };

            // Nullable flags are appended only when they hold a value, so an unset flag leaves its
            // key out of the literal entirely instead of writing false; the key order is fixed by
            // the order of these statements.
            if (permissions.CanModifyIntegrations.HasValue)
                flags.Add("canModifyIntegrations: " + Flag(permissions.CanModifyIntegrations.Value));

            flags.Add("canViewContracts: " + Flag(permissions.CanViewContracts));
            flags.Add("canModifyContracts: " + Flag(permissions.CanModifyContracts));
            flags.Add("canViewMessageTypes: " + Flag(permissions.CanViewMessageTypes));

            if (permissions.CanModifyMessageTypes.HasValue)
                flags.Add("canModifyMessageTypes: " + Flag(permissions.CanModifyMessageTypes.Value));

            flags.Add("canViewEndPoints: " + Flag(permissions.CanViewEndPoints));
            flags.Add("canViewLandscape: " + Flag(permissions.CanViewLandscape));
            flags.Add("canViewMonitoring: " + Flag(permissions.CanViewMonitoring));
            flags.Add("canExecuteMonitoringActions: " + Flag(permissions.CanExecuteMonitoringActions));
            flags.Add("useMapify: " + Flag(permissions.UseMapify));

            if (permissions.CanModifyDiagram.HasValue)
                flags.Add("canModifyDiagram: " + Flag(permissions.CanModifyDiagram.Value));

            if (permissions.CanModifyArticles.HasValue)
                flags.Add("canModifyArticles: " + Flag(permissions.CanModifyArticles.Value));

            if (permissions.CanCreateDiagram.HasValue)
                flags.Add("canCreateDiagram: " + Flag(permissions.CanCreateDiagram.Value));

            if (permissions.CanUseDiagramActions.HasValue)
                flags.Add("canUseDiagramActions: " + Flag(permissions.CanUseDiagramActions.Value));

            if (permissions.EnableC4AiAssistance.HasValue)
                flags.Add("enableC4AiAssistance: " + Flag(permissions.EnableC4AiAssistance.Value));

            // Entries are joined with comma and space and wrapped in braces; permissions must not
            // be null because the first list entry already dereferences it.
            return new HtmlString("{ " + string.Join(", ", flags) + " }");
        }

        /// <summary>
        /// Determines whether the current user may view the Integration Landscape.
        /// </summary>
        public static bool IsPermittedViewLandscape(this IHtmlHelper helper, Settings settings)
        {
            // Requires both the Integrations and EndPoints parts and the integrations, services
            // and systems view permissions; the contracts view permission is needed only when
            // contracts are in use. The final clause applies ! to the dynamic ViewBag value, so
            // UseContracts must hold a bool whenever the earlier checks all pass.
            return helper.IsPartActive(IntegrationManagerLight.Integrations)
                && helper.IsPermitted(PermissionObjectTypes.ViewRepositoryIntegrationsOverview, settings)
                && helper.IsPartActive(IntegrationManagerLight.EndPoints)
                && helper.IsPermitted(PermissionObjectTypes.ViewRepositoryServicesOverview, settings)
                && helper.IsPermitted(PermissionObjectTypes.ViewRepositorySystemsOverview, settings)
                && (!helper.ViewBag.UseContracts || helper.IsPermitted(PermissionObjectTypes.ViewRepositoryContractsOverview, settings));
        }

        /// <summary>
        /// Adds the edit or view link, and the landscape links, for a repository item the user has access to.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddIRepositoryItemLinkIfAccess(this IHtmlHelper helper, string controller, RepositoryBaseItemPanelViewModel viewModel, Settings settings)
        {
            string itemType = null;
            int? itemId = null;
            bool isEditPermitted = false;
            // Dispatch below compares the exact runtime type with ==, so an instance of a subclass
            // of Integration, System or the others matches no branch and the method returns empty
            // markup.
            IRepositoryItem repositoryItem = viewModel.RepositoryItem;
            // Collects (url, inner HTML) pairs in display order; an empty url marks a raw HTML
            // fragment that the rendering loop writes verbatim, which
            // GenerateShowIntegrationLandscapeButton uses for its submenu wrapper.
            List<(string url, string linkContents)> landscapeButtons = new List<(string url, string linkContents)>();

            // Integration?
            if (repositoryItem.GetType() == typeof(Integration))
            {
                // Each branch first checks the feature part and the item type's view permission;
                // if either fails, itemType stays null and the method falls through to empty
                // output.
                if (
                    helper.IsPartActive(IntegrationManagerLight.Integrations)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositoryIntegrationsOverview, settings)
                    )
                {
                    itemType = "Integration";
                    itemId = ((Integration)repositoryItem).IntegrationId;
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryIntegrationsOverview, settings);
                    // Integrations get one landscape link to their own landscape page when
                    // IsPermittedViewLandscape passes, so controller "/Repository" and id 7 give
                    // "/Repository/IntegrationLandscape/7".
                    if (helper.IsPermittedViewLandscape(settings))
                        landscapeButtons.Add(($"{controller}/IntegrationLandscape/{itemId}", "<i class=\"far fa-fw fa-map\"></i> Integration Landscape <sup><i class=\"far fa-external-link\"></i></sup>"));
                }
            }
            // System?
            else if (repositoryItem.GetType() == typeof(Libraries.Model.Config.System))
            {
                if (
                    helper.IsPartActive(IntegrationManagerLight.EndPoints)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositorySystemsOverview, settings)
                    )
                {
                    itemType = "System";
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositorySystemsOverview, settings);
                    itemId = ((Libraries.Model.Config.System)repositoryItem).SystemId;

                    // System landscape links need the ViewBag.Integrations list; without it no
                    // landscape entries are added, but the edit or view button is still produced.
                    if (helper.ViewBag.Integrations != null && itemId != null)
                    {
                        landscapeButtons.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, itemId.Value, "system", settings));
                    }
                }
            }
            // Service?
            else if (repositoryItem.GetType() == typeof(Libraries.Model.Config.Service))
            {
                if (
                    helper.IsPartActive(IntegrationManagerLight.EndPoints)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositoryServicesOverview, settings)
                    )
                {
                    itemType = "Service";
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryServicesOverview, settings);
                    itemId = ((Libraries.Model.Config.Service)repositoryItem).ServiceId;

                    // Same ViewBag.Integrations guard as for systems; services are matched against
                    // each integration's list of service ids inside the generator.
                    if (helper.ViewBag.Integrations != null && itemId != null)
                    {
                        landscapeButtons.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, itemId.Value, "service", settings));
                    }
                }
            }
            // Contract?
            else if (repositoryItem.GetType() == typeof(Contract))
            {
                // Contracts use the same gating as in OrderedPermittedAndActiveParts, including
                // the exact-true UseContracts check, and receive no landscape links.
                if (
                    helper.ViewBag.UseContracts is true
                    &&
                    helper.IsPartActive(IntegrationManagerLight.EndPoints)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositoryContractsOverview, settings)
                    )
                {
                    itemType = "Contract";
                    itemId = ((Contract)repositoryItem).ContractId;
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryContractsOverview, settings);
                }
            }
            // MessageType?
            else if (repositoryItem.GetType() == typeof(MessageType))
            {
                if (
                    helper.IsPartActive(IntegrationManagerLight.MessageTypes)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositoryMessageTypesOverview, settings)
                    )
                {
                    itemType = "MessageType";
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryMessageTypesOverview, settings);
                    itemId = ((MessageType)repositoryItem).MessageTypeId;

                    // Message types are matched against a single message type id per integration
                    // rather than a list.
                    if (helper.ViewBag.Integrations != null && itemId != null)
                    {
                        landscapeButtons.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, itemId.Value, "messagetype", settings));
                    }
                }
            }
            // EndPoint?
            else if (repositoryItem.GetType() == typeof(EndPoint))
            {
                if (
                    helper.IsPartActive(IntegrationManagerLight.MessageTypes)
                    &&
                    helper.IsPermitted(PermissionObjectTypes.ViewRepositoryEndPointsOverview, settings)
                    )
                {
                    itemType = "EndPoint";
                    isEditPermitted = helper.IsPermitted(PermissionObjectTypes.ModifyRepositoryEndPointsOverview, settings);
                    itemId = ((EndPoint)repositoryItem).EndPointId;

                    // End points are matched against a single end point id per integration, like
                    // message types.
                    if (helper.ViewBag.Integrations != null && itemId != null)
                    {
                        landscapeButtons.AddRange(GenerateShowIntegrationLandscapeButton(helper, controller, itemId.Value, "endpoint", settings));
                    }
                }
            }

            // Found base type?
            if (itemType != null)
            {
                // General case
                string buttonName = "<i class=\"far fa-fw fa-pen-to-square\"></i> Edit <sup><i class=\"far fa-external-link\"></i></sup>";
                // With controller "/Repository", item type "System" and id 3, the edit url is
                // "/Repository/System/3/edit"; the view fallback below drops the /edit suffix.
                string buttonUrl = $"{controller}/{itemType}/{itemId}/edit";

                // Users lacking the modify permission get the View label and read-only url instead
                // of Edit.
                if (!isEditPermitted)
                {
                    buttonName = "<i class=\"far fa-fw fa-telescope\"></i> View <sup><i class=\"far fa-external-link\"></i></sup>";
                    buttonUrl = $"{controller}/{itemType}/{itemId}";
                }

                // Wrapped panels skip the primary button and keep only landscape entries;
                // inserting at index 0 keeps Edit or View ahead of the landscape links.
                if (!viewModel.IsWrapped)
                {
                    // Use List of button as to provide "General sorting of permission order" as well as simplify code.
                    landscapeButtons.Insert(0, (buttonUrl, buttonName));
                }

                // No buttons to add.
                if (landscapeButtons.Count == 0)
                {
                    // Reached when the panel is wrapped and no landscape entries were produced, so
                    // no empty button group is written.
                    return HtmlString.Empty;
                }

                // String Builder for buttons
                var stringBuilder = new StringBuilder();
                // The builder is empty at this point, so inserting at 0 has the same effect as
                // appending the opening btn-group div.
                stringBuilder.Insert(0, "<div class=\"float-right btn-group btn-group-sm\">");

                // If we have more than one buttons, create a Dropdown menu...
                if (landscapeButtons.Count > 1)
                {
                    // With two or more entries the buttons become items of an Action dropdown; a
                    // single entry renders as a plain small button. The count includes the raw
                    // submenu wrapper entries, so one primary button plus a landscape submenu also
                    // produces the dropdown.
                    stringBuilder.Append("<button class=\"btn btn-primary dropdown-toggle\" data-toggle=\"dropdown\">Action</button><div class=\"dropdown-menu dropdown-menu-right\">");
                }

                foreach ((string, string) tuple in landscapeButtons)
                {
                    buttonUrl = tuple.Item1;
                    buttonName = tuple.Item2;

                    // Insert HTML "as is"
                    if (string.IsNullOrEmpty(buttonUrl))
                    {
                        // Raw fragments, such as the submenu opening and closing markup, are
                        // written unwrapped so that the dropdown items between them nest inside
                        // the submenu.
                        stringBuilder.Append(buttonName);
                    }
                    else if (landscapeButtons.Count > 1)
                    {
                        // Inside a dropdown each link becomes a dropdown-item anchor opening in a
                        // new tab; the url and inner HTML are inserted as built, without further
                        // encoding.
                        stringBuilder.Append($"<a class='dropdown-item' href=\"{buttonUrl}\" target=\"_blank\">{buttonName}</a>");
                    }
                    else
                    {
                        stringBuilder.Append($"<a class='btn btn-sm btn-primary' href=\"{buttonUrl}\" target=\"_blank\">{buttonName}</a>");
                    }
                }

                if (landscapeButtons.Count > 1)
                {
                    // Closes the dropdown-menu div opened above; the following Append closes the
                    // outer btn-group div in both layouts.
                    stringBuilder.Append("</div>");
                }

                stringBuilder.Append("</div>");

                return new HtmlString(stringBuilder.ToString());
            }

            // Unknown item types and items that failed their feature or view checks produce no
            // markup.
            return HtmlString.Empty;
        }

        /// <summary>
        /// Generates the show integration landscape button.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="what">The what.</param>
        /// <returns>System.ValueTuple&lt;System.String, System.String&gt;.</returns>
        private static List<(string url, string linkContents)> GenerateShowIntegrationLandscapeButton(
            IHtmlHelper helper,
            string controller,
            int id,
            string what,
            Settings settings)
        {
            // Builds the landscape entries for one system, service, message type or end point,
            // returning an empty list when the user may not view landscapes or no integration
            // matches.
            List<(string url, string linkContents)> landscapeButtons = new List<(string url, string linkContents)>();

            var number = 0;

            if (helper.IsPermittedViewLandscape(settings))
            {
                // ViewBag.Integrations must enumerate six-item tuples: Item1 is the integration id
                // used in the url, Item2 the display name, Item3 and Item4 the service and system
                // id lists, Item5 and Item6 a single message type and end point id. The foreach
                // casts each element to that tuple type, so an element of another type throws.
                foreach (Tuple<int, string, List<int>, List<int>, int, int> integration in helper.ViewBag.Integrations)
                {
                    // Only the filter for the matching what value can skip an integration; a what
                    // value other than the four lowercase literals skips none, so every
                    // integration would be linked.
                    if (what == "service")
                    {
                        if (!integration.Item3.Any(s => s == id))
                            continue;
                    }

                    if (what == "system")
                    {
                        if (!integration.Item4.Any(s => s == id))
                            continue;
                    }

                    if (what == "messagetype")
                    {
                        if (integration.Item5 != id)
                            continue;
                    }

                    if (what == "endpoint")
                    {
                        if (integration.Item6 != id)
                            continue;
                    }

                    // The url carries a search filter, for example
                    // ".../IntegrationLandscape/12?search=system:3"; the integration name is
                    // HTML-encoded before it is placed in the link text.
                    landscapeButtons.Add(($"{controller}/IntegrationLandscape/{integration.Item1}?search={what}:{id}", "<i class=\"far fa-fw fa-map\"></i> " + System.Web.HttpUtility.HtmlEncode(integration.Item2) + " <sup><i class=\"far fa-external-link\"></i></sup>"));
                    number++;
                }
            }

            // Two or more matches are grouped into a Show Landscape submenu by raw fragments with
            // empty urls at both ends; a single match stays a flat entry, and no match leaves the
            // list empty.
            if (number > 1)
            {
                landscapeButtons.Insert(0, (string.Empty, "<a class='dropdown-item dropdown-item-link dropdown-toggle dropdown-toggle-submenu' data-toggle='dropdown'><i class=\"far fa-fw fa-map\"></i> Show Landscape <i class='fas fa-xs fa-chevron-right'></i></a><div class='dropdown-menu dropdown-submenu'>"));
                landscapeButtons.Add((string.Empty, "</div>"));
            }

            return landscapeButtons;
        }

        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="url">The URL.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddLink(this IHtmlHelper helper, string url, string name)
        {
            // Public wrapper over the private AddLink; the name is HTML-encoded there and the url
            // is placed in the href as given.
            return AddLink(url, name);
        }

        /// <summary>
        /// Adds the external link.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="url">The URL.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddExternalLink(this IHtmlHelper helper, string url, string name)
        {
            // Public wrapper over the private AddExternalLink, which opens the link in a new tab
            // and marks it with a superscript icon.
            return AddExternalLink(url, name);
        }

        /// <summary>
        /// Adds the external link JSON identifier.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="url">The URL.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddExternalLinkJsonId(this IHtmlHelper helper, string url, string id, string name)
        {
            // Joins url and id with a slash, so "/Admin/Resource" and "5" give
            // "/Admin/Resource/5", before the name is encoded by the private overload.
            return AddExternalLink(url + "/" + id, name);
        }

        /// <summary>
        /// Generates the info text shown when a Global Search Field Expression has changed.
        /// </summary>
        public static HtmlString ReindexGlobalExpressionsInfo(this IHtmlHelper helper, string messageTypesUrl)
        {
            // Builds one fixed explanatory paragraph and splices in an external link to the
            // Message Types page; a null url becomes an empty href rather than throwing.
            var stringBuilder = "<strong>One or more Expression is Global.</strong> Global Search Field Expressions are not reindexed. A global expression applies to every Message Type, reindexing every message type is not recommended. The Expression will be applied to new Log Events as they are logged. To apply it to the existing Log Events of a specific ";
            stringBuilder += $"Message Type, reindex that Message Type manually from the {AddExternalLink(messageTypesUrl ?? string.Empty, "Message Types")} page.";
            return new HtmlString(stringBuilder);
        }

        /// <summary>
        /// Adds the link JSON identifier.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="url">The URL.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddLinkJsonId(this IHtmlHelper helper, string url, string id, string name)
        {
            // Same slash joining as AddExternalLinkJsonId, but the link opens in the same tab
            // through the private AddLink.
            return AddLink(url + "/" + id, name);
        }

        /// <summary>
        /// Adds the external link.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        private static HtmlString AddExternalLink(string url, string name)
        {
            // The url goes into a single-quoted href and only the name is HTML-encoded; the
            // superscript external-link icon marks that the link opens in a new tab.
            return new HtmlString($"<a href='{url}' target='_blank'>{HttpUtility.HtmlEncode(name)} <sup><i class='far fa-external-link'></i></sup></a>");
        }

        /// <summary>
        /// Adds the external link button.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>HtmlString.</returns>
        private static HtmlString AddExternalLinkButton(string url)
        {
            // Icon-only button with no text, floated right; the url is concatenated into a
            // single-quoted href.
            return new HtmlString("<a class='btn btn-xxs btn-light float-right' href='" + url + "' target='_blank'><i class='far fa-external-link'></i></a>");
        }

        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="name">The name.</param>
        /// <returns>HtmlString.</returns>
        private static HtmlString AddLink(string url, string name)
        {
            // Double-quoted href with the name HTML-encoded; this is the shared builder behind
            // AddLink, AddLinkJsonId and AddLinkIfAdmin.
            return new HtmlString($"<a href=\"{url}\">{HttpUtility.HtmlEncode(name)}</a>");
        }

        /// <summary>
        /// Icons used for C4 container types.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<C4ContainerType, string> C4ContainerTypeIcons =
            new System.Collections.Generic.Dictionary<C4ContainerType, string>
            {
                { C4ContainerType.Unset, C4UnsetIcon },
                { C4ContainerType.WebBrowser, "far fa-fw fa-globe" },
                { C4ContainerType.Application, "far fa-fw fa-mobile-screen-button" },
                { C4ContainerType.Api, "far fa-fw fa-plug" },
                { C4ContainerType.Database, "far fa-fw fa-database" },
                { C4ContainerType.FileShare, "far fa-fw fa-layer-group" },
                { C4ContainerType.OperatingSystem, "far fa-fw fa-microchip" },
                { C4ContainerType.Broker, "far fa-fw fa-bolt" },
                { C4ContainerType.MessageQueue, "far fa-fw fa-stream" },
                { C4ContainerType.FileLocation, "far fa-fw fa-folder-open" },
                { C4ContainerType.WindowsService, "far fa-fw fa-window-restore" },
                { C4ContainerType.Job, "far fa-fw fa-list-ol" },
                { C4ContainerType.Logic, "far fa-fw fa-memory" }
            };

        /// <summary>
        /// Icons used for C4 boundary types.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<C4BoundaryType, string> C4BoundaryTypeIcons =
            new System.Collections.Generic.Dictionary<C4BoundaryType, string>
            {
                { C4BoundaryType.Actor, "far fa-fw fa-circle" },
                { C4BoundaryType.System, "far fa-fw fa-square" },
                { C4BoundaryType.Container, "far fa-fw fa-square" },
                { C4BoundaryType.Component, "far fa-fw fa-square" },
                { C4BoundaryType.Deployment, "far fa-fw fa-square" },
                { C4BoundaryType.Domain, "far fa-fw fa-building-lock" }
            };

        /// <summary>
        /// Icons used for C4 node types.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<C4Type, string> C4TypeIcons =
            new System.Collections.Generic.Dictionary<C4Type, string>
            {
                { C4Type.Unset, C4UnsetIcon },
                { C4Type.System, "far fa-fw fa-building" },
                { C4Type.ExternalSystem, "far fa-fw fa-cloud" },
                { C4Type.Person, "far fa-fw fa-user" }
            };

        /// <summary>
        /// Fallback icon class for C4 container and node types with no dedicated mapping.
        /// </summary>
        private const string C4UnsetIcon = "far fa-fw fa-circle-dashed";

        /// <summary>
        /// Casts the raw int to the enum and looks it up; any value without an entry, including
        /// ints outside the declared enum range, falls back to the dashed-circle unset icon.
        /// </summary>
        public static string C4ContainerTypeIconClass(this IHtmlHelper helper, int containerType)
        {
            return C4ContainerTypeIcons.TryGetValue((C4ContainerType)containerType, out string iconClass)
                ? iconClass
                : C4UnsetIcon;
        }

        /// <summary>
        /// Uses Enum.IsDefined, so any declared container type gets its display name even without
        /// an icon entry, while an undefined int gives "None".
        /// </summary>
        public static string C4ContainerTypeLabel(this IHtmlHelper helper, int containerType)
        {
            return System.Enum.IsDefined(typeof(C4ContainerType), containerType)
                ? ((C4ContainerType)containerType).GetDisplayName()
                : "None";
        }

        public static string C4TypeIconClass(this IHtmlHelper helper, int c4Type)
        {
            // Same lookup-with-fallback as the container icon, against the node type dictionary
            // with its four entries.
            return C4TypeIcons.TryGetValue((C4Type)c4Type, out string iconClass)
                ? iconClass
                : C4UnsetIcon;
        }

        public static string C4TypeLabel(this IHtmlHelper helper, int c4Type)
        {
            // This label is gated on the icon dictionary instead of Enum.IsDefined, so only the
            // four mapped node types get a display name and any other value shows "None".
            return C4TypeIcons.ContainsKey((C4Type)c4Type)
                ? ((C4Type)c4Type).GetDisplayName()
                : "None";
        }

        public static string C4BoundaryTypeIconClass(this IHtmlHelper helper, int? boundaryType)
        {
            // A null boundary type returns the unset icon before the cast; an unmapped value after
            // the cast returns it too.
            if (!boundaryType.HasValue)
            {
                return C4UnsetIcon;
            }

            return C4BoundaryTypeIcons.TryGetValue((C4BoundaryType)boundaryType.Value, out string iconClass)
                ? iconClass
                : C4UnsetIcon;
        }

        public static string C4BoundaryTypeLabel(this IHtmlHelper helper, int? boundaryType)
        {
            // Null and undefined boundary values both read "Not set", a different fallback text
            // from the "None" used by the container and node labels.
            return boundaryType.HasValue && System.Enum.IsDefined(typeof(C4BoundaryType), boundaryType.Value)
                ? ((C4BoundaryType)boundaryType.Value).GetDisplayName()
                : "Not set";
        }


        /// <summary>
        /// Adds the direction icon.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="directionId">The direction identifier.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddDirectionIcon(this IHtmlHelper helper, int directionId, bool isPrintMode = false)
        {
            // The int-to-enum cast cannot throw, so the try/catch covers the print-mode and icon
            // paths and turns any exception into empty output.
            try
            {
                var direction = (Direction)directionId;
                if (isPrintMode == true)
                {
                    // Print mode writes the enum member name as plain text; Enum.GetName returns
                    // null for an undefined id, which renders as nothing.
                    var printText = Enum.GetName(typeof(Direction), directionId);
                    return new HtmlString(printText);
                }
                else
                {
                    return helper.AddDirectionIcon(direction);
                }
            }
            catch
            {
                return HtmlString.Empty;
            }
        }

        /// <summary>
        /// Adds the direction icon.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>HtmlString.</returns>
        public static HtmlString AddDirectionIcon(this IHtmlHelper helper, Direction direction)
        {
            // Wraps the placeholder markup from GetDirectionIcon; the actual icon is produced in
            // the browser, not on the server.
            return new HtmlString(GetDirectionIcon(direction));
        }

        internal static string GetDirectionIcon(Direction direction)
        {
            // Emits a placeholder whose ng-bind-html asks the client-side directionHelper.getIcon
            // for the markup, passing the numeric direction and fixed null, null, true arguments.
            return $"<div class=\"d-inline\" ng-bind-html=\"directionHelper.getIcon({(int)direction},null,null,true)\"></div>";
        }

        public static HtmlString PreloadAsset(this IHtmlHelper htmlHelper, System.Web.IHtmlString bundleUrl)
        {
            // Takes the bundle url from the System.Web IHtmlString and derives the preload as
            // value from its extension; an unrecognized extension makes GetAssetPreloadType throw,
            // which stops rendering of the view.
            return new HtmlString($"<link rel=\"preload\" href=\"{bundleUrl.ToString()}\" as=\"{GetAssetPreloadType(bundleUrl.ToString())}\" />");
        }

        private static string GetAssetPreloadType(string assetFileName)
        {
            // Strips any query string before looking at the extension, so "site.css?v=2" becomes
            // "site.css", whose extension ".css" maps to style.
            if (assetFileName.Contains("?"))
                assetFileName = assetFileName.Substring(0, assetFileName.IndexOf('?'));

            // The extension is the text from the last dot onward, including the dot.
            var assetType = assetFileName.Substring(assetFileName.LastIndexOf('.'));

            switch (assetType)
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
                    // Any other extension throws, with the extension and the file name in the
                    // message.
                    throw new Exception($"Can't find asset type of \"{assetType}\" for {assetFileName} !");
            }
        }

        /// <summary>
        /// Passes through "all", "screen" and "print"; any other media value, including null, maps
        /// to "all".
        /// </summary>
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
        /// Outside the Admin controller the add url is built by hand from the controller url
        /// returned by Action with an empty action name, followed by "/{repoItem}/add"; for Admin,
        /// repoItem becomes the action with an empty id route value.
        /// </summary>
        public static string GetUrl(this IHtmlHelper helper, IUrlHelper IUrlHelper, string controller, string repoItem)
        {
            if (!InAdminModeNavigation(helper, controller))
            {
                return IUrlHelper.Action("", controller) + "/" + repoItem + "/add";
            }

            return IUrlHelper.Action(repoItem, controller, new { id = "" });
        }

        /// <summary>
        /// Same branching as GetUrl but with an "/edit" suffix; in the Admin case both methods
        /// return the same action url.
        /// </summary>
        public static string GetEditUrl(this IHtmlHelper helper, IUrlHelper IUrlHelper, string controller, string repoItem)
        {
            if (!InAdminModeNavigation(helper, controller))
            {
                return IUrlHelper.Action("", controller) + "/" + repoItem + "/edit";
            }

            return IUrlHelper.Action(repoItem, controller, new { id = "" });
        }

        public static bool InAdminModeNavigation(this IHtmlHelper helper, string controller)
        {
            // Compares controller with "Admin" through Strings.Compare with true as its third
            // argument; this decides which url shape GetUrl and GetEditUrl build.
            return Strings.Compare(controller, "Admin", true);
        }

        public static bool IsCheckboxVisible(this IHtmlHelper helper, Libraries.Model.Config.LogView logView, bool isPrintMode)
        {
            // The checkbox is hidden in print mode; otherwise it shows when the log view grants
            // either the archive or the delete permission.
            if (isPrintMode == false && (
                logView.IsPermitted(PermissionObjectTypes.ArchiveMessageViews)
                || logView.IsPermitted(PermissionObjectTypes.DeleteMessageViews)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null or empty html is returned unchanged without calling MarkdownConverter; the Ndf, Nda
        /// and Ndx resolvers below use the same guard.
        /// </summary>
        public static string ResolveNdiTokens(string html, string pathBase = "")
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return MarkdownConverter.ResolveNdiTokens(html, pathBase);
        }

        public static string ResolveNdfTokens(string html, string pathBase = "")
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return MarkdownConverter.ResolveNdfTokens(html, pathBase);
        }
        public static string ResolveNdaTokens(string html, string pathBase = "")
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return MarkdownConverter.ResolveNdaTokens(html, pathBase);
        }
        public static string ResolveNdxTokens(string html, string pathBase = "")
        {
            if (string.IsNullOrEmpty(html))
                return html;
            return MarkdownConverter.ResolveNdxTokens(html, pathBase);
        }

        public static HtmlString ArticleContent(this Libraries.Model.Config.Article article, string pathBase = "", string currentHost = "", Gallerel.Libraries.Core.DocumentMacroContext documentMacroContext = null)
        {
            // Starts from the context built from the article itself; a supplied
            // documentMacroContext then overrides it field by field.
            var macroContext = DocumentMacroRegistry.CreateArticleMacroContext(article);
            if (documentMacroContext != null)
            {
                // Created, updated and tags keep the article's own values when the override is
                // null or blank, while every field copied after them is taken from the override
                // even when it is null.
                macroContext.ArticleCreated = documentMacroContext.ArticleCreated ?? macroContext.ArticleCreated;
                macroContext.ArticleUpdated = documentMacroContext.ArticleUpdated ?? macroContext.ArticleUpdated;
                // ArticleUrl is copied even when empty; the blank check below then rebuilds it
                // from the article, so an empty override does not leave the url empty.
                macroContext.ArticleUrl = documentMacroContext.ArticleUrl;
                macroContext.ArticleTags = string.IsNullOrWhiteSpace(documentMacroContext.ArticleTags) ? macroContext.ArticleTags : documentMacroContext.ArticleTags;
                macroContext.CustomerName = documentMacroContext.CustomerName;
                macroContext.EnvironmentName = documentMacroContext.EnvironmentName;
                macroContext.ProductVersion = documentMacroContext.ProductVersion;
                macroContext.NodeName = documentMacroContext.NodeName;
                macroContext.NodeType = documentMacroContext.NodeType;
                macroContext.NodeTechnology = documentMacroContext.NodeTechnology;
                macroContext.NodeComponentType = documentMacroContext.NodeComponentType;
                macroContext.NodeIconHtml = documentMacroContext.NodeIconHtml;
                macroContext.CurrentUserName = documentMacroContext.CurrentUserName;
                macroContext.ResourceName = documentMacroContext.ResourceName;
                macroContext.ResourceType = documentMacroContext.ResourceType;
                macroContext.ResourceEnvironment = documentMacroContext.ResourceEnvironment;
                macroContext.ResourceCategory = documentMacroContext.ResourceCategory;
                macroContext.ResourceApplication = documentMacroContext.ResourceApplication;
                macroContext.ResourceDescription = documentMacroContext.ResourceDescription;
                macroContext.ResourceCreated = documentMacroContext.ResourceCreated;
                macroContext.ResourceUpdated = documentMacroContext.ResourceUpdated;
                macroContext.ResourceAgentName = documentMacroContext.ResourceAgentName;
                macroContext.ResourceLogText = documentMacroContext.ResourceLogText;
                macroContext.ResourceState = documentMacroContext.ResourceState;
            }
            if (string.IsNullOrWhiteSpace(macroContext.ArticleUrl))
            {
                macroContext.ArticleUrl = BuildArticleUrl(article, pathBase);
            }
            // HTML articles pass through the four token resolvers in the fixed order Ndi, Ndf,
            // Nda, Ndx, each receiving the previous result, and then through the document macros.
            if (article.Content != null && article.ContentType == Libraries.Model.Config.ArticleContentType.Html)
            {
                var resolved = ResolveNdiTokens(article.Content, pathBase);
                resolved = ResolveNdfTokens(resolved, pathBase);
                resolved = ResolveNdaTokens(resolved, pathBase);
                resolved = ResolveNdxTokens(resolved, pathBase);
                // Macros resolve after the tokens, and the script-tag replacement then runs over
                // the fully resolved text, so script tags coming from the stored content, tokens
                // or macros are all escaped; the comparison ignores case, so <SCRIPT also matches.
                resolved = MarkdownConverter.ResolveDocumentMacros(resolved, macroContext);
                // Neutralize script tags
                resolved = resolved.Replace("<script", "&lt;script", StringComparison.OrdinalIgnoreCase).Replace("</script>", "&lt;/script&gt;", StringComparison.OrdinalIgnoreCase).Replace("</script", "&lt;/script", StringComparison.OrdinalIgnoreCase);
                return new HtmlString(resolved);
            }
            // Markdown articles are handed whole to MarkdownConverter.Convert with the macro
            // context and current host; this method applies no token resolution or script
            // replacement of its own on that path.
            if (article.Content != null && article.ContentType == Libraries.Model.Config.ArticleContentType.Md)
                return new HtmlString(MarkdownConverter.Convert(article.Content, false, pathBase, currentHost, macroContext));
            // Null content or any other content type renders the literal N/A.
            return new HtmlString("N/A");
        }

        private static string BuildArticleUrl(Libraries.Model.Config.Article article, string pathBase)
        {
            // A null article or an id of zero or below gives an empty url, which is then stored in
            // the macro context.
            if (article == null || article.ArticleId <= 0)
            {
                return string.Empty;
            }
            var routeName = ArticleDocumentTypeInfo.RouteName(article.DocumentType);
            // Trailing slashes are trimmed from pathBase, so "/app/" with route name R and id 7
            // gives "/app/Repository/R/7"; a blank pathBase gives "/Repository/R/7".
            var normalizedBase = string.IsNullOrWhiteSpace(pathBase) ? string.Empty : pathBase.TrimEnd('/');
            return $"{normalizedBase}/Repository/{routeName}/{article.ArticleId}";
        }

        public static string ResourceStatusCodeJson(this IHtmlHelper helper, List<Libraries.Model.Config.Resource> resources)
        {
            string statusCodes = string.Empty;
            try
            {
                // Serializes one object per resource with enum values as ints; missing expected
                // codes default to 0 for ok and to the Warning, Error and Unavailable codes for
                // the other three, and a null ResourceId becomes 0.
                statusCodes = JsonConvert.SerializeObject(resources.Select(r => new
                {
                    ResourceId = r.ResourceId ?? 0,
                    StatusCode = (int)r.StatusCode,
                    ExpectedStatusCode = (int)r.ExpectedStatusCode,
                    ExpectedOkStatusCode = r.ExpectedOkStatusCode.HasValue ? (int)r.ExpectedOkStatusCode : 0,
                    ExpectedWarningStatusCode = r.ExpectedWarningStatusCode.HasValue ? (int)r.ExpectedWarningStatusCode : (int)ResourceStatusCode.Warning,
                    ExpectedErrorStatusCode = r.ExpectedErrorStatusCode.HasValue ? (int)r.ExpectedErrorStatusCode : (int)ResourceStatusCode.Error,
                    ExpectedUnavailableStatusCode = r.ExpectedUnavailableStatusCode.HasValue ? (int)r.ExpectedUnavailableStatusCode : (int)ResourceStatusCode.Unavailable,
                    r.UsingExpectedState
                }));
            }
            catch
            {
            }

            // Any failure inside the try, including a null list or an exception from
            // serialization, leaves the empty string, so the view receives "" instead of an
            // exception.
            return statusCodes;
        }

        /// <summary>
        /// Requires a non-empty string: the range str[0..1] throws for an empty string and null
        /// throws on access; "messageView" becomes "MessageView".
        /// </summary>
        public static string UpperFirst(string str)
        {
            // Locates the first letter of the string as "the single letter string in the beginning",
            // uppercases and concatenates it with all but the first letter of the original string.
            return str[0..1].ToUpperInvariant() + str[1..];
        }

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
            List<(string title, string url, string icon)> extraButtons = null,
            bool buttonsInlineInsteadOfBelow = false,
            string angularControllerName = null)
        {
            // Defaults are derived from the Angular item name: for angularItem "system" the id is
            // "{{system.SystemId}}", the name "{{system.Name}}" and the controller "System".
            if (string.IsNullOrWhiteSpace(angularId))
            {
                angularId = "{{" + angularItem + "." + UpperFirst(angularItem) + "Id}}";
            }

            if (string.IsNullOrWhiteSpace(angularName))
            {
                angularName = "{{" + angularItem + ".Name}}";
            }

            if (string.IsNullOrWhiteSpace(controllerName))
            {
                controllerName = UpperFirst(angularItem);
            }

            // Log views and monitoring differ from repository items in their link location, href
            // shape and permission rules below.
            var isLog = permission == PermissionObjectTypes.MessageViews;
            var isMonitor = permission == PermissionObjectTypes.ViewMonitoring;

            // An explicit location wins; otherwise Log or Monitor is chosen by permission, and
            // anything else uses the current route's controller, which must be present in
            // RouteData or ToString throws.
            if (location == null)
            {
                if (permission == PermissionObjectTypes.MessageViews)
                {
                    location = "Log";
                }
                else if (permission == PermissionObjectTypes.ViewMonitoring)
                {
                    location = "Monitor";
                }
                else
                {
                    location = helper.ViewContext.RouteData.Values["Controller"].ToString();
                }
            }

            // Exact, case-sensitive comparison with "Admin", unlike IsAdministrationArea, which
            // ignores case.
            var isAdminLocation = string.Equals(location, "Admin");

            // Monitoring links get a status-link class; later steps may append truncation and
            // button classes to this same variable.
            var lookUpComparisonCssClass = permission == PermissionObjectTypes.ViewMonitoring ? "table-monitor-status-link" : "";

            string viewHref;
            // Ordinary repository items point the edit button at
            // Repository/{controller}/{id}/Edit; log, monitor and Admin locations use the Admin
            // controller url instead.
            if (!(isLog || isMonitor || isAdminLocation))
            {
                viewHref = $"{url.Action("", "Repository")}/{angularControllerName ?? controllerName}/{angularId}/Edit";
            }
            else
            {
                viewHref = angularControllerName != null
                    ? $"{url.Action("", "Admin")}/{angularControllerName}/{angularId}"
                    : url.Action(controllerName, "Admin") + "/" + angularId;
            }

            bool adminIsPermitted, permitted;
            // Global settings need an administrator for both the edit button and the name link.
            if (permission == PermissionObjectTypes.ViewGlobalSettings)
            {
                adminIsPermitted = helper.IsAdministrator();
                permitted = adminIsPermitted;
            }
            else if (isLog || isMonitor)
            {
                // Log and monitor split the two: the edit button needs an administrator, while the
                // name link needs the given permission.
                adminIsPermitted = helper.IsAdministrator();
                permitted = helper.IsPermitted(permission, settings);
            }
            else
            {
                // For other items the edit button needs the given permission; the name link also
                // opens for the permission at permission / 10 − 10 with integer division, so 1210
                // also admits 111, or for administrators in the Admin location.
                adminIsPermitted = helper.IsPermitted(permission, settings);
                permitted = adminIsPermitted
                    || helper.IsPermitted((PermissionObjectTypes)((int)permission / 10 - 10), settings)
                    || (isAdminLocation && helper.IsAdministrator());
            }

            var permittedHTML = string.Empty;
            var extraButtonHTML = new List<string>();

            // Button and inline layouts add align-baseline to every extra button and badge so they
            // line up with the name.
            var otherClasses = (button || buttonsInlineInsteadOfBelow) ? "align-baseline" : string.Empty;

            // Global "edit" button, check if name is not "All"
            string viewShowNgExpression = string.Empty;
            // No edit button is added in the Admin location; for log and monitor it is hidden by
            // ng-show while the item's id evaluates to 0.
            if (adminIsPermitted && !isAdminLocation)
            {
                viewShowNgExpression = (isLog || isMonitor) ? "ng-show='" + angularId + " != 0'" : "";
                extraButtonHTML.Add(
                    $"<a {viewShowNgExpression} class='btn btn-xxxs btn-secondary {otherClasses}' title='Edit' href='{viewHref}'><i class='far fa-pen-to-square'></i></a>");
            }

            if (extraButtons != null)
            {
                // Extra button urls may contain %editUrl%, which is replaced by the computed edit
                // href; titles and icons are inserted verbatim into single-quoted attributes.
                foreach (var extraButton in extraButtons)
                {
                    // support the token %editUrl% in the url to be replaced with the edit url of the current item
                    var buttonUrl = extraButton.url.Replace("%editUrl%", viewHref);
                    extraButtonHTML.Add(
                        $"<a class='btn btn-xxxs btn-secondary {otherClasses}' title='{extraButton.title}' href='{buttonUrl}'><i class='{extraButton.icon}'></i></a>");
                }
            }

            // The created and changed badges are Angular bindings formatted in the browser through
            // nCommon; each quadruple brace in the interpolated string produces a double brace in
            // the output.
            if (includeChangedCreated)
            {
                extraButtonHTML.Add(
                    $"<span class=\"badge badge-secondary badge-created {otherClasses}\" title=\"Created: {{{{nCommon.fromOffsetToLocalFormatted({angularItem}.Created)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-plus\"></i> {{{{nCommon.formatDurationHumanized({angularItem}.Created)}}}}</span>\r\n                    </span>");
                extraButtonHTML.Add(
                    $"<span class=\"badge badge-secondary badge-changed {otherClasses}\" title=\"Changed: {{{{nCommon.fromOffsetToLocalFormatted({angularItem}.Changed)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-pen\"></i> {{{{nCommon.formatDurationHumanized({angularItem}.Changed)}}}}</span>\r\n                    </span>");
            }

            // Message views get a crown marker shown only for the view whose LogViewId is 0.
            if (permission == PermissionObjectTypes.MessageViews)
            {
                angularName = "<span ng-show=\"messageView.LogViewId==0\"><i class=\"far fa-fw fa-crown\"></i></span> " +
                              angularName;
            }

            // Resource items send the name link to the ResourceHistoryDetails action under
            // Monitor; the edit href was already built above from the original controller name, so
            // it is unaffected.
            if (controllerName == "Resource")
            {
                location = "Monitor";
                controllerName = "ResourceHistoryDetails";
            }

            var tooltipHtml = string.Empty;
            // The tooltip text is placed in a single-quoted title attribute without encoding.
            if (angularTooltip != null)
            {
                tooltipHtml = "title='" + angularTooltip + "'";
            }

            var noWrapStyle = string.Empty;
            // noWrap truncates the name through text-truncate and gives the extra-buttons
            // container a min-width of 0.
            if (noWrap == true)
            {
                lookUpComparisonCssClass += " text-truncate";
                noWrapStyle = "style=\"min-width:0px;\"";
            }

            var viewCssClasses = alignMiddle ? "align-middle" : "align-baseline";

            // Permitted users get an anchor to {location}/{controller}/{id}; in button mode it
            // carries an eye icon and button classes and drops the alignment class. Users without
            // permission see the name in a span with the same classes.
            if (permitted == true)
            {
                string eyeHTML = string.Empty;
                if (button == true)
                {
                    eyeHTML = "<i class='far fa-fw fa-eye'></i>";
                    lookUpComparisonCssClass += " btn btn-secondary btn-xxxs";
                    viewCssClasses = string.Empty;
                }

                // With angularControllerName set, the link goes to the location root followed by
                // that name and the id instead of to the controller action.
                string href = angularControllerName == null
                    ? url.Action(controllerName, location) + "/" + angularId
                    : $"{url.Action("", location)}/{angularControllerName}/{angularId}";
                permittedHTML = $"<a class='{lookUpComparisonCssClass} {viewCssClasses}' {tooltipHtml} href='{href}'>{eyeHTML} {angularName}</a>";
            }
            else
            {
                permittedHTML = $"<span class='{lookUpComparisonCssClass} {viewCssClasses}' {tooltipHtml}>{angularName}</span>";
            }

            var extraButtonsHtml = string.Join("", extraButtonHTML);

            // Button or inline mode places the extra buttons before the name in one container that
            // already carries the show class.
            if (button || buttonsInlineInsteadOfBelow)
            {
                permittedHTML = $"<div class=\"extra-buttons-container extra-buttons-container-show\" {noWrapStyle}>\r\n                    {extraButtonsHtml} {permittedHTML}\r\n                </div>";
            }
            else
            {
                // Otherwise the buttons follow the name in a container shown through ng-class
                // while ngTable is sorted by Created or Changed; the ng-show compares the item
                // name as a string literal with 'messageView', so only a message view with
                // LogViewId 0 hides it.
                viewShowNgExpression = string.IsNullOrWhiteSpace(angularItem) ? string.Empty : $"ng-show=\"'{angularItem}' != 'messageView' || {angularItem}.LogViewId != 0\"";
                permittedHTML = $"{permittedHTML} <div class=\"extra-buttons-container\" {viewShowNgExpression} {noWrapStyle}\r\n                    ng-class=\"{{'extra-buttons-container-show':{ngTable}.isSortBy('Created') || {ngTable}.isSortBy('Changed')}}\">\r\n                    {extraButtonsHtml}\r\n                </div>";
            }
            return new HtmlString(permittedHTML);
        }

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
            string containerElement = ".item-wordwrap"
            )
        {
            // Same id, name and controller defaults as NameViewEditUrl.
            if (string.IsNullOrWhiteSpace(angularId))
            {
                angularId = "{{" + angularItem + "." + UpperFirst(angularItem) + "Id}}";
            }

            if (string.IsNullOrWhiteSpace(angularName))
            {
                angularName = "{{" + angularItem + ".Name}}";
            }

            if (string.IsNullOrWhiteSpace(controllerName))
            {
                controllerName = UpperFirst(angularItem);
            }

            // displayName falls back to the controller name, and EndPoint and MessageType are then
            // rewritten as readable words for the badge titles.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                displayName = controllerName;
            }

            if (displayName == "EndPoint")
            {
                displayName = "Endpoint";
            }
            else if (displayName == "MessageType")
            {
                displayName = "Message Type";
            }

            // Starts with a Deleted badge that Angular shows when the item's IsDeleted is true;
            // later fragments are appended in display order and joined without separators.
            List<string> strings = new List<string>
            {
                $"""<span class="badge badge-warning" ng-show="{angularItem}.IsDeleted" title="This {displayName} is deleted"><i class="far fa-triangle-exclamation"></i> Deleted</span>"""
            };

            string editButtonHtml = null;
            // The edit permission is derived as permission × 10 + 101, so 12 gives 221;
            // administrators get the edit button regardless.
            if (helper.IsAdministrator() || helper.IsPermitted((PermissionObjectTypes)((int)permission * 10 + 101), settings))
            {
                // Produce the "correct edit url" depending on view...
                var controller = helper.ViewContext.RouteData.Values["Controller"].ToString();
                // Controllers other than Repository and Admin are replaced by Repository for the
                // edit link, and only Repository links get the /Edit suffix.
                if (controller != "Repository" && controller != "Admin")
                {
                    controller = "Repository";
                }

                var editHref = url.Action(controllerName, controller, new { id = "" }) + "/" + angularId;
                if (controller == "Repository")
                {
                    editHref += "/Edit";
                }

                editButtonHtml =
                    "<a class='btn btn-xxxs btn-secondary align-baseline mr-1' title='Edit' href='" +
                    editHref +
                    "'><i class='far fa-pen-to-square'></i></a>";
            }

            // With renaming shown, the renamed text and edit button appear while ArtifactRenaming
            // is non-empty, followed by an opening span that gains a badge class and title when
            // renamed; that span stays open until the closing tag added further down.
            if (showArtifactRenaming)
            {
                strings.Add($"\r\n                    <span ng-show=\"!({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)\">\r\n                        {editButtonHtml ?? string.Empty}\r\n                        {{{{{angularItem}.ArtifactRenaming}}}}\r\n                    </span>\r\n\t\t\t\t\t<span \r\n                        ng-class=\"{{ 'badge badge-secondary' : !({angularItem}.ArtifactRenaming === '' || {angularItem}.ArtifactRenaming === null)}}\" \r\n                        ng-attr-title=\"{{({angularItem}.ArtifactRenaming === '' || {angularItem}.ArtifactRenaming === null)?'':'This {displayName} is artifact renamed'}}\">\r\n\t\t\t\t\t\t<span ng-show=\"!({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)\">\r\n\t\t\t\t\t\t\t<span class=\"fa-layers n-icon-1-5\">\r\n                                <i class=\"far fa-font\" data-fa-transform=\"shrink-6 left-8\"></i>\r\n                                <i class=\"fas fa-arrow-alt-right\" data-fa-transform=\"shrink-8\"></i>\r\n                                <i class=\"far fa-bold\" data-fa-transform=\"shrink-6 right-8\"></i>\r\n                            </span>\r\n\t\t\t\t\t\t</span>");
            }

            if (helper.IsAdministrator() || helper.IsPermitted(permission, settings))
            {
                var itemHref = url.Action(controllerName, "Repository", new { id = "" }) + "/" + angularId;

                // Without the renaming block the edit button is appended bare; otherwise a second
                // copy wrapped in an ng-show appears beside the original name while there is no
                // renamed text. A null editButtonHtml interpolates as empty.
                if (showArtifactRenaming == false && editButtonHtml != null)
                {
                    strings.Add(editButtonHtml);
                }
                else
                {
                    strings.Add(
                        $"""<span ng-show="({angularItem}.ArtifactRenaming == '' || {angularItem}.ArtifactRenaming == null)">{editButtonHtml}</span>""".ToString());
                }

                // The item link goes to Repository/{controller}/{id} without /Edit, and the name
                // is rendered through the valrito-read-more attribute with containerElement passed
                // as valrito-parent.
                strings.Add($"""<a href="{itemHref}"><span valrito-read-more valrito-parent="{containerElement}" valrito-text="{angularName}"></span></a>""".ToString());
            }
            else
            {
                // Without view permission the name is plain text with no link or read-more
                // handling.
                strings.Add($"""<span>{angularName}</span>""");
            }

            // Closes the span opened in the renaming block, so the name and links sit inside it.
            if (showArtifactRenaming)
            {
                strings.Add("</span>");
            }

            if (showDescription)
            {
                // The description is appended through CardDescription using the Angular path
                // item.Description.
                strings.Add(helper.CardDescription(angularItem + ".Description").ToString());
            }

            var returnString = string.Join("", strings);
            return new HtmlString(returnString);
        }

        public static HtmlString CardDescription(this IHtmlHelper helper, string angularDescription)
        {
            // The block renders only while the Angular description expression is truthy; the five
            // braces in the interpolated string produce a double-braced expression for
            // valrito-text.
            return new HtmlString(
                $"\r\n                    <div class=\"d-flex flex-row flex-nowrap\" style=\"gap:4px\" ng-show=\"{angularDescription}\">\r\n                        <span class=\"align-top small text-black-50\" title=\"Description\">\r\n                            <i class=\"far fa-quote-right\"></i>\r\n                        </span>\r\n                        <span valrito-read-more valrito-text=\"{{{{{angularDescription}}}}}\" class=\"small text-black-50\"></span>\r\n                    </div>");
        }

        public static HtmlString CreatedChanged(this IHtmlHelper helper, string what)
        {
            // Same created and changed badges as in NameViewEditUrl, hidden for a message view
            // whose LogViewId is 0.
            return new HtmlString(
                $"<div ng-show=\"'{what}' != 'messageView' || {what}.LogViewId != 0\">\r\n                    <span class=\"badge badge-secondary\" title=\"Created: {{{{nCommon.fromOffsetToLocalFormatted({what}.Created)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-plus\"></i> {{{{nCommon.formatDurationHumanized({what}.Created)}}}}</span>\r\n                    </span>\r\n                    <span class=\"badge badge-secondary\" title=\"Changed: {{{{nCommon.fromOffsetToLocalFormatted({what}.Changed)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-pen\"></i> {{{{nCommon.formatDurationHumanized({what}.Changed)}}}}</span>\r\n                    </span>\r\n                </div>");
        }

        public static HtmlString CreatedChangedSort(this IHtmlHelper helper, string what, string ngTable = "tableParams")
        {
            // Variant inside an extra-buttons container that becomes visible through ng-class only
            // while ngTable is sorted by Created or Changed.
            return new HtmlString(
                $"<div class=\"extra-buttons-container\" ng-show=\"'{what}' != 'messageView' || {what}.LogViewId != 0\"\r\n                   ng-class=\"{{'extra-buttons-container-show':{ngTable}.isSortBy('Created') || {ngTable}.isSortBy('Changed')}}\">\r\n                    <span class=\"badge badge-secondary\" title=\"Created: {{{{nCommon.fromOffsetToLocalFormatted({what}.Created)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-plus\"></i> {{{{nCommon.formatDurationHumanized({what}.Created)}}}}</span>\r\n                    </span>\r\n                    <span class=\"badge badge-secondary\" title=\"Changed: {{{{nCommon.fromOffsetToLocalFormatted({what}.Changed)}}}}\"> <span ng-show=\"false\">...</span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\"><i class=\"far fa-calendar-pen\"></i> {{{{nCommon.formatDurationHumanized({what}.Changed)}}}}</span>\r\n                    </span>\r\n                </div>");
        }

        public static HtmlString CreatedChanged(this IHtmlHelper helper, IConfigCreatedChangedItem repositoryItem)
        {
            // Server-side variant: the titles come from LogDateTime, and the humanized duration is
            // computed by nCommon from the ISO string embedded as a single-quoted argument.
            return new HtmlString($"""
                   <div class="repository-item-other extra-buttons-container">
                                       <span class="badge badge-secondary" title="Created: {repositoryItem.Created.LogDateTime()}">
                                           <i class="far fa-calendar-plus"></i> <span ng-show="false">...</span>
                                           <span class="ng-hide" ng-show="true" ng-bind="nCommon.formatDurationHumanized('{repositoryItem.Created.LogDateTimeISO()}')"></span>
                                       </span>
                                       <span class="badge badge-secondary" title="Changed: {repositoryItem.Changed.LogDateTime()}">
                                           <i class="far fa-calendar-pen"></i> <span ng-show="false">...</span>
                                           <span class="ng-hide" ng-show="true" ng-bind="nCommon.formatDurationHumanized('{repositoryItem.Changed.LogDateTimeISO()}')"></span>
                                       </span>
                                   </div>
                   """);
        }

        /// <summary>
        /// Returns the bitmask of repository list sections the current user is allowed to
        /// view, via <see cref="CustomMetaDataRepositoryTypePermissions.PermittedToView"/>.
        /// </summary>
        public static int PermittedCustomMetaDataRepositoryTypes(this IHtmlHelper helper, Settings settings)
        {
            // Permissions come from settings, the contracts flag from ViewBag, and the BPM and
            // Mapify flags from ActiveParts; the combined flags value is returned as an int.
            List<Gallerel.Libraries.Model.Config.Permission> permissions = settings.UserPermissions;
            bool useContracts = helper.ViewBag.UseContracts is true;
            return (int)CustomMetaDataRepositoryTypePermissions.PermittedToView(
                permissions,
                useContracts,
                helper.IsPartActive(GallerelFeatures.BPM),
                helper.IsPartActive(GallerelFeatures.Mapify));
        }

        /// <summary>
        /// Returns true when the current user has any of the given permissions.
        /// The contracts permission only counts when contracts are in use.
        /// </summary>
        public static bool IsPermittedAny(this IHtmlHelper helper, Settings settings, params Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes[] permissions)
        {
            // Stops at the first granted permission, and an empty list returns false. The
            // contracts test applies ! to the dynamic ViewBag value, so UseContracts must hold a
            // bool whenever that permission is passed.
            return permissions.Any(p =>
            {
                if (p == PermissionObjectTypes.ViewRepositoryContractsOverview && !helper.ViewBag.UseContracts)
                {
                    return false;
                }

                return IsPermitted(helper, p, settings);
            });
        }

        public static HtmlString ActiveTab(this IHtmlHelper helper)
        {
            // Emits a quoted JavaScript string such as 'details-tab' built from ViewBag.ActiveTab,
            // or the bare null; the tab value is formatted into the quotes without escaping.
            if (helper.ViewBag.ActiveTab != null)
            {
                string html = "'{0}-tab'";

                return new HtmlString(string.Format(html, helper.ViewBag.ActiveTab));
            }

            return new HtmlString("null");
        }

        public static string IfTrueAddClass(this IHtmlHelper helper, bool boolean, string cssClass)
        {
            if (boolean == true) return cssClass;

            return string.Empty;
        }

        /// <summary>
        /// Nav if true add class.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <param name="sidebarToggled">if set to <c>true</c> [sidebar toggled].</param>
        /// <param name="controller_action">The controller action.</param>
        /// <param name="values">The values.</param>
        /// <returns>System.String.</returns>
        public static string NavIfTrueAddClass(this IHtmlHelper helper, string cssClass, bool sidebarToggled, string controller_action, params string[] values)
        {
            // A toggled sidebar suppresses the class entirely; otherwise the first value matching
            // controller_action under Strings.Compare returns cssClass.
            if (sidebarToggled == false)
            {
                foreach (var item in values)
                {
                    if (Strings.Compare(controller_action, item, true)) return cssClass;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Nav if true add class.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <param name="controller_action">The controller action.</param>
        /// <param name="values">The values.</param>
        /// <returns>System.String.</returns>
        public static string NavIfTrueAddClass(this IHtmlHelper helper, string cssClass, string controller_action, params string[] values)
        {
            // Same matching as the overload above without the sidebar check; an empty values list
            // gives an empty string.
            foreach (var item in values)
            {
                if (Strings.Compare(controller_action, item, true)) return cssClass;
            }

            return string.Empty;
        }

        /// <summary>
        /// Nav if true add class.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="viewBag">The view bag.</param>
        /// <param name="l">The l.</param>
        /// <param name="s">The s.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <returns>System.String.</returns>
        public static string NavIfTrueAddClass(this IHtmlHelper helper, string viewBag, string l, string s, string cssClass)
        {
            // Returns cssClass when viewBag matches either l or s under Strings.Compare, and an
            // empty string otherwise.
            if (Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true)) return cssClass;

            return string.Empty;
        }

        /// <summary>
        /// Nav if true then add
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="viewBag">The view bag.</param>
        /// <param name="l">The l.</param>
        /// <param name="s">The s.</param>
        /// <param name="cssClass">The CSS class.</param>
        /// <returns>System.String.</returns>
        public static bool NavIfTrueAdd(this IHtmlHelper helper, string viewBag, string l, string s, string cssClass)
        {
            // Boolean form of the overload above; cssClass does not affect the result.
            if (Strings.Compare(viewBag, l, true) || Strings.Compare(viewBag, s, true)) return true;

            return false;
        }

        public static bool MenuActive(this IHtmlHelper helper, string action, params string[] menuNames)
        {
            // Returns at the first name matching action; an empty menuNames array gives false.
            for (int i = 0; i < menuNames.Length; i++)
            {
                if (Strings.Compare(action, menuNames[i], true))
                    return true;
            }

            return false;
        }

        public static string ConcatCssClasses(this IHtmlHelper helper, params string[] classes)
        {
            // Joins with single spaces; null entries become empty strings, so adjacent separators
            // can appear in the result.
            return string.Join(" ", classes);
        }

        public static string AssemblyVersion(this IHtmlHelper helper)
        {
            return AssemblyVersion();
        }

        internal static string AssemblyVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            string versionNo = $"{fileVersionInfo.FileMajorPart}.{fileVersionInfo.FileMinorPart}.{fileVersionInfo.FileBuildPart}.{fileVersionInfo.FilePrivatePart}";
            return versionNo;
        }

        /// <summary>
        /// Looks for "preview" anywhere in the product version, case-insensitively, and returns the
        /// lowercase words false or true as text rather than a bool.
        /// </summary>
        public static string AssemblyIsPreview()
        {
            // To be able to use it on script tag.
            if ((System.Diagnostics.FileVersionInfo.GetVersionInfo(GetExecutingAssembly()).ProductVersion ?? "").ToLower().Contains("preview") == false)
                return "false";
            else
                return "true";
        }

        private static string GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        /// <summary>
        /// Relies on the string form returned by AssemblyIsPreview; for preview builds the age is
        /// measured from the assembly file's last write time in local time.
        /// </summary>
        public static bool DisplayPreviewBanner()
        {
            // Preview? Then display once 6 months have passed since the build date.
            if (AssemblyIsPreview().Contains("false"))
                return false;

            var dateTime = System.IO.File.GetLastWriteTime(GetExecutingAssembly());

            // The banner shows once the write time plus six calendar months is at or before now.
            if (dateTime.AddMonths(6) <= DateTime.Now)
                return true;

            return false;
        }

        /// <summary>
        /// Blank colors emit nothing; otherwise a 4px absolutely positioned strip across the top
        /// uses the color verbatim in the style attribute.
        /// </summary>
        public static HtmlString AddEnvironmentColor(
            this IHtmlHelper helper,
            string environmentColor)
        {
            var html = string.Empty;

            if (!string.IsNullOrWhiteSpace(environmentColor))
            {
                html = $"<div style=\"position:absolute;height:4px;background-color:{environmentColor};top:0;left:0;right:0;\"></div>";
            }

            return new HtmlString(html);
        }

        public static HtmlString ProductInformation(
            this IHtmlHelper helper,
            bool showBranding,
            string displayName,
            string logo,
            bool isHeader)
        {
            // Branding turned off is treated as the OEM edition: the header then emits nothing and
            // the footer shows only the version.
            bool showOEMedition = !showBranding;
            var html = string.Empty;

            if (isHeader == true)
            {
                // With branding the header shows the logo with the display name as alt text and
                // repeats the name beside it on medium and larger screens.
                if (!showOEMedition)
                    html = $"""<div class="navbar-brand p-0 mr-0 rotate"><img src="{logo}" alt="{displayName}"/></div> <span class="navbar-brand navbar-brand-logo d-none d-md-inline">{displayName}</span>""";
            }
            else
            {
                var version = AssemblyVersion();

                html = showOEMedition
                    ? $"""<div title="Version">{version}</div>"""
                    : $"""<div>Powered by <a href="https://gallerel.com/" target="_blank" title="Visit the home of nodes at gallerel.com">GALLEREL</a> <div title="Version">{version}</div></div>""";
            }

            return new HtmlString(html);
        }

        public static string IfPrintTrueOrFalse(this IHtmlHelper helper, bool boolean)
        {
            if (boolean == false)
                return "false";

            return "true";
        }

        /// <summary>
        /// Ifs the permitted.
        /// </summary>
        /// <param name="helper">The helper.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>System.String.</returns>
        public static bool IsPermitted(this IHtmlHelper helper, PermissionObjectTypes objectType, Settings settings)
        {
            // Delegates to Permission.IsPermitted with settings.UserPermissions, so settings must
            // not be null; the helper argument is not consulted.
            List<Permission> userPermissions = settings.UserPermissions;

            var userIsPermitted = Permission.IsPermitted(userPermissions, objectType);

            return userIsPermitted;
        }

        /// <summary>
        /// Returns true when the user is permitted, or is an administrator and is not explicitly denied.
        /// </summary>
        public static bool IsPermittedOrAdministratorUnlessDenied(this IHtmlHelper helper, PermissionObjectTypes objectType, Settings settings)
        {
            // A null settings skips the permission check instead of throwing; an administrator
            // then passes unless the permission tree holds an explicit deny for the object type.
            if (settings != null && helper.IsPermitted(objectType, settings))
                return true;

            if (helper.IsAdministrator())
                return !HasExplicitPermissionDeny(settings?.UserPermissions, objectType);

            return false;
        }

        /// <summary>
        /// Searches the permission tree depth first, including nested Permissions lists, and
        /// returns at the first entry for the object type whose Permitted is false; a null list at
        /// any level counts as no deny.
        /// </summary>
        private static bool HasExplicitPermissionDeny(IEnumerable<Gallerel.Libraries.Model.Config.Permission> permissions, PermissionObjectTypes objectType)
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
        /// Uses Server-Side "caching" to support Mermaid, will collect the user agent and KNOW that it supports/not supports ECMAScript 6.0 (Mermaid is on version 11.2)
        /// </summary>
        public static bool IsSupportingMermaid(this IHtmlHelper helper, HttpContext httpContext, LazyCache.IAppCache cache)
        {
            if (httpContext == null)
                return true; // If the httpContext is not available, we never prevent the Mermaid from executing.

            // The cache key holds the full User-Agent, so each distinct agent string is evaluated
            // by InternalIsSupportingMermaid and later requests with that agent reuse the cached
            // result.
            var cachedKeyName = $"SupportMermaid-{httpContext.Request.Headers["User-Agent"].ToString()}";

            bool isSupported = cache.GetOrAdd(
                    cachedKeyName,
                    () => InternalIsSupportingMermaid(httpContext)
                  );

            return isSupported;
        }

        private static bool InternalIsSupportingMermaid(HttpContext httpContext)
        {
            // First, check the User-Agent, If it is not available or it is not supported, we return false.
            // https://stackoverflow.com/a/66967141 -> Same Regex but with more options, should cover IE6 -> IE11, as well as Mac and Android
            try
            {
                // An empty or absent User-Agent counts as unsupported.
                var userAgent = httpContext.Request.Headers["User-Agent"].ToString();
                if (string.IsNullOrEmpty(userAgent))
                    return false; // No User-Agent is provided.

                // The pattern matches the rv:11.0 ... like Gecko form and the MSIE 9, 10 and 11
                // tokens.
                if (Regex.IsMatch(userAgent, @"rv:11\.0\).*like Gecko|MSIE (?:11|10|9)", RegexOptions.Compiled))
                    return false; // Internet Explorer is not supported for Mermaid.
            }
            catch { } // If parsing fails anyway, fallback to true.

            return true;
        }

        /// <summary>
        /// ViewBag.MermaidAutoStart provided from Controller.
        /// </summary>
        public static string MermaidAutoStart(this IHtmlHelper helper)
        {
            // Only a stored bool false disables auto start; a missing or non-bool value gives
            // "true".
            if (helper.ViewBag.MermaidAutoStart is bool && helper.ViewBag.MermaidAutoStart == false)
                return "false";

            return "true";
        }

        /// <summary>
        /// Hardcoded icons.
        /// </summary>
        private static Dictionary<RepositoryTypes, string> icons = new Dictionary<RepositoryTypes, string>
        {
            { RepositoryTypes.Integrations, "fa-puzzle-piece" },
            { RepositoryTypes.Systems, "fa-cube" },
            { RepositoryTypes.Services, "fa-gear" },
            { RepositoryTypes.Contracts, "fa-handshake" },
            { RepositoryTypes.MessageTypes, "fa-file" },
            { RepositoryTypes.EndPoints, "fa-sign-in-alt" },
            {RepositoryTypes.BusinessProcesses, "fa-arrow-progress"},
            {RepositoryTypes.BusinessProcessMonitors, "fa-users-between-lines"},
            { RepositoryTypes.Maps, "fa-chart-network" },
            { RepositoryTypes.C4Diagrams, "fa-chart-diagram" }
        };

        /// <summary>
        /// Unmapped repository types fall back to the puzzle-piece icon used for integrations.
        /// </summary>
        public static string GetIcon(RepositoryTypes repositoryType)
        {
            if (icons.ContainsKey(repositoryType) == false)
                return "fa-puzzle-piece";

            return icons[repositoryType];
        }

        public static string GetIcon(this IHtmlHelper helper, RepositoryTypes repositoryType)
        {
            return GetIcon(repositoryType);
        }

        /// <summary>
        /// MessageTypes and EndPoints are spelled out as two words, and the raw values 256 and 512
        /// are matched as ints; other types use the enum member name, which is null for an
        /// undefined value.
        /// </summary>
        public static string GetDisplayName(this IHtmlHelper helper, RepositoryTypes repositoryType)
        {
            if (repositoryType == RepositoryTypes.MessageTypes)
            {
                return "Message Types";
            }

            if (repositoryType == RepositoryTypes.EndPoints)
            {
                return "End Points";
            }

            if ((int)repositoryType == 256) //Maps
            {
                return "Maps";
            }

            if ((int)repositoryType == 512) //C4 Diagrams
            {
                return "C4 Diagrams";
            }

            return (System.Enum.GetName(typeof(RepositoryTypes), repositoryType));
        }

        public static string GetVariableName(this IHtmlHelper helper, RepositoryTypes repositoryType)
        {
            // Returns the plain enum member name without the spacing applied by GetDisplayName, so
            // MessageTypes stays "MessageTypes".
            return (System.Enum.GetName(typeof(RepositoryTypes), repositoryType));
        }

        public static string SplitCamelCase(this IHtmlHelper helper, string str)
        {
            // Two passes: the inner one splits before a capital that starts a lowercase run after
            // another non-lowercase character, so "HTMLParser" becomes "HTML Parser"; the outer
            // one splits between a lowercase letter and any non-lowercase character, so "parseXml"
            // becomes "parse Xml" and "item2" becomes "item 2".
            return System.Text.RegularExpressions.Regex.Replace(
                                    System.Text.RegularExpressions.Regex.Replace(
                                        str,
                                        @"(\P{Ll})(\P{Ll}\p{Ll})",
                                        "$1 $2"
                                    ),
                                    @"(\p{Ll})(\P{Ll})",
                                    "$1 $2"
                                );
        }

        public static string ToBase64(this IHtmlHelper helper, string str)
        {
            // Encodes the UTF-8 bytes of the string, so "ab" gives "YWI="; a null string throws in
            // GetBytes.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }
    }
}
