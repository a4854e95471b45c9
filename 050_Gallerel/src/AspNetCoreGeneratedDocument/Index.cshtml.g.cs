namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models.Parts.Base;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Repository_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = "Repository";
            Layout = "~/Views/Shared/_Layout.cshtml";
            WriteLiteral("\r\n\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"fal fa-fw fa-sitemap\"></i> Repository\r\n        <div class=\"small\">Entities part of your system integrations solutions</div>\r\n    </div>\r\n</div>\r\n<hr />\r\n\r\n<div class=\"container-fluid p-0\" ng-controller=\"repositoryController\">\r\n    <div class=\"row row-cols-1 row-cols-md-3 row-cols-lg-4 row-cols-xl-5 row-cols-xxl-6\">\r\n");

            Dictionary<RepositoryTypes, string> descriptions = new Dictionary<RepositoryTypes, string>
            {
                {RepositoryTypes.System,  "A System is one end of the communication chain" },
                {RepositoryTypes.Service, "A Service belongs to one side of the communication chain with expected combinations of Message Types and End Points"},
                {RepositoryTypes.Contract, "A Contract holds the consumer definition for which Service to execute"},
                {RepositoryTypes.MessageType, "A Message Type describes the message exchange format for structure and content"},
                {RepositoryTypes.EndPoint, "All messages arrive at or leave a Service via one communication End Point"},
                {RepositoryTypes.Map, "Maps are used to render overviews of your entire Gallerel installation."},
                {RepositoryTypes.BPM, "BPMs link services and log events"},
                {RepositoryTypes.Domain, "Domains are organizational boundaries: lanes in BPMs, boundaries in C4 diagrams"},
                {RepositoryTypes.C4Diagram, "C4 Diagrams let you visualise and explore your integration landscape as interactive C4 architecture models"},
                {RepositoryTypes.Group, "Link selected entities to act as a coordinated whole"}
            };

            Dictionary<RepositoryTypes, PermissionObjectTypes> permissions = new Dictionary<RepositoryTypes, PermissionObjectTypes>
            {
                {RepositoryTypes.Integration, PermissionObjectTypes.Integration_Modify},
                {RepositoryTypes.System, PermissionObjectTypes.ModifyRepositorySystems },
                {RepositoryTypes.Service, PermissionObjectTypes.ModifyRepositoryServices},
                {RepositoryTypes.Contract, PermissionObjectTypes.ModifyRepositoryContracts},
                {RepositoryTypes.MessageType, PermissionObjectTypes.ModifyRepositoryMessageTypes},
                {RepositoryTypes.EndPoint, PermissionObjectTypes.ModifyRepositoryEndpoints},
                {RepositoryTypes.Map, PermissionObjectTypes.ModifyMaps},
                {RepositoryTypes.BPM, PermissionObjectTypes.ModifyBAM},
                {RepositoryTypes.Domain, PermissionObjectTypes.ModifyDomains},
                {RepositoryTypes.C4Diagram, PermissionObjectTypes.ModifyC4Diagrams},
                {RepositoryTypes.Group, PermissionObjectTypes.ModifyGroups}
            };

            WriteLiteral("\r\n");
            foreach (var repositoryType in Html.OrderedPermittedAndActiveParts(_scopedSettings.Settings))
            {
                var repositoryTypeName = Enum.GetName(typeof(RepositoryTypes), repositoryType);
                if (repositoryTypeName is not null)
                {
                    if (repositoryType == RepositoryTypes.C4Diagram)
                    {
                        WriteLiteral("                <!-- C4 Diagram Sets -->\r\n                <div class=\"col mb-3\">\r\n                    <div class=\"card h-100 bg-light\" ng-init=\"loadC4DiagramSets()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"far fa-fw fa-3x fa-layer-group text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                        BeginWriteAttribute("href", " href=\"", 3882, "\"", 3931, 1);
                        WriteAttributeValue("", 3889, Url.Action("C4DiagramSets", "Repository"), 3889, 42, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                    <h5 class=\"card-title\">C4 Diagram Sets</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <div class=\"small\">Diagram sets group related C4 diagrams and provide entry points for architecture exploration</div>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                        Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "C4 Diagram Sets", NgModel = "repository.c4diagramsets" }));
                        WriteLiteral("\r\n");
                        if (Html.IsPermitted(PermissionObjectTypes.ModifyC4Diagrams, _scopedSettings.Settings))
                        {
                            WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                            BeginWriteAttribute("href", " href=\"", 4876, "\"", 4929, 2);
                            WriteAttributeValue("", 4883, Url.Action("C4DiagramSets", "Repository"), 4883, 42, false);
                            WriteAttributeValue("", 4925, "/add", 4925, 4, true);
                            EndWriteAttribute();
                            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                        }
                        WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");

                        /* C4 Diagrams */
                        WriteLiteral("                <!-- C4 Diagrams -->\r\n                <div class=\"col mb-3\">\r\n                    <div class=\"card h-100 bg-light\"");
                        BeginWriteAttribute("ng-init", " ng-init=\"", 5305, "\"", 5343, 3);
                        WriteAttributeValue("", 5315, "load", 5315, 4, true);
                        WriteAttributeValue("", 5319, repositoryTypeName, 5319, 21, false);
                        WriteAttributeValue("", 5340, "s()", 5340, 3, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i");
                        BeginWriteAttribute("class", " class=\"", 5532, "\"", 5599, 5);
                        WriteAttributeValue("", 5540, "far", 5540, 3, true);
                        WriteAttributeValue(" ", 5543, "fa-fw", 5544, 6, true);
                        WriteAttributeValue(" ", 5549, "fa-3x", 5550, 6, true);
                        WriteAttributeValue(" ", 5555, Html.GetIcon(repositoryType), 5556, 29, false);
                        WriteAttributeValue(" ", 5585, "text-black-20", 5586, 14, true);
                        EndWriteAttribute();
                        WriteLiteral("></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                        BeginWriteAttribute("href", " href=\"", 5743, "\"", 5799, 1);
                        WriteAttributeValue("", 5750, Url.Action(repositoryTypeName + "s", "Repository"), 5750, 49, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                    <h5 class=\"card-title\">");
                        Write(Html.GetDisplayName(repositoryType));
                        WriteLiteral("</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <div class=\"small\">");
                        Write(descriptions[repositoryType]);
                        WriteLiteral("</div>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                        Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = repositoryTypeName + "s", NgModel = "repository." + repositoryTypeName.ToLower() + "s" }));
                        WriteLiteral("\r\n");
                        if (Html.IsPermitted(permissions[repositoryType], _scopedSettings.Settings))
                        {
                            WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                            BeginWriteAttribute("href", " href=\"", 6708, "\"", 6764, 2);
                            WriteAttributeValue("", 6715, Url.Action(repositoryTypeName, "Repository"), 6715, 45, false);
                            WriteAttributeValue("", 6760, "/add", 6760, 4, true);
                            EndWriteAttribute();
                            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                        }
                        WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");

                        /* Component Types */
                        WriteLiteral("                <!-- Component Types -->\r\n                <div class=\"col mb-3\">\r\n                    <div class=\"card h-100 bg-light\" ng-init=\"loadComponentTypes()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"far fa-fw fa-3x fa-cubes text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                        BeginWriteAttribute("href", " href=\"", 7553, "\"", 7603, 1);
                        WriteAttributeValue("", 7560, Url.Action("ComponentTypes", "Repository"), 7560, 43, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Component Types</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <div class=\"small\">Component types provide reusable categories and icons for C4 diagrams</div>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                        Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Component Types", NgModel = "repository.componenttypes" }));
                        WriteLiteral("\r\n");
                        if (Html.IsPermitted(PermissionObjectTypes.ModifyC4Diagrams, _scopedSettings.Settings))
                        {
                            WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                            BeginWriteAttribute("href", " href=\"", 8526, "\"", 8580, 2);
                            WriteAttributeValue("", 8533, Url.Action("ComponentTypes", "Repository"), 8533, 43, false);
                            WriteAttributeValue("", 8576, "/add", 8576, 4, true);
                            EndWriteAttribute();
                            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                        }
                        WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");

                        /* Standard */
                    }
                    else
                    {
                        WriteLiteral("                <div class=\"col mb-3\">\r\n                    <div class=\"card h-100 bg-light\"");
                        BeginWriteAttribute("ng-init", " ng-init=\"", 8964, "\"", 9002, 3);
                        WriteAttributeValue("", 8974, "load", 8974, 4, true);
                        WriteAttributeValue("", 8978, repositoryTypeName, 8978, 21, false);
                        WriteAttributeValue("", 8999, "s()", 8999, 3, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i");
                        BeginWriteAttribute("class", " class=\"", 9191, "\"", 9258, 5);
                        WriteAttributeValue("", 9199, "far", 9199, 3, true);
                        WriteAttributeValue(" ", 9202, "fa-fw", 9203, 6, true);
                        WriteAttributeValue(" ", 9208, "fa-3x", 9209, 6, true);
                        WriteAttributeValue(" ", 9214, Html.GetIcon(repositoryType), 9215, 29, false);
                        WriteAttributeValue(" ", 9244, "text-black-20", 9245, 14, true);
                        EndWriteAttribute();
                        WriteLiteral("></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                        BeginWriteAttribute("href", " href=\"", 9402, "\"", 9458, 1);
                        WriteAttributeValue("", 9409, Url.Action(repositoryTypeName + "s", "Repository"), 9409, 49, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                    <h5 class=\"card-title\">");
                        Write(Html.GetDisplayName(repositoryType));
                        WriteLiteral("</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <div class=\"small\">");
                        Write(descriptions.GetValueOrDefault(repositoryType));
                        WriteLiteral("</div>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                        Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = repositoryTypeName + "s", NgModel = "repository." + repositoryTypeName.ToLower() + "s" }));
                        WriteLiteral("\r\n");
                        if (Html.IsPermitted(permissions[repositoryType], _scopedSettings.Settings))
                        {
                            WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                            BeginWriteAttribute("href", " href=\"", 10367, "\"", 10424, 2);
                            WriteAttributeValue("", 10374, Url.Action(repositoryTypeName, "Repository"), 10374, 46, false);
                            WriteAttributeValue("", 10420, "/add", 10420, 4, true);
                            EndWriteAttribute();
                            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                        }
                        WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                    }
                }
            }

            if (Html.IsPartActive(IntegrationManagerLight.Standard))
            {
                if (Html.IsPermitted(PermissionObjectTypes.ViewArticles,
                    _scopedSettings.Settings))
                {
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadArticles()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"fal fa-fw fa-3x fa-newspaper text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 11520, "\"", 11564, 1);
                    WriteAttributeValue("", 11527, Url.Action("Articles", "Repository"), 11527, 37, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Articles</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Articles provide human-readable content for end-users in an appropriate context</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Articles", NgModel = "repository.articles" }));
                    WriteLiteral("\r\n");
                    if (Html.IsPermitted(PermissionObjectTypes.ModifyArticle, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                        BeginWriteAttribute("href", " href=\"", 12551, "\"", 12598, 2);
                        WriteAttributeValue("", 12558, Url.Action("Article", "Repository"), 12558, 36, false);
                        WriteAttributeValue("", 12594, "/add", 12594, 4, true);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                    }
                    WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }

                /*Document Profiles*/
                if (Html.IsPermitted(PermissionObjectTypes.ViewArticles,
                    _scopedSettings.Settings))
                {
                    var documentCards = new (string StatsKey, string PluralType, string TypeName, string DisplayName, string Icon, string Description)[]
                    {
                        ("snippet", "snippets", "Snippet", "Snippets", "fa-block-quote", "Reusable content blocks included in Articles, Templates and Document Profiles"),
                        ("template", "templates", "Template", "Templates", "fa-book-blank", "Starting points for new Articles, with variables filled in on create"),
                        ("documentProfile", "documentProfiles", "DocumentProfile", "Document Profiles", "fa-book-sparkles", "Define the required sections and structure that Articles follow")
                    };

                    var canCreateArticles = Html.IsPermitted(PermissionObjectTypes.ModifyArticle, _scopedSettings.Settings);

                    foreach (var documentCard in documentCards)
                    {
                        WriteLiteral("                    <div class=\"col mb-4\">\r\n                        <div class=\"card h-100 bg-light mb-4\"");
                        BeginWriteAttribute("ng-init", " ng-init=\"", 14119, "\"", 14194, 6);
                        WriteAttributeValue("", 14129, "loadArticleDocuments(\'", 14129, 22, true);
                        WriteAttributeValue("", 14151, documentCard.StatsKey, 14151, 18, false);
                        WriteAttributeValue("", 14169, "\',", 14169, 2, true);
                        WriteAttributeValue(" ", 14171, "\'", 14172, 2, true);
                        WriteAttributeValue("", 14173, documentCard.PluralType, 14173, 19, false);
                        WriteAttributeValue("", 14192, "\')", 14192, 2, true);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                            <div class=\"position-relative n-card-corner-icon\">\r\n                                <div class=\"card-img-overlay text-right p-2\">\r\n                                    <i");
                        BeginWriteAttribute("class", " class=\"", 14395, "\"", 14451, 5);
                        WriteAttributeValue("", 14403, "far", 14403, 3, true);
                        WriteAttributeValue(" ", 14406, "fa-fw", 14407, 6, true);
                        WriteAttributeValue(" ", 14412, "fa-3x", 14413, 6, true);
                        WriteAttributeValue(" ", 14418, documentCard.Icon, 14419, 18, false);
                        WriteAttributeValue(" ", 14437, "text-black-20", 14438, 14, true);
                        EndWriteAttribute();
                        WriteLiteral("></i>\r\n                                </div>\r\n                                <div class=\"card-img-top pt-3 pl-3\">\r\n                                    <a");
                        BeginWriteAttribute("href", " href=\"", 14607, "\"", 14665, 1);
                        WriteAttributeValue("", 14614, Url.Action(documentCard.TypeName + "s", "Repository"), 14614, 51, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                        <h5 class=\"card-title\">");
                        Write(documentCard.DisplayName);
                        WriteLiteral("</h5>\r\n                                    </a>\r\n                                </div>\r\n                            </div>\r\n                            <div class=\"card-body pt-0 d-flex flex-column\">\r\n                                <span class=\"small\">");
                        Write(documentCard.Description);
                        WriteLiteral("</span>\r\n                                <div class=\"d-flex mt-auto\">\r\n                                    ");
                        Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = documentCard.DisplayName, NgModel = "repository." + documentCard.PluralType }));
                        WriteLiteral("\r\n");
                        if (canCreateArticles)
                        {
                            WriteLiteral("                                        <div class=\"ml-auto\">\r\n                                            <a class=\"badge badge-secondary\"");
                            BeginWriteAttribute("href", " href=\"", 15560, "\"", 15616, 2);
                            WriteAttributeValue("", 15567, Url.Action(documentCard.TypeName, "Repository"), 15567, 45, false);
                            WriteAttributeValue("", 15612, "/add", 15612, 4, true);
                            EndWriteAttribute();
                            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                        </div>\r\n");
                        }
                        WriteLiteral("                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
                    }
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadDocumentationHealth()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"far fa-fw fa-3x fa-file-medical text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 16421, "\"", 16476, 1);
                    WriteAttributeValue("", 16428, Url.Action("DocumentationHealth", "Repository"), 16428, 48, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Documentation Health</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Findings over the live documents, such as broken references, empty required sections and stale content</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Documentation Health findings", NgModel = "repository.documentationHealth" }));
                    WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }

                /* Images */
                if (Html.IsPermitted(PermissionObjectTypes.ViewArticles,
                    _scopedSettings.Settings))
                {
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadImages()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"fal fa-fw fa-3x fa-image text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 17985, "\"", 18027, 1);
                    WriteAttributeValue("", 17992, Url.Action("Images", "Repository"), 17992, 35, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Images</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Shared image assets for reuse across articles and custom metadata</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Images", NgModel = "repository.images" }));
                    WriteLiteral("\r\n");
                    if (Html.IsPermitted(PermissionObjectTypes.ModifyArticle, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                        BeginWriteAttribute("href", " href=\"", 18994, "\"", 19036, 1);
                        WriteAttributeValue("", 19001, Url.Action("Images", "Repository"), 19001, 35, false);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                    }
                    WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }

                /* Files */
                if (Html.IsPermitted(PermissionObjectTypes.ViewArticles,
                    _scopedSettings.Settings))
                {
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadFiles()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"fal fa-fw fa-3x fa-folder text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 19956, "\"", 19997, 1);
                    WriteAttributeValue("", 19963, Url.Action("Files", "Repository"), 19963, 34, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Files</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Shared file assets for reuse across articles and custom metadata</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Files", NgModel = "repository.files" }));
                    WriteLiteral("\r\n");
                    if (Html.IsPermitted(PermissionObjectTypes.ModifyArticle, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                        BeginWriteAttribute("href", " href=\"", 20960, "\"", 21001, 1);
                        WriteAttributeValue("", 20967, Url.Action("Files", "Repository"), 20967, 34, false);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                    }
                    WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }

                /* Custom Fields */
                if (!(ViewBag.DisableCustomFields) && Html.IsPermitted(PermissionObjectTypes.ViewCustomFields, _scopedSettings.Settings))
                {
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadCustomFields()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"far fa-fw fa-3x fa-paint-roller text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 21970, "\"", 22018, 1);
                    WriteAttributeValue("", 21977, Url.Action("CustomFields", "Repository"), 21977, 41, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                                    <h5 class=\"card-title\">Custom Fields</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Arbitrary additional named properties to apply on any of the Repository entities</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Custom Fields", NgModel = "repository.customFields" }));
                    WriteLiteral("\r\n");
                    if (Html.IsPermitted(PermissionObjectTypes.ModifyCustomFields, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                        BeginWriteAttribute("href", " href=\"", 23024, "\"", 23075, 2);
                        WriteAttributeValue("", 23031, Url.Action("CustomField", "Repository"), 23031, 40, false);
                        WriteAttributeValue("", 23071, "/add", 23071, 4, true);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                    }
                    WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }

                if (Html.IsPermitted(PermissionObjectTypes.ViewCustomMetaDatas,
                   _scopedSettings.Settings))
                {
                    WriteLiteral("                <div class=\"col mb-4\">\r\n                    <div class=\"card h-100 bg-light mb-4\" ng-init=\"loadCustomMetaDatas()\">\r\n                        <div class=\"position-relative n-card-corner-icon\">\r\n                            <div class=\"card-img-overlay text-right p-2\">\r\n                                <i class=\"far fa-fw fa-3x fa-tags text-black-20\"></i>\r\n                            </div>\r\n                            <div class=\"card-img-top pt-3 pl-3\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 24010, "\"", 24061, 1);
                    WriteAttributeValue("", 24017, Url.Action("CustomMetaDatas", "Repository"), 24017, 44, false);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n\r\n                                    <h5 class=\"card-title\">Custom Metadata</h5>\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body pt-0 d-flex flex-column\">\r\n                            <span class=\"small\">Named properties to apply on selected  Repository entities</span>\r\n                            <div class=\"d-flex mt-auto\">\r\n                                ");
                    Write(await Html.PartialAsync("Parts/SumBadge", new BasePart { DisplayName = "Custom Metadata", NgModel = "repository.customMetaDatas" }));
                    WriteLiteral("\r\n");
                    if (Html.IsPermitted(PermissionObjectTypes.ModifyCustomMetaDatas, _scopedSettings.Settings))
                    {
                        WriteLiteral("                                    <div class=\"ml-auto\">\r\n                                        <a class=\"badge badge-secondary\"");
                        BeginWriteAttribute("href", " href=\"", 25057, "\"", 25111, 2);
                        WriteAttributeValue("", 25064, Url.Action("CustomMetaData", "Repository"), 25064, 43, false);
                        WriteAttributeValue("", 25107, "/add", 25107, 4, true);
                        EndWriteAttribute();
                        WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add</a>\r\n                                    </div>\r\n");
                    }
                    WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
                }
            }

            WriteLiteral("    </div>\r\n</div>\r\n");
        }

        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
