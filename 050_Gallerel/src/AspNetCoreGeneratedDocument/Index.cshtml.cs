/*
 * Renders the administration start page as a Bootstrap card deck of links to admin actions.
 * ExecuteAsync writes the cards top to bottom, and every link's href goes through WriteActionHref.
 * The log, monitor and Mapify cards, some single links and the repository list depend on
 * Html.IsPartActive, the parts permitted by _scopedSettings, two ViewBag flags and the
 * authentication type read from _servicesSettingsModelSnapshot. A running cardIndex is passed to
 * WriteCardBreaks after some cards, so that hidden full-width elements wrap the deck into rows of
 * two on small screens and three on large ones. An empty filler card may close the deck. The
 * injected properties must be set before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Options;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.Libraries.AspNetCore;
    using Gallerel.Libraries.Models.Generic;
    using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Authorization.Policies;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Gallerel.WebClientCore.Helpers;

    /// <summary>
    /// The Identifier metadata ties this class to the view path /Views/Admin/Index.cshtml, which is
    /// how the view engine finds it. CreateNewOnMetadataUpdate makes a hot-reload edit produce a
    /// new type instead of patching this one in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page strictly in document order, so the order of the blocks below is the
        /// visual order of the cards. Each cardIndex increment must stay paired with the
        /// WriteCardBreaks call before it, or the row breaks shift.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
// Set before any output is written, for the shared layout named on the next line, which is
// rendered around this page's output.
ViewBag.Title = "Admin"; 
            Layout = "~/Views/Shared/_Layout.cshtml";

            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-gears\"></i> Administration\r\n        <div class=\"small\">Configure Gallerel</div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div class=\"container-fluid p-0\">\r\n");
            WriteLiteral("    <div class=\"card-deck\">\r\n");

            // The counter starts at 1 and advances only after the Log, Monitor, Metadata,
            // Customize and Settings cards. The Repository, Mapify, Access and Tools cards leave
            // it unchanged, so its value is not the number of cards written.
            int cardIndex = 1;

            // The Log card appears only when the Log part is active. Afterwards the counter
            // advances without writing any break, for example from 1 to 2.
            if (Html.IsPartActive(IntegrationManagerLight.Log))
            {
                WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Log Management</h5>\r\n                        <span class=\"small\">Manage the log features</span>\r\n                    </div>\r\n                    <div>\r\n                        <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-magnifying-glass text-black-20\"></i></span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\">\r\n                            <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                                <i class=\"fas fa-circle\" data-fa-mask=\"far fa-magnifying-glass\" data-fa-transform=\"shrink-4 right-5 up-3\"></i>\r\n                                <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 up-3\"></i>\r\n                            </span>\r\n                        </span>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("LogViews", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-magnifying-glass\"></i> Log Views\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("SearchFields", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-magnifying-glass-location\"></i> Search Fields\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("LogAgents", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-box-archive\"></i> Log Agents\r\n                            </a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
                cardIndex++;
            }
            WriteLiteral("\r\n");

            // Breaks are written with the value held before the increment. With Log active,
            // cardIndex is 2 here: 2 % 3 is not 0 and 2 % 2 is 0, so only the small-screen break
            // is written. With Log inactive it is 1 and no break is written.
            if (Html.IsPartActive(IntegrationManagerLight.Monitor))
            {
                WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Monitor Management</h5>\r\n                        <span class=\"small\">Manage the monitor features</span>\r\n                    </div>\r\n                    <div>\r\n                        <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-display text-black-20\"></i></span>\r\n                        <span class=\"ng-hide\" ng-show=\"true\">\r\n                            <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                                <i class=\"fas fa-circle\" data-fa-mask=\"far fa-display\" data-fa-transform=\"shrink-4 right-5 down-3\"></i>\r\n                                <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 down-3\"></i>\r\n                            </span>\r\n                        </span>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("MonitorViews", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-display\"></i> Monitor Views\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("MonitorAgents", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-monitor-waveform\"></i> Monitoring Agents\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("Resources", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-lightbulb-on\"></i> Resources\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("Categories", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-folder\"></i> Categories\r\n                            </a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("Applications", "Admin");
                WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-box-open\"></i> Applications\r\n                            </a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
                WriteCardBreaks(cardIndex);
                cardIndex++;
            }

            // The Repository card is always written. Its list items come from the loop below, so
            // the list can be empty.
            WriteLiteral("        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Repository Management</h5>\r\n                    <span class=\"small\">Manage the repository for Gallerel</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-sitemap text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n");
            // Links appear in the order the sequence yields them, one list item per remaining
            // repository type.
            foreach (RepositoryTypes repositoryType in Html.OrderedPermittedAndActiveParts(_scopedSettings.Settings))
            {
                // CustomField is left out here. The CustomFields action is linked only from the
                // Metadata list further down, where ViewBag.DisableCustomFields controls it.
                if (repositoryType != RepositoryTypes.CustomField)
                {
                    // Enum.GetName returns null for a value that is not a named member of
                    // RepositoryTypes, so such a value produces no list item at all.
                    string typeName = Enum.GetName(typeof(RepositoryTypes), repositoryType);
                    if (typeName != null)
                    {
                        WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                        // The action name is the member name with "s" appended; for example, a
                        // member named Foo links to the Admin action Foos.
                        WriteActionHref(typeName + "s", "Admin");
                        WriteLiteral("><i");
                        // The class attribute is built from three parts, matching the count
                        // argument of 3: two literal parts, "far" and "fa-fw", then the icon from
                        // Html.GetIcon.
                        BeginWriteAttribute("class", " class=\"", 0, "\"", 0, 3);
                        WriteAttributeValue("", 0, "far", 0, 3, true);
                        WriteAttributeValue(" ", 0, "fa-fw", 0, 6, true);
                        // The last argument, false, marks this value as non-literal, so Razor
                        // HTML-encodes it before writing it into the attribute.
                        WriteAttributeValue(" ", 0, Html.GetIcon(repositoryType), 0, 0, false);
                        EndWriteAttribute();
                        WriteLiteral("></i> ");
                        // Write passes IHtmlContent through unchanged and HTML-encodes any other
                        // value, such as a plain string.
                        Write(Html.GetDisplayName(repositoryType));
                        WriteLiteral("</a>\r\n                        </li>\r\n");
                    }
                }
            }
            WriteLiteral("                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");

            // The Mapify card depends only on the Mapify feature being active. It writes no breaks
            // and does not change cardIndex.
            if (Html.IsPartActive(GallerelFeatures.Mapify))
            {
                // The header is a single static icon, so unlike the Log and Monitor cards there is
                // no ng-hide/ng-show pair to swap.
                WriteLiteral("            <div class=\"card bg-light mb-4\">\r\n                <div class=\"card-header d-flex align-items-center\">\r\n                    <div class=\"mr-auto break-word\">\r\n                        <h5 class=\"card-title\">Mapify</h5>\r\n                        <span class=\"small\">Manage architecture diagrams and C4 component types</span>\r\n                    </div>\r\n                    <div>\r\n                        <i class=\"fal fa-fw fa-2x fa-map text-black-20\"></i>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card-body\">\r\n                    <ul class=\"list-group list-group-flush\">\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("C4DiagramSets", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-layer-group\"></i> C4 Diagram Sets</a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("C4Diagrams", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-chart-diagram\"></i> C4 Diagrams</a>\r\n                        </li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("ComponentTypes", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-cubes\"></i> Component Types</a>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </div>\r\n");
            }

            // The Metadata card is always written. Its two sections, Articles and Metadata, are
            // separated by grey small-text items that have no link.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">CMDB Attributes</h5>\r\n                    <span class=\"small\"> Manage the CMDB attributes for repository items</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-users-gear text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n");
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit small text-black-50\">Articles</li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("Articles", "Admin");
            WriteLiteral("><i class=\"fal fa-fw fa-newspaper\"></i> All Articles</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("Snippets", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-block-quote\"></i> Snippets</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("Templates", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-book-blank\"></i> Templates</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("DocumentProfiles", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-book-sparkles\"></i> Document Profiles</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("DocumentationHealth", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-file-medical\"></i> Documentation Health</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 pt-3 bg-inherit small text-black-50\">Metadata</li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("Images", "Admin");
            WriteLiteral("><i class=\"fal fa-fw fa-images\"></i> Images</a>\r\n                    </li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("Files", "Admin");
            WriteLiteral("><i class=\"fal fa-fw fa-folder-open\"></i> Files</a>\r\n                    </li>\r\n");
            // The negation needs a bool in ViewBag. Unlike the == true test further down, it does
            // not turn a missing entry into false.
            if (!ViewBag.DisableCustomFields)
            {
                WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\">\r\n                            <a");
                WriteActionHref("CustomFields", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields</a>\r\n                        </li>\r\n");
            }
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\">\r\n                        <a");
            WriteActionHref("CustomMetaDatas", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</a>\r\n                    </li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
            WriteLiteral("\r\n");
            // Breaks after the Metadata card. With Log and Monitor both active, cardIndex is 3
            // here, so only the large-screen break is written. With neither active it is 1, so
            // none is written.
            WriteCardBreaks(cardIndex);
            cardIndex++;

            // Roles is always listed. The other links in this card depend on the authentication
            // type.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Access Management</h5>\r\n                    <span class=\"small\">Manage who has access to Gallerel</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"fal fa-fw fa-2x fa-users-gear text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("Roles", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-screen-users\"></i> Roles</a></li>\r\n");
            // This is an ordinal, case-sensitive string comparison. Any other value, including
            // null, takes the else branch and shows Policies and Claims instead of Users.
            if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
            {
                WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
                WriteActionHref("Users", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-user\"></i> Users</a></li>\r\n");
                // Comparing with true makes a missing or null ViewBag entry count as false instead
                // of throwing.
                if (ViewBag.UseActiveDirectoryGroups == true)
                {
                    WriteLiteral("                            <li class=\"list-group-item p-1 bg-inherit\"><a");
                    WriteActionHref("ActiveDirectoryGroups", "Admin");
                    WriteLiteral("><i class=\"fab fa-fw fa-windows\"></i> Windows AD Groups</a></li>\r\n");
                }
            }
            else
            {
                WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
                WriteActionHref("Policies", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-file-lock\"></i> Policies</a></li>\r\n                        <li class=\"list-group-item p-1 bg-inherit\"><a");
                WriteActionHref("Claims", "Admin");
                WriteLiteral("><i class=\"far fa-fw fa-paperclip\"></i> Claims</a></li>\r\n");
            }
            WriteLiteral("                </ul>\r\n            </div>\r\n        </div>\r\n\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Customize</h5>\r\n                    <span class=\"small\">Change visual details and configurations for end-users</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"far fa-fw fa-2x fa-paintbrush text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n");
            // The same Log check as the Log card. Without the Log part, this card starts with
            // Stylesheets.
            if (Html.IsPartActive(IntegrationManagerLight.Log))
            {
                WriteLiteral("                        <li class=\"list-group-item p-1 bg-inherit\"><a");
                WriteActionHref("DisplayFieldConfigurations", "Admin");
                WriteLiteral("><i class=\"fa fa-fw fa-table-columns\"></i> Display Field Configurations</a></li>\r\n");
            }
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("Stylesheets", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-file-lines\"></i> Stylesheets</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("TimeIntervals", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-clock\"></i> Time Intervals</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("TimeIntervalConfigurations", "Admin");
            WriteLiteral("><i class=\"fal fa-fw fa-chess-clock\"></i> Time Interval Configurations</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("Tags", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-hashtag\"></i> Tags</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
            // After the Customize card. Example: with neither Log nor Monitor active, cardIndex is
            // 2, so only the small-screen break is written.
            WriteCardBreaks(cardIndex);
            cardIndex++;

            // Once AngularJS processes the page, ng-hide="true" hides the plain wrench icon and
            // ng-show="true" removes the ng-hide class from the layered icon. The plain icon is
            // what shows before that happens.
            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Settings</h5>\r\n                    <span class=\"small\">General configurations</span>\r\n                </div>\r\n                <div>\r\n                    <span ng-hide=\"true\"><i class=\"far fa-fw fa-2x fa-wrench text-black-20\"></i></span>\r\n                    <span class=\"ng-hide\" ng-show=\"true\">\r\n                        <span class=\"fa-layers fa-fw fa-2x text-black-20\">\r\n                            <i class=\"fas fa-circle\" data-fa-mask=\"far fa-wrench\" data-fa-transform=\"shrink-4 right-5 down-3\"></i>\r\n                            <i class=\"far fa-gear\" data-fa-transform=\"shrink-6 right-5 down-3\"></i>\r\n                        </span>\r\n                    </span>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("AlarmPlugins", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-plug-circle-bolt\"></i> Alarm Plugins</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("AlarmQueues", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-bell-slash\"></i> Alarm Queue</a></li>\r\n");
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("LogDatabases", "Admin");
            WriteLiteral("><i class=\"fas fa-fw fa-database\"></i> Log Databases</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("SystemParameters", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-table\"></i> System Parameters</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("ManageLicense", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-file-certificate\"></i> Manage License</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("DownloadAgents", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-download\"></i> Download/Update Agents</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n\r\n");
            // After the Settings card. With both parts active, cardIndex is 5, so no break is
            // written. With neither active it is 3, so the large-screen break is written.
            WriteCardBreaks(cardIndex);
            cardIndex++;

            WriteLiteral("\r\n        <div class=\"card bg-light mb-4\">\r\n            <div class=\"card-header d-flex align-items-center\">\r\n                <div class=\"mr-auto break-word\">\r\n                    <h5 class=\"card-title\">Tools</h5>\r\n                    <span class=\"small\">Tools</span>\r\n                </div>\r\n                <div>\r\n                    <i class=\"far fa-fw fa-2x fa-toolbox text-black-20\"></i>\r\n                </div>\r\n            </div>\r\n            <div class=\"card-body\">\r\n                <ul class=\"list-group list-group-flush\">\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("Overview", "Admin");
            WriteLiteral("><i class=\"far fa-fw fa-street-view\"></i> Gallerel Overview</a></li>\r\n                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("", "LogAudit");
            WriteLiteral("><i class=\"far fa-fw fa-user-tag\"></i> Log Audit Search</a></li>\r\n");
            WriteLiteral("                    <li class=\"list-group-item p-1 bg-inherit\"><a");
            WriteActionHref("UserNotifications", "Admin");
            WriteLiteral("> <i class=\"fas fa-fw fa-bell-exclamation\"></i> User Notifications</a></li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n");
            // An odd final value adds an empty, white-bordered card, visible from small screens
            // up, so the deck's equal-width cards in the last row are not stretched. Example: Log
            // only gives 5, so the filler is written. Both parts or neither give 6 or 4, so it is
            // not.
            if (cardIndex % 2 != 0)
            {
                WriteLiteral("            <div class=\"card mb-4 border-white d-none d-sm-block\"></div>\r\n");
            }
            WriteLiteral("    </div>\r\n</div>");
        }
        #pragma warning restore 1998

        /// <summary>
        /// Writes Bootstrap w-100 elements, which force a card-deck to start a new row. Each is
        /// visible only in its own screen range, so one position can break a large-screen row, a
        /// small-screen row, both or neither.
        /// </summary>
        private void WriteCardBreaks(int cardIndex)
        {
            // Multiples of 3 break rows of three, and the element is shown only from the large
            // breakpoint up. Example: 3 and 6 qualify, 4 does not.
            if (cardIndex % 3 == 0)
            {
                WriteLiteral("                <div class=\"w-100 d-none d-lg-block\"></div>\r\n");
            }
            // Multiples of 2 break rows of two, and the element is shown only from the small
            // breakpoint up to, but not including, large. A value of 6 writes both breaks.
            if (cardIndex % 2 == 0)
            {
                WriteLiteral("                <div class=\"w-100 d-none d-sm-block d-lg-none\"></div>\r\n");
            }
        }

        /// <summary>
        /// Writes an href attribute for the URL that Url.Action produces from the given action and
        /// controller, using the routes of the current request.
        /// </summary>
        private void WriteActionHref(string action, string controller)
        {
            // With exactly one value, Razor holds back the attribute's prefix until the value is
            // known. If Url.Action finds no matching route and returns null, the whole href is
            // left out and the link is written without one.
            BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
            WriteAttributeValue("", 0, Url.Action(action, controller), 0, 0, false);
            EndWriteAttribute();
        }

        /// <summary>
        /// Filled from dependency injection before ExecuteAsync runs. IOptionsSnapshot re-reads the
        /// services settings for each request, so a changed authentication type takes effect on the
        /// next page load.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; }
        /// <summary>
        /// Supplies the Settings object from which OrderedPermittedAndActiveParts takes the
        /// repository types listed in the Repository card.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used only by WriteActionHref to build every link on the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Used for the IsPartActive, OrderedPermittedAndActiveParts, GetIcon and GetDisplayName
        /// extension calls that decide which cards and links appear.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
