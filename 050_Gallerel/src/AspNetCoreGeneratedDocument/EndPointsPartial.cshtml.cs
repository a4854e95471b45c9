/*
 * Renders the end point list as a partial view: it builds a small direction list for client
 * script, decides which modals, filters, columns and menu entries to emit, and writes markup that
 * an AngularJS scope then drives. The decisions come from permission checks against the
 * request-scoped settings, the administrator role, and the mapping feature checked by
 * IsPartActive. Control runs top to bottom in ExecuteAsync. It writes literal markup interleaved
 * with nested partials, and each partial gets a part model naming the client objects it binds to,
 * such as filters, tableParams, tableData and the select directors. The header and the row
 * template evaluate the same gates separately so their columns line up, while hasMapify and
 * canDocumentInArticle are computed once and reused. The injected properties at the end must be
 * set before ExecuteAsync runs.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Permissions = global::Gallerel.Libraries.Model.Config.Permissions;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using WebOptimizer.Taghelpers;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore.Models;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Base;
    using Gallerel.WebClientCore.Models.Parts.Filters;
    using Gallerel.WebClientCore.Models.Parts.Tables;
    using Gallerel.WebClientCore.Models.Modals;
    
    #line default
    #line hidden
    // The page model is FilterViewModel, and only its HasFilter and Filter members are read, to
    // seed the free-text filter. The instance fields below hold tag helper state for a single
    // render.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/EndPointsPartial.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_EndPointsPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FilterViewModel>
    #nullable disable
    {
        /// <summary>
        /// Context of the tag helper element being rendered. Begin sets it and End restores it
        /// around the script element, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every tag helper attached to a context. One runner serves all tag helper elements
        /// on the page.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Static and immutable, so renders can share it. Its value is copied into the MVC script
        /// tag helper's Type and also registered as an element attribute, so the helper and the
        /// rendered markup agree.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily created scope manager. It stays null until the first tag
        /// helper element is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Built on first read with this page's StartTagHelperWritingScope and
        /// EndTagHelperWritingScope, so a tag helper's child content is captured in a buffer rather
        /// than written straight to the response. Later reads return the same instance, which keeps
        /// the Begin/End stack of nested elements consistent.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// WebOptimizer's script tag helper. It is attached to the same script element as the MVC
        /// helper below, so both get a chance to process it during RunAsync.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        /// <summary>
        /// MVC script tag helper. It receives the type attribute value, and its instance is
        /// replaced every time the script element is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in one pass: direction list and script, permission-gated modals, mapping
        /// flags, filter bar, message panels, table header, one row template that ng-repeat copies
        /// on the client, then pagination and the no-results panel. Each nested partial is awaited
        /// in order, so the output order matches the order of the calls.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            
            #nullable restore
            
            #line 4 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
  
    // Enum.GetValues yields every defined Direction value once, as boxed enum values, and the loop
    // filters them by their integer value.
    var directions = Enum.GetValues(typeof(Direction));
    // Collects comma-separated JavaScript object literals. It starts empty so that the first kept
    // item gets no leading comma.
    var directionModel = "";
    foreach (var item in directions)
    {
        // The cast unboxes the value as int, so Direction must have an int underlying type. Only
        // values from -1 through 1 inclusive are kept, and any other defined value is skipped.
        int direction = (int)item;
        if ((direction >= -1 && direction <= 1))
        {
            // A comma goes only between items. Example: members A = -1, B = 0, C = 1 and D = 2
            // give `{ Value: -1, Name:"A"},{ Value: 0, Name:"B"},{ Value: 1, Name:"C"}`, with D
            // dropped. If no value is in range the string stays empty and the script declares an
            // empty array.
            if (directionModel.Length > 0)
            { directionModel += ","; }

            // The keys Value and Name are unquoted, which is valid in a JavaScript array literal
            // but not in JSON. The member name from Enum.GetName is placed between double quotes
            // exactly as it is.
            directionModel += "{ Value: " + direction + ", Name:\"" + Enum.GetName(typeof(Direction), item) + "\"}";
        }
    }

            
            #line default
            #line hidden
            #nullable disable
            WriteLiteral("    ");
            // Opens a tag helper scope for a script element with both start and end tags. The
            // lambda is the element body and only runs when its content is requested further down,
            // so directionModel must be complete before this point. The body declares `var
            // directionModel = [ ... ];` at script level for client code to read.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a42e4dfd561ab20683be7418ff7a72709b53addf694642ea3878d4c604631b8e5415", async() => {
                WriteLiteral("\r\n");
                WriteLiteral("var directionModel = [");
                
                #nullable restore
                
                #line 21 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                 // WriteLiteral emits the string without HTML encoding. The string
                                 // is built only from Direction values and names.
                                 WriteLiteral(directionModel);

                
                #line default
                #line hidden
                #nullable disable
                WriteLiteral("];");
                WriteLiteral("    ");
            }
            );
            // Tag helpers come from CreateTagHelper, so they are activated per element, and each
            // is added to the context in the order it should run.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type is taken from the shared static attribute. AddTagHelperAttribute then records
            // the same attribute so that it is rendered on the element.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Runs the attached helpers against the context. They may change the element's
            // attributes or content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, SetOutputContentAsync runs the body lambda and
            // uses its output. Without this step the script element would render with no body and
            // directionModel would never be declared.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished element, including its tags and attributes, to the page output.
            Write(__tagHelperExecutionContext.Output);
            // End pops this element's scope and returns the enclosing context, if there is one.
            // Every Begin must be matched by an End.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");

            WriteLiteral("\r\n");

            
            #nullable restore
            
            #line 33 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
             // The AdministrationEndPoint permission, checked against the request-scoped settings,
             // gates the delete and restore confirmations, the selection modals and, nested
             // inside, the permanent delete modal.
             if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationEndPoint, _scopedSettings.Settings))
            {
                
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 35 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Delete confirmation with id ConfirmModalDelete, whose Yes button calls
            // deleteEndPoint() in the scope. Its Text is HTML with Angular bindings to
            // selectedEndPoint and directionHelper, so the client must set selectedEndPoint before
            // it opens the modal.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalDelete",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Delete",
                    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                    Text = "Are you sure you want to Delete the End Point?<br/><br/>" +
                    "<span ng-bind-html=\"directionHelper.getSpanIcon(selectedEndPoint.DirectionId)\"></span> {{selectedEndPoint.Name}}<br/>" +
                    " <span class=\"text-black-50\" title=\"URI\"><i class=\"far fa-fw fa-link-simple\"></i></span> {{selectedEndPoint.URI}}<br/>" +
                    " <span class=\"text-black-50\" title=\"End Point Type\"><i class=\"far fa-fw fa-plug\"></i></span> {{selectedEndPoint.EndPointType.Name}} <br/>" +
                    " <span class=\"text-black-50\" title=\"Log Agent\"><i class=\"far fa-fw fa-box-archive\"></i></span> {{selectedEndPoint.LogAgent.Name}}",
                    YesClick = "deleteEndPoint()",
                }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 45 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Same layout as the delete confirmation, but with id ConfirmModalRestore and
            // restoreEndPoint(). The two ids must differ so that each action opens its own modal.
            Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalRestore",
                    AriaLabelledBy = "confirmModal",
                    Title = "Confirm intent to Restore",
                    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
                    Text = "Are you sure you want to Restore the End Point?<br/><br/>" +
                    "<span ng-bind-html=\"directionHelper.getSpanIcon(selectedEndPoint.DirectionId)\"></span> {{selectedEndPoint.Name}}<br/>" +
                    " <span class=\"text-black-50\"  title=\"URI\"><i class=\"far fa-fw fa-link-simple\"></i></span> {{selectedEndPoint.URI}}<br/>" +
                    " <span class=\"text-black-50\" title=\"End Point Type\"><i class=\"far fa-fw fa-plug\"></i></span> {{selectedEndPoint.EndPointType.Name}} <br/>" +
                    " <span class=\"text-black-50\" title=\"Log Agent\"><i class=\"far fa-fw fa-box-archive\"></i></span> {{selectedEndPoint.LogAgent.Name}}",
                    YesClick = "restoreEndPoint()",
                }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 55 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Modals for batch actions on selected rows. ItemHref joins the current controller's
            // EndPoint action path with a literal `/{{item.id}}` that Angular fills in per item.
            // Tags use selectDirectorTags, the same director used by the tag filter and the row
            // tag buttons.
            Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("End Point")
                {
                    ItemHref = Url.Action("EndPoint", Html.CurrentController()) + "/{{item.id}}",
                    ShowTags = true,
                    SelectDirector = "selectDirectorTags",
                    DeleteNote = "Deleted End Points can be restored.",
                }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 62 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
             // This check sits inside the AdministrationEndPoint check, so permanent deletion
             // needs both the permission and the administrator role.
             if (Html.IsAdministrator())
            {
                
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 64 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                // Permanent delete modal driven by hardDeleteModalManager against the EndPoints
                // API route. The batch hardDelete action and the row HardDeleteNgClick below are
                // also set only for administrators, which keeps the entry points aligned with this
                // modal.
                Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new RepositoryHardDeleteModal
                    {
                        ModalId = "RepositoryHardDeleteModal",
                        Title = "Permanently Delete End Points",
                        Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
                        JSManager = "hardDeleteModalManager",
                        EntityName = "End Point",
                        EntityNamePlural = "End Points",
                        ApiRoute = "EndPoints"
                    }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 75 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            
                }
            }
            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 77 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
   // Message panel bound to the apiCalls client object. It is kept separate from the tableData
   // panel that reports table loading.
   Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
        {
            JSManager = "apiCalls"
        }));

            
            #line default
            #line hidden
            #nullable disable
            // Blank lines that separate the panel from the filter bar markup.
            WriteLiteral("\r\n\r\n");

            
            #nullable restore
            
            #line 82 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
       
        // Evaluated once and reused for the hidden scope flag, the component type filter and the
        // row icons.
        var hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);
        // Documentation needs both the feature and the administrator role. Example: with the
        // feature active and a non-administrator user, hasMapify is true and this is false, so the
        // component type filter and icons appear but no documentation entries do.
        var canDocumentInArticle = hasMapify && Html.IsAdministrator();
    

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 86 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
     // Client code can only learn about the mapping feature through the flag written below.
     if (hasMapify)
    {
        
            
            #line default
            #line hidden
            #nullable disable
            // A hidden div whose ng-init sets hasMapify = true in the scope. When the feature is
            // off nothing is written, so nothing here sets the flag.
            WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
            
            #nullable restore
            
            #line 89 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
    }

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 90 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
     // The batch documentation action and the row entries that call endPointArticle are written
     // under this same condition.
     if (canDocumentInArticle)
    {
        
            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 92 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
   // The article-run partial takes an empty part model, and nothing on the model depends on the
   // row or the filter.
   Write(await Html.PartialAsync("Parts/_BizTalkArticleRun", new BizTalkArticleRunPart()));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 92 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                                          
    }

            
            #line default
            #line hidden
            #nullable disable
            // Opens the filter container. The text filter div's opening tag is deliberately left
            // unclosed so that an ng-init attribute can be inserted before its `>`.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n            <div class=\"n-filter-item n-filter-text\" ");
            
            #nullable restore
            
            #line 97 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
             // HasFilter decides whether an initial text filter is seeded. When it is false the
             // div gets no ng-init and filters.filter keeps its client-side value.
             if (Model.HasFilter)
            {
                // The filter goes through JsonSafe, then Html.Encode, and is wrapped in single
                // quotes inside the ng-init expression, so filters.filter is set when Angular
                // initialises the div.
                WriteLiteral("ng-init=\"filters.filter='" + Html.Encode(Html.JsonSafe(Model.Filter)) + "'\"");
            }

            
            #line default
            #line hidden
            #nullable disable
            // Closes the opening tag left open above, whichever branch was taken.
            WriteLiteral(">\r\n                ");
            
            #nullable restore
            
            #line 98 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Every filter part shares NgModel "filters", so they all write into the one object
            // the table reads. This part binds the free text.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart
                {
                    NgModel = "filters"
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Ends the text filter item and opens the direction item.
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            
            #nullable restore
            
            #line 103 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // The direction filter uses selectDirectorDirections and takes its icons from
            // directionHelper, the same helper the row icons and confirmation modals use.
            Write(await Html.PartialAsync("Parts/Filters/Direction", new DirectionPart
                {
                    NgModel = "filters",
                    SelectDirector = "selectDirectorDirections",
                    IconHelper = "directionHelper"
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Ends the direction item and opens the end point type item.
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            
            #nullable restore
            
            #line 111 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // End point type filter on the shared filters object. The extra properties column
            // below tests filters.type.id on this same object.
            Write(await Html.PartialAsync("Parts/Filters/EndPointType", new EndPointTypePart
                {
                    NgModel = "filters",
                    SelectDirectorEndPointTypes = "selectDirectorEndPointTypes"
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Ends the type item and opens the log agent item.
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
            
            #nullable restore
            
            #line 118 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Log agent filter on the shared filters object. The extra properties column below
            // also tests filters.logAgent.
            Write(await Html.PartialAsync("Parts/Filters/LogAgent", new LogAgentPart
                {
                    NgModel = "filters",
                    SelectDirectorLogAgents = "selectDirectorLogAgents"
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Ends the log agent item. The optional component type item follows.
            WriteLiteral("\r\n            </div>\r\n");
            
            #nullable restore
            
            #line 125 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
             // The component type filter exists only while the mapping feature is active.
             if (hasMapify)
            {
                
            
            #line default
            #line hidden
            #nullable disable
            // The data-testid attribute gives tests a fixed handle on this filter item.
            WriteLiteral("                <div class=\"n-filter-item\" data-testid=\"filter-endpoints-visualtype\">\r\n                    ");
            
            #nullable restore
            
            #line 129 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                // Binds the component type selection into filters through
                // selectDirectorComponentTypes.
                Write(await Html.PartialAsync("Parts/Filters/ComponentType", new ComponentTypePart
                    {
                        NgModel = "filters",
                        SelectDirector = "selectDirectorComponentTypes"
                    }));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the component type item inside the conditional, so no empty wrapper is
            // written when the feature is off.
            WriteLiteral("\r\n                </div>\r\n");
            
            #nullable restore
            
            #line 134 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            }

            
            #line default
            #line hidden
            #nullable disable
            // Opens the tag filter item, which is always rendered.
            WriteLiteral("            <div class=\"n-filter-item\">\r\n                ");
            
            #nullable restore
            
            #line 136 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // IsMultiple allows several tags to be selected at once. selectDirectorTags is shared
            // with the row tag buttons and the selection modals.
            Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart
                {
                    NgModel = "filters",
                    SelectDirector = "selectDirectorTags",
                    IsMultiple = true
                }));

            
            #line default
            #line hidden
            #nullable disable
            // n-filter-auto gives the include-deleted toggle its own sizing class.
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");
            
            #nullable restore
            
            #line 142 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
            // Writes into filters. The includeDeleted value also decides, through ng-if, whether
            // the deleted column header and cell render.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart
                {
                    NgModel = "filters",
                    DisplayName = "End Points"
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Ends the include-deleted item. The custom metadata filters follow without their own
            // wrapper.
            WriteLiteral("\r\n            </div>\r\n            ");
            
            #nullable restore
            
            #line 147 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
       // Custom metadata filters bind to the nested filters.customMetaDatas and are limited to the
       // EndPoint repository type. Their matching header and row cells come from
       // CustomMetaDataFiltersTablePart further down.
       Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart
           {
               NgModel = "filters.customMetaDatas",
               RepositoryTypes = CustomMetaDataRepositoryTypes.EndPoints
           }));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the grid, the bar and the container opened before the text filter.
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            
            #nullable restore
            
            #line 154 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
// Panel bound to tableData that exposes the loaded item count as numberOfItems. The table wrapper
// and the no-results part both read that variable.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel
{
    JSManager = "tableData",
    ShowLoadingNumberOfItemsVariable = "numberOfItems"
}));

            
            #line default
            #line hidden
            #nullable disable
            // The ng-hide class keeps the wrapper hidden until Angular evaluates numberOfItems >
            // 0. The ng-table is bound to tableParams, which every sort header and n-sort element
            // uses, and it uses a custom pager template.
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n\t\t\t<thead>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 165 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // The deleted column header exists only while filters.includeDeleted is truthy,
               // matching the ng-if on the row's deleted cell.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "IsDeleted", Text = "", Title = ("Is Deleted"), NgIf = "filters.includeDeleted", }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 166 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Direction column, sortable by Direction, with no header text. Its class matches
               // the row cell that shows the icon.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Direction", Text = "", Title = "", Class = "table-col-direction", }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 167 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Name header variant that also carries changed and created information. It pairs
               // with the NameViewEditUrl cell in the row.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { IsNameWithChangedCreated = true }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 168 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // The Tags header has no Sortable value, so this column cannot be sorted.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Text = "Tags", Title = "Tags" }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 169 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Hidden below large screens by d-none d-lg-table-cell, the same classes as the
               // row's description cell.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "Description", Text = "Description", Title = "Description", Class = "text-left sortable d-none d-lg-table-cell text-nowrap align-top", }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 170 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Encoding column. A row whose MessageEncodingType is null shows Inherit, as the
               // title explains.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart
                    {
                        Sortable = "MessageEncodingType",
                        Text = "Encoding",
                        Title = "The encoding the message bodies logged on the End Point are read with, Inherit uses the Message Type's",
                        Class = "text-left sortable d-none d-lg-table-cell text-nowrap align-top",
                    }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 177 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // URI column, sortable by URI.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "URI", Text = "URI", Title = "URI", }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace between header cells.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 178 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Sorts by EndPointTypeId while the row shows EndPointType.Name.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "EndPointTypeId", Text = "End Point Type", Title = "End Point Type", }));

            
            #line default
            #line hidden
            #nullable disable
            // The extra properties header renders when the selected type id is between 1 and 5
            // inclusive, or when the selected log agent's BizTalkLogAgent flag is truthy. The row
            // cell uses exactly the same ng-if, and the two must stay identical or the columns
            // shift. Each n-sort element sorts tableParams by IsActive, DynamicURI or
            // DefaultMessageTypeId.
            WriteLiteral("\r\n\r\n                    <th ng-if=\"(filters.type != null && (filters.type.id >= 1 && filters.type.id <= 5)) || (filters.logAgent != null && filters.logAgent.BizTalkLogAgent)\">\r\n                        <div class=\"flex flex-column\">\r\n                            <div>BizTalk Properties</div>\r\n                            <div class=\"flex flex-row\">\r\n\t\t\t                    <n-sort n-sort-by=\"IsActive\" ng-model=\"tableParams\" n-sort-badge title=\"BizTalk Tracking\">\r\n                                    <i class=\"far fa-map-location-dot\"></i> Tracking\r\n                                </n-sort>\r\n\t\t\t                    <n-sort n-sort-by=\"DynamicURI\" ng-model=\"tableParams\" n-sort-badge title=\"BizTalk Dynamic URI\">\r\n                                    <i class=\"far fa-link\"></i> Dynamic URI\r\n                                </n-sort>\r\n\t\t\t                    <n-sort n-sort-by=\"DefaultMessageTypeId\" ng-model=\"tableParams\" n-sort-badge title=\"BizTalk Default Message Type\">\r\n                                    <i class=\"far fa");
            // Continues the same header markup and closes the extra properties cell.
            WriteLiteral("-file\"></i> Default Message Type\r\n                                </n-sort>\r\n                            </div>\r\n                        </div>\r\n                    </th>\r\n\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 195 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Sorts by LogAgentId while the row shows LogAgent.Name.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "LogAgentId", Text = "Log Agent", Title = "Log Agent", }));

            
            #line default
            #line hidden
            #nullable disable
            // Line break before the optional event time headers.
            WriteLiteral("\r\n");
            
            #nullable restore
            
            #line 196 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
             // AdministrationLogEvent gates both event time headers. The row applies the same
             // check to its two cells.
             if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationLogEvent, _scopedSettings.Settings))
            {
                
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 198 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                   // First event column, sortable by EventFirstSeen.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "EventFirstSeen", Text = "First Event", Title = "First Event", }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 199 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                   // Last event column, sortable by EventLastSeen.
                   Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart { Sortable = "EventLastSeen", Text = "Last Event", Title = "Last Event", }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 200 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                }

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace before the custom metadata headers.
            WriteLiteral("\r\n\t\t\t\t\t");
            
            #nullable restore
            
            #line 201 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // IsHeader renders header cells for the custom metadata columns. The row
               // counterpart uses NgModel endPoint.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart
               {
                   IsHeader = true,
               }));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace before the optional selection header.
            WriteLiteral("\r\n\t\t\t\t\t\r\n");
            
            #nullable restore
            
            #line 205 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                     // AdministrationEndPoint gates the batch selection header. The row's action
                     // cell is governed by its own permission check further down.
                     if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationEndPoint, _scopedSettings.Settings))
                    {
                        
            #line default
            #line hidden
            #nullable disable
            // Right-aligned header cell that holds the batch action menu.
            WriteLiteral("\t\t\t\t\t\t<th class=\"text-right\">\r\n");
            
            #nullable restore
            
            #line 208 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                               // `let` is a contextual keyword in C#, reserved only inside query
                               // expressions, so it is a legal local name. The list collects the
                               // batch actions in the order they are added.
                               var let = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>();

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 209 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                               // The batch tag action binds to batch.tags.
                               let.Add(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags"));
                               // BatchDeleteRestore supplies the delete and restore actions, plus
                               // the permanent one when the third argument is "hardDelete", which
                               // is passed only for administrators and is null otherwise. The last
                               // string is the reason given for the protected default end point.
                               let.AddRange(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null, true, "The default End Point can't be deleted."));
                                // Adds a documentation action when canDocumentInArticle holds.
                                // Example: three rows selected and countPorts returns 2 gives the
                                // label "Document these ports (2)". If countPorts returns 0,
                                // NgShow hides the action.
                                if (canDocumentInArticle)
                                {
                                    // runPorts receives the same multiCheck.selected() list that
                                    // the label counts.
                                    let.Add(new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction
                                    {
                                        Label = "Document these ports ({{endPointArticle.countPorts(multiCheck.selected())}})",
                                        IconClass = "far fa-fw fa-block-quote",
                                        NgClick = "endPointArticle.runPorts(multiCheck.selected())",
                                        NgShow = "endPointArticle.countPorts(multiCheck.selected())>0",
                                    });
                                }

            
            #line default
            #line hidden
            #nullable disable
            // Indentation before the batch header.
            WriteLiteral("                            ");
            
            #nullable restore
            
            #line 222 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                       // Renders the batch header menu from the collected actions.
                       Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new WithSelectedPart
                            {
                                Actions = let,
                            }));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the selection header cell inside the permission branch.
            WriteLiteral("\r\n\t\t\t\t\t\t</th>\r\n");
            
            #nullable restore
            
            #line 226 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                    }

            
            #line default
            #line hidden
            #nullable disable
            // ng-repeat walks $data, the rows ng-table supplies for the current page, and tracks
            // by EndPointId, so ids must be unique within a page. Id 0 is the default end point:
            // it gets a light background and a title saying it cannot be renamed or deleted.
            // Deleted and Available badges toggle on IsDeleted.
            WriteLiteral("\t\t\t\t</tr>\r\n\t\t\t</thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"endPoint in $data track by endPoint.EndPointId\" ng-class=\"{'bg-light':(endPoint.EndPointId==0)}\" ng-attr-title=\"{{endPoint.EndPointId==0?'The default End Point Unknown can not be renamed / deleted':''}}\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"endPoint.IsDeleted\" title=\"This End Point is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!endPoint.IsDeleted\" title=\"This End Point is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n\t\t\t\t\t<td class=\"table-col-direction\" >\r\n                        <div><span ng-bind-html=\"directionHelper.getIcon(endPoint.DirectionId)\"></span></div>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n");
            
            #nullable restore
            
            #line 239 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                         // The component type icon is written only while the mapping feature is
                         // active.
                         if (hasMapify)
                        {
                            
            #line default
            #line hidden
            #nullable disable
            // The icon shows when either ComponentTypeIconReference or IconReference is truthy,
            // and its title is ComponentTypeName.
            WriteLiteral("                            <span ng-if=\"endPoint.ComponentTypeIconReference || endPoint.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{endPoint.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"endPoint\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
            
            #nullable restore
            
            #line 243 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                        }

            
            #line default
            #line hidden
            #nullable disable
            // Indentation before the name cell.
            WriteLiteral("                        ");
            
            #nullable restore
            
            #line 244 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                   // Name cell with view and edit links, checked against AdministrationEndPoint
                   // for the endPoint row variable and tied to tableParams.
                   Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, Permissions.PermissionObjectTypes.AdministrationEndPoint, "endPoint", null, null, null, null, false, false, false, null, true, "tableParams", null, false, null, true));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the name cell and opens the tags cell.
            WriteLiteral("\r\n                    </td>\r\n                    <td>\r\n                        ");
            
            #nullable restore
            
            #line 247 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                   // Per-row tag button that edits endPoint.Tags through the shared
                   // selectDirectorTags.
                   Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart
                        {
                            NgModel = "endPoint.Tags",
                            JSManager = "selectDirectorTags"
                        }));

            
            #line default
            #line hidden
            #nullable disable
            // Description goes through valrito-read-more. A null encoding shows Inherit and any other
            // value goes through the messageEncodingName filter. The extra properties cell repeats
            // the header's ng-if.
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-lg-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{endPoint.Description}}\"></div>\r\n                    </td>\r\n                    <td class=\"d-none d-lg-table-cell text-nowrap\">\r\n                        <span ng-if=\"endPoint.MessageEncodingType != null\">{{endPoint.MessageEncodingType | messageEncodingName}}</span>\r\n                        <span ng-if=\"endPoint.MessageEncodingType == null\" class=\"text-black-50\" title=\"Uses the encoding of the Message Type\">Inherit</span>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n                        {{endPoint.URI}}\r\n                    </td>\r\n                    <td>\r\n                        {{endPoint.EndPointType.Name}}\r\n                    </td>\r\n                    <td ng-if=\"(filters.type != null && (filters.type.id >= 1 && filters.type.id <= 5)) || (filters.logAgent != null && filters.logAgent.BizTalkLogAgent)\">\r\n\t\t\t\t\t\t<div class=\"flex f");
            // Each badge shows only when its value is truthy, so an empty DynamicURI or
            // DefaultMessageType name hides that badge.
            WriteLiteral("lex-row\">\r\n\t\t\t\t\t\t\t<span class=\"badge badge-light\" ng-show=\"endPoint.IsActive\" title=\"Tracking Enabled\"><i class=\"far fa-map-location-dot\"></i></span>\r\n                            <span class=\"badge badge-light text-wrap text-left\" \r\n                                  ng-show=\"endPoint.DynamicURI && endPoint.DynamicURI != ''\" title=\"Dynamic URI\">\r\n                                <i class=\"far fa-link\"></i> {{endPoint.DynamicURI}}\r\n                            </span>\r\n                            <span class=\"badge badge-light text-wrap text-left\" \r\n                                  ng-show=\"endPoint.DefaultMessageType.Name && endPoint.DefaultMessageType.Name != ''\" title=\"Default Message Type Name\">\r\n                                <i class=\"far fa-file\"></i> {{endPoint.DefaultMessageType.Name}}\r\n                            </span>\r\n                        </div>\r\n                    </td>\r\n                    <td>\r\n                        {{endPoint.LogAgent.Name}}\r\n                    </td>\r\n");
            
            #nullable restore
            
            #line 285 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                     // Same AdministrationLogEvent check as the event headers, which keeps the
                     // cell count equal to the header count.
                     if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationLogEvent, _scopedSettings.Settings))
                    {
                        
            #line default
            #line hidden
            #nullable disable
            // The visible text uses logDateTimeFormat, and the tooltip uses the UTC-offset
            // variant. The N/A marker shows only when the value is strictly null.
            WriteLiteral("                        <td>\r\n                            <span ng-attr-title=\"First time for the Log Event to appear on this End Point:: {{logDateTimeFormatWithUtcOffset(endPoint.EventFirstSeen)}}\">{{logDateTimeFormat(endPoint.EventFirstSeen)}}<span ng-show=\"endPoint.EventFirstSeen===null\" class=\"text-black-20\">N/A</span></span>\r\n                        </td>\r\n                        <td>\r\n                            <span ng-attr-title=\"Last time for the Log Event to appear on this End Point:: {{logDateTimeFormatWithUtcOffset(endPoint.EventLastSeen)}}\">{{logDateTimeFormat(endPoint.EventLastSeen)}}<span ng-show=\"endPoint.EventLastSeen===null\" class=\"text-black-20\">N/A</span></span>\r\n                        </td>\r\n");
            
            #nullable restore
            
            #line 294 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                    }

            
            #line default
            #line hidden
            #nullable disable
            // Indentation before the row's custom metadata cells.
            WriteLiteral("\t\t\t\t\t");
            
            #nullable restore
            
            #line 295 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
               // Row cells for custom metadata, read from endPoint. They pair with the IsHeader
               // call in the header.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart
                {
                    NgModel = "endPoint",
                }));

            
            #line default
            #line hidden
            #nullable disable
            // Line break before the optional action cell.
            WriteLiteral("\r\n");
            
            #nullable restore
            
            #line 298 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                     // ActionsForRepository gates the whole action cell, including the dropdown
                     // and the checkbox.
                     if (Html.IsPermitted(Permissions.PermissionObjectTypes.ActionsForRepository, _scopedSettings.Settings))
                    {
                        
            #line default
            #line hidden
            #nullable disable
            // Right-aligned action cell that does not wrap.
            WriteLiteral("                        <td class=\"table-col-md-action text-right align-middle text-nowrap\">\r\n");
            
            #nullable restore
            
            #line 300 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                             // The article badge needs the DocumentArticle permission in addition.
                             if (Html.IsPermitted(Permissions.PermissionObjectTypes.DocumentArticle, _scopedSettings.Settings))
                            {
                                
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 302 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                           // The badge is keyed by endPoint.EndPointId and its count comes from
                           // articleBadge.count for that id.
                           Write(await Html.PartialAsync("Parts/ArticleBadgePart", new ArticleBadgePart("endPoint.EndPointId", "articleBadge.count(endPoint.EndPointId)")));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 302 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                                                                                                                         
                            }

            
            #line default
            #line hidden
            #nullable disable
            // data-boundary="window" lets the dropdown position itself against the window rather
            // than the scrolling table wrapper.
            WriteLiteral("                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                    ");
            
            #nullable restore
            
            #line 307 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                // Shared repository menu entries for the row, bound to endPoint.
                                Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.Base.BasePart
                                    {
                                        NgModel = "endPoint"
                                    }));

            
            #line default
            #line hidden
            #nullable disable
            // Starts the View link, whose href is assembled by the attribute calls below.
            WriteLiteral("\r\n    \r\n                                    <a class=\"dropdown-item\"");
            // The href is written in two parts: a path resolved on the server and a literal
            // Angular placeholder. Example: if the action resolves to /Repository/EndPoint, a row
            // with id 5 links to /Repository/EndPoint/5 after interpolation.
            BeginWriteAttribute("href", " href=\"", 20005, "\"", 20073, 2);
            // isLiteral false, so the resolved path is HTML-encoded when written.
            WriteAttributeValue("", 20012, Url.Action("EndPoint", "Repository"), 20012, 37, false);
#nullable restore
#line 312 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
// isLiteral true, so the placeholder is written as is for Angular to interpolate in the browser.
WriteAttributeValue("", 20049,"/{{endPoint.EndPointId}}", 20049, 24, true);

#line default
#line hidden
#nullable disable
            // Closes the href attribute's quote.
            EndWriteAttribute();
            // Finishes the View link.
            WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
            
            #nullable restore
            
            #line 316 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                     // Edit links appear only with AdministrationEndPoint.
                                     if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationEndPoint, _scopedSettings.Settings))
                                    {
                                        
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 318 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                         // Inside the administration area the edit link uses the
                                         // Admin controller's EndPoint action with the id
                                         // appended.
                                         if (Html.IsAdministrationArea())
                                        {
                                        
            #line default
            #line hidden
            #nullable disable
            // Starts the administration edit link.
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            // Two-part href: the Admin path, then the id placeholder.
            BeginWriteAttribute("href", " href=\"", 20602, "\"", 20665, 2);
            // The server-resolved Admin path, HTML-encoded.
            WriteAttributeValue("", 20609, Url.Action("EndPoint", "Admin"), 20609, 32, false);
#nullable restore
#line 320 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
// The literal id placeholder.
WriteAttributeValue("", 20641,"/{{endPoint.EndPointId}}", 20641, 24, true);

#line default
#line hidden
#nullable disable
            // Closes the href quote.
            EndWriteAttribute();
            // Finishes the administration edit link.
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
            
            #nullable restore
            
            #line 323 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                        }
                                        else
                                        {
                                        
            #line default
            #line hidden
            #nullable disable
            // Outside the administration area the link is built from the Repository controller
            // instead.
            WriteLiteral("                                            <a class=\"dropdown-item\"");
            // Two-part href: the Repository path, then the EndPoint id Edit suffix.
            BeginWriteAttribute("href", " href=\"", 21016, "\"", 21089, 2);
            // An empty action name resolves against the Repository controller, and the literal
            // suffix supplies the rest of the path.
            WriteAttributeValue("", 21023, Url.Action("", "Repository"), 21023, 28, false);
#nullable restore
#line 326 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
// Appends /EndPoint/{{id}}/Edit for Angular to fill in.
WriteAttributeValue("", 21051,"/EndPoint/{{endPoint.EndPointId}}/Edit", 21051, 38, true);

#line default
#line hidden
#nullable disable
            // Closes the href quote.
            EndWriteAttribute();
            // Finishes the repository edit link.
            WriteLiteral(">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
            
            #nullable restore
            
            #line 329 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                        }
                                    }

            
            #line default
            #line hidden
            #nullable disable
            // Indentation before the export entry.
            WriteLiteral("                                    ");
            
            #nullable restore
            
            #line 331 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                // Export entry for this row, built from the endPoint variable.
                                Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("endPoint", true)));

            
            #line default
            #line hidden
            #nullable disable
            // Line break after the export entry.
            WriteLiteral("\r\n");
            
            #nullable restore
            
            #line 332 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                     // Row documentation entries, under the same condition as the
                                     // batch documentation action.
                                     if (canDocumentInArticle)
                                    {
                                        
            #line default
            #line hidden
            #nullable disable
            // Both entries show only when endPointArticle.canDocument(endPoint) is truthy. runPort
            // documents the port, while run defines or changes the article for routes through the
            // end point. Each has a data-testid for tests.
            WriteLiteral("                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"endPointArticle.canDocument(endPoint)\" ng-click=\"endPointArticle.runPort(endPoint.EndPointId)\" title=\"Generate the Snippet that documents this port: its configuration, shared by every Integration Article whose routes go through it\" data-testid=\"endpoint-row-document-port\">\r\n                                            <i class=\"far fa-fw fa-block-quote\"></i> Document this port\r\n                                        </a>\r\n                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"endPointArticle.canDocument(endPoint)\" ng-click=\"endPointArticle.run(endPoint.EndPointId)\" title=\"Define and generate the BizTalk Integration Article of the routes through this End Point, or change the routes of an existing one\" data-testid=\"endpoint-row-document-in-article\">\r\n                                            <i class=\"far fa-fw fa-file-circle-plus\"></i> Document the integration\r\n   ");
            // Closes the second documentation entry.
            WriteLiteral("                                     </a>\r\n");
            
            #nullable restore
            
            #line 341 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                    }
                                    
            
            #line default
            #line hidden
            #nullable disable
            // Divider before the diagram menu.
            WriteLiteral("    \r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
            
            #nullable restore
            
            #line 344 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                // Diagram menu entries for entity EndPoint, keyed by
                                // endPoint.EndPointId. They are written for every row, whatever
                                // the mapping flag.
                                Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("EndPoint", "endPoint.EndPointId")));

            
            #line default
            #line hidden
            #nullable disable
            // Whitespace before the optional row actions.
            WriteLiteral("\r\n    \r\n");
            
            #nullable restore
            
            #line 346 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                     // The divider and the row delete, restore and hard delete
                                     // actions need AdministrationEndPoint.
                                     if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationEndPoint, _scopedSettings.Settings))
                                    {
                                        
            #line default
            #line hidden
            #nullable disable
            // Divider written only together with the row actions.
            WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
            
            #nullable restore
            
            #line 348 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                   // Protected is true for EndPointId 0, which blocks its deletion
                                   // with the given reason. Hard delete passes a one-element array
                                   // to hardDelete.confirm, and only for administrators.
                                   Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("endPoint")
                                        {
                                            Protected = "endPoint.EndPointId==0",
                                            ProtectedReason = "The default End Point can't be deleted.",
                                            HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([endPoint])" : null
                                        }));

            
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 353 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                    }

            
            #line default
            #line hidden
            #nullable disable
            // Closes the dropdown menu and the button group.
            WriteLiteral("                                </div>\r\n                            </div>\r\n");
            
            #nullable restore
            
            #line 356 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                             // The per-row selection checkbox uses the same permission as the
                             // selection header, so the checkboxes and the batch menu appear
                             // together.
                             if (Html.IsPermitted(Permissions.PermissionObjectTypes.AdministrationEndPoint, _scopedSettings.Settings))
                            {
                                // Inline wrapper that keeps the checkbox vertically aligned with
                                // the button.
                                WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
                                
            #line default
            #line hidden
            #nullable disable
            
            #nullable restore
            
            #line 359 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                                // Registers the row under endPoint.EndPointId for multi-selection.
                                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new WithSelectedRowPart
                                        {
                                            Row = "endPoint",
                                            RowId = "endPoint.EndPointId"
                                        }));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the checkbox wrapper.
            WriteLiteral("\r\n                                </span>\r\n");
            
            #nullable restore
            
            #line 363 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                            }

            
            #line default
            #line hidden
            #nullable disable
            // Closes the action cell.
            WriteLiteral("                        </td>\r\n");
            
            #nullable restore
            
            #line 365 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                    }

            
            #line default
            #line hidden
            #nullable disable
            // Closes the row template, the table and its responsive wrapper.
            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            
            #nullable restore
            
            #line 370 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
// Pagination count labelled End Point, inside the block hidden when no items exist.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("End Point")));

            
            #line default
            #line hidden
            #nullable disable
            // Closes the block that is shown only when numberOfItems > 0.
            WriteLiteral("\r\n</div>\r\n ");
            
            #nullable restore
            
            #line 372 "..\..\Views\Shared\Admin\Repository\EndPointsPartial.cshtml"
                // No-results panel reading tableData and numberOfItems, so it is the counterpart
                // of the hidden table block. Its id is endpoints.
                Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart()
{
    NgModel = "tableData",
    DisplayName = "End Points",
    Id = "endpoints",
    NumberOfItems = "numberOfItems"
}));

            
            #line default
            #line hidden
            #nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected request-scoped settings. Every IsPermitted call reads its Settings, so it must
        /// be set before ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; }
        /// <summary>
        /// Injected model expression provider, available to tag helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Injected URL helper. It resolves every Url.Action path and is passed into
        /// NameViewEditUrl.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        /// <summary>
        /// Injected view component helper for the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        /// <summary>
        /// Injected JSON helper for the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// HTML helper typed to FilterViewModel. Partial rendering, encoding, and the permission,
        /// role and feature checks all go through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.FilterViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
