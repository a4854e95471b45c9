/*
 * Renders the breadcrumbs element as a navigation list, either from a crumb list placed in
 * ViewData or by deriving crumbs from the request path. Process picks the source. For paths,
 * SpecialCasesBefore first rewrites the segment array: it drops a leading home, blanks or inserts
 * segments, or appends an empty final segment. Each segment then gets a display name from
 * GetSegmentDisplayName and a URL piece from GetSegmentPath, both falling back to Pluralize. Link
 * URLs grow segment by segment, so each crumb links to the prefix ending at it, and the last crumb
 * is shown as the current page without a link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models.Parts;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http.Extensions;
using Gallerel.Libraries.Common.Generic;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Linq.Expressions;

namespace Gallerel.WebClientCore.Controllers
{
    #region BreadcrumbsTagHelper

    [HtmlTargetElement("breadcrumbs")]
    public class BreadcrumbsTagHelper : TagHelper
    {
        /// <summary>
        /// Filled in by the framework with the current view context; it cannot be set from a markup
        /// attribute.
        /// </summary>
        [ViewContext]
        [HtmlAttributeNotBound]
        public ViewContext ViewContext { get; set; }
        /// <summary>
        /// ViewData key for an explicit trail; it is used only when its value is an IReadOnlyList
        /// of BreadcrumbCrumb with at least one item.
        /// </summary>
        public const string TrailKey = "BreadcrumbTrail";

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            // Without a view context the output is left exactly as received.
            if (ViewContext == null)
            {
                return;
            }

            // Only a stored bool true hides the breadcrumb; a missing or non-bool value counts as
            // shown.
            bool? hide = ViewContext.ViewData["HideBreadcrumb"] as bool?;
            if (hide == true)
            {
                output.SuppressOutput();
                return;
            }

            output.TagName = "nav";
            output.Attributes.Add("aria-label", "breadcrumb");
            output.TagMode = TagMode.StartTagAndEndTag;

            output.Content.AppendHtml("<ol class=\"breadcrumb\">");

            // Leading and trailing slashes are removed, so "/Role/Edit/" becomes "Role/Edit"; a
            // null path or the site root ends in the Dashboard branch below.
            var requestPath = ViewContext.HttpContext.Request.Path.Value?.Trim('/');

            if (ViewContext.ViewData[TrailKey] is IReadOnlyList<BreadcrumbCrumb> trail && trail.Count > 0)
            {
                AppendTrail(output, trail);
            }
            else if (!string.IsNullOrEmpty(requestPath) && requestPath != "Dashboard" && !IsHomePage(requestPath))
            {
                // Inner double slashes give empty segments, which the loop skips unless they come
                // last.
                var path = requestPath.Split('/');
                string link = "/";

                path = SpecialCasesBefore(path);

                for (int i = 0; i < path.Length; i++)
                {
                    string itemName = GetSegmentDisplayName(path, i);

                    if (string.IsNullOrEmpty(itemName))
                    {
                        // Skipped segments also add nothing to the link, so numeric ids never
                        // appear in crumb URLs.
                        if (i != path.Length - 1)
                            continue;

                        // if last segment is empty (e.g. "admin/monitorview") we use controller specifed thext instead
                        itemName = CurrentItemName();
                    }

                    // add segment path
                    string urlPath = GetSegmentPath(path, i);
                    // The link keeps every earlier kept segment. For "Role/Edit/4" the crumbs are
                    // "/Roles/" and "/Roles/Edit/", the id is skipped, and the appended empty
                    // segment becomes the current item.
                    link += urlPath + "/";

                    // if at last item (current page), we display the breadcrumb without a link and by using custom item name if it exists.
                    if (i == path.Length - 1)
                    {
                        AppendCurrent(output, itemName);
                    }
                    else
                    {
                        AppendLink(output, link, itemName);
                    }

                }
            }
            else
            {
                output.Content.AppendHtml("<li class=\"breadcrumb-item active\" aria-current=\"page\">Dashboard</li>");
            }

            output.Content.AppendHtml("</ol>");
        }

        /// <summary>
        /// The last crumb is always rendered as the current page, even if it has a Url; earlier
        /// crumbs without a Url become plain, unlinked items.
        /// </summary>
        private static void AppendTrail(TagHelperOutput output, IReadOnlyList<BreadcrumbCrumb> trail)
        {
            for (int i = 0; i < trail.Count; i++)
            {
                BreadcrumbCrumb crumb = trail[i];

                if (i == trail.Count - 1)
                {
                    AppendCurrent(output, crumb.Text);
                }
                else if (string.IsNullOrEmpty(crumb.Url))
                {
                    output.Content.AppendHtml("<li class=\"breadcrumb-item\">" + AngularSafeHtml.Text(crumb.Text) + "</li>");
                }
                else
                {
                    AppendLink(output, crumb.Url, crumb.Text);
                }
            }
        }

        /// <summary>
        /// Text and URLs pass through AngularSafeHtml before being joined into the raw HTML that
        /// AppendHtml writes.
        /// </summary>
        private static void AppendCurrent(TagHelperOutput output, string text)
        {
            output.Content.AppendHtml(
                "<li class=\"breadcrumb-item active\" aria-current=\"page\">"
                + AngularSafeHtml.Text(text)
                + "</li>");
        }

        private static void AppendLink(TagHelperOutput output, string url, string text)
        {
            output.Content.AppendHtml(
                $"<li class=\"breadcrumb-item\"><a href=\"{AngularSafeHtml.Attribute(url)}\">{AngularSafeHtml.Text(text)}</a></li>");
        }

        /// <summary>
        /// Used for an empty final segment; a blank or whitespace BreadcrumbCurrent value keeps the
        /// "..." default.
        /// </summary>
        private string CurrentItemName()
        {
            // default to "..." as last item
            string name = "...";

            string viewName = ViewContext.ViewData["BreadcrumbCurrent"] as string; 
            if (!string.IsNullOrWhiteSpace(viewName))
                name = viewName;

            return name;
        }

        /// <summary>
        /// Only the exact paths "Home" and "Home/Index" count, and Process gives them the Dashboard
        /// crumb instead of a derived trail.
        /// </summary>
        private static bool IsHomePage(string path)
        {
            return path.Equals("Home", StringComparison.OrdinalIgnoreCase)
                || path.Equals("Home/Index", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Some special cases before.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        private string[] SpecialCasesBefore(string[] segments)
        {
            // get rid of any "home" segment at start, since it takes up too much space in breadcrumb
            if (segments.Length >= 2 && Strings.Compare(segments[0], "home", true))
            {
                // This returns at once, so "Home/About" becomes just ["About"] and none of the
                // later cases apply.
                return segments[1..];
            }

            // The url parts that are regular add/update/edit and need extra "" part.
            var addExtraCases = new Dictionary<string, bool>()
            {
                { "searchfield", true },
                { "logagent", true },
                { "activedirectorygroup", true },
                { "externalinstance", true },
                { "usernotification", true },
                { "monitoragent", true },
                { "role", true},
                { "user", true},
                { "displayfieldconfiguration", true},
                { "stylesheet", true},
                { "timeintervalconfiguration", true},
                { "timeinterval", true},
                { "policy", true},
                { "alarmplugin", true},

                // Admin make it a bit trickier
                { "admin/monitorview", true},
                { "admin/logview", true},
                { "admin/integration", true},
                { "admin/system", true},
                { "admin/service", true},
                { "admin/contract", true},
                { "admin/messagetype", true},
                { "admin/endpoint", true},
                { "admin/article", true},
                { "admin/customfield", true},
                { "admin/custommetadata", true},
                { "admin/bpm", true},
                { "admin/domain", true},
                { "admin/map", true},
            };

            // Segments never contain a slash, so only the single-word keys can match here; the
            // "admin/..." keys are reached only through the first-two-segments lookup below.
            if (segments.Any(s => addExtraCases.ContainsKey(s.ToLower())))
            {
                // add any extra rows
                void AddRow()
                {
                    // Array.Resize points segments at a larger copy; the appended empty entry
                    // becomes the last segment, so the page name comes from CurrentItemName.
                    Array.Resize(ref segments, segments.Length + 1);
                    segments[segments.Length - 1] = "";
                }
                AddRow();
            }
            else
            {
                if (segments.Length >= 2)
                {
                    // Builds the combined key from the first two segments, e.g.
                    // "Admin/Integration", which is lowercased for the lookups below.
                    string first = segments[0] + "/" + segments[1];

                    var specialCasesPairsThatCountAsOne = new Dictionary<string, string>()
                    {
                        { "admin/aisettings", "SystemParameters" },
                    };

                    // insert the replacement segment after the first item
                    if (specialCasesPairsThatCountAsOne.TryGetValue(first.ToLower(), out string sub1))
                    {
                        // Inserts the replacement between the first two segments.
                        // "Admin/AISettings" becomes ["Admin", "SystemParameters", "AISettings"],
                        // shown as Administration, System Parameters, AI Settings, with the middle
                        // crumb linking to "/Admin/SystemParameters/".
                        List<string> s = new();
                        s.Add(segments[0]);
                        s.Add(sub1);
                        s.AddRange(segments[1..]);
                        return s.ToArray();
                    }
                    // some specific cases
                    // monitorview and logview is a special case since they are not real next level controllers
                    else if (Strings.Compare(first, "monitor/monitorview", true) || Strings.Compare(first, "log/logview", true))
                    {
                        // The blanked segment is skipped when it is not last.
                        // "Monitor/MonitorView/3" shows only Monitor and then the current item
                        // from CurrentItemName.
                        segments[1] = ""; // remove second segment
                    }
                    else if (addExtraCases.ContainsKey(first.ToLower()))
                    {
                        // add extra row
                        void AddRow()
                        {
                            // "Admin/Integration/12" becomes ["Admin", "Integration", "12", ""],
                            // which renders as Administration, Integrations and the current item.
                            Array.Resize(ref segments, segments.Length + 1);
                            segments[segments.Length - 1] = "";
                        }
                        AddRow();
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Get a display name for a segment. Empty for empty or numeric segments.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        private string GetSegmentDisplayName(string[] segments, int i)
        {
            // The caller only passes indexes within the array, so i - 1 below is read only when i
            // is above zero.
            string pathSegment = segments[i];

            // Returning empty here is what makes Process skip numeric ids and blank segments.
            if (string.IsNullOrEmpty(pathSegment) || int.TryParse(pathSegment, out int _))
            {
                // Skip any numbers
                return "";
            }

            var displayPairsThatCountAsOne = new Dictionary<string, string>()
            {
                { "admin", "Administration" },
                { "repository", "Repository" },
                { "custommetadata", "Custom Metadatas" },
                { "custommetadatas", "Custom Metadatas" },
                { "edit", "Edit" },
                { "add", "Add" },
                { "log", "Log" },
                { "monitor", "Monitor" },
                { "category", "Categories" },
                { "activedirectorygroup", "Windows AD Groups" },
                { "activedirectorygroups", "Windows AD Groups" },
                { "overview", "Overview" },
                { "port", "Import/Export" },
                { "monitoragent", "Monitoring Agents" },
                { "monitoragents", "Monitoring Agents" },
                { "integrationlandscape", "Integrations" },
                { "policy", "Policies" },
                { "logdatabasesupdateguide", "Log Databases Update Guide" },
                { "managelicense", "Manage License" },
                { "aisettings", "AI Settings" },
                { "about", "About" },
                { "error", "Error" },
                { "loggedout", "Logged Out" },
                { "plugincontent", "Plugin Content" },
            };

            // Keys are lowercase, so the match ignores case; the table also fixes plurals that
            // Pluralize would get wrong, such as "policy" becoming "Policies".
            if (displayPairsThatCountAsOne.ContainsKey(pathSegment.ToLower()))
            {
                return displayPairsThatCountAsOne[pathSegment.ToLower()];
            }

            // use segment instead
            if (i > 0 && Strings.Compare(segments[i - 1], "SystemParameter", true)) { return pathSegment; }

            // Reached only with a non-empty segment, which Pluralize needs because it reads the
            // first character when spacing is on.
            return Pluralize(pathSegment, true);
        }

        /// <summary>
        /// Builds the URL piece rather than the label: it has no spaces, and "port" maps to "Port"
        /// here but to "Import/Export" as a label.
        /// </summary>
        private string GetSegmentPath(string[] segments, int i)
        {
            string pathSegment = segments[i];

            var pairsThatCountAsOne = new Dictionary<string, string>()
            {
                { "admin", "Admin" },
                { "repository", "Repository" },
                { "edit", "Edit" },
                { "add", "Add" },
                { "log", "Log" },
                { "monitor", "Monitor" },
                { "category", "Categories" },
                { "overview", "Overview" },
                { "port", "Port" },
                { "integrationlandscape", "Integrations" },
                { "policy", "Policies" },
            };

            if (pairsThatCountAsOne.ContainsKey(pathSegment.ToLower()))
            {
                return pairsThatCountAsOne[pathSegment.ToLower()];
            }

            // use segment instead
            if (i > 0 && Strings.Compare(segments[i - 1], "SystemParameter", true)) { return pathSegment; }

            // Without spacing, "searchfield" becomes "searchfields", and an empty final segment
            // becomes "s", which only affects the link of the unlinked current item.
            return Pluralize(pathSegment, false);
        }

        /// <summary>
        /// With spacing on, the first letter is upper-cased and a space goes before each capital
        /// that sits between two lowercase letters, so "DisplayFieldConfiguration" becomes "Display
        /// Field Configurations".
        /// </summary>
        private string Pluralize(string segment, bool spaceBetweenUppercase)
        {
            if (spaceBetweenUppercase)
            {
                // If PascalCase then add space before each upper letter
                Regex rx = new Regex("([a-z])([A-Z])([a-z])");
                segment = segment.Substring(0, 1).ToUpper() + segment.Substring(1);
                segment = rx.Replace(segment, "$1 $2$3");
            }

            // Simple Pluralize, add "s"
            if (!segment.EndsWith("s"))
            {
                // The test is case-sensitive: a segment ending in uppercase "S" still gets an "s",
                // and one already ending in lowercase "s" is left unchanged.
                segment += "s";
            }

            return segment;
        }
    }
    #endregion
}
