/*
 * Renders the icon picker dialog as HTML for a Razor page typed to StandardViewModal, and leaves
 * all of its behaviour to an AngularJS controller that the markup binds. ExecuteAsync writes the
 * output strictly top to bottom: the outer modal element, whose id, ng-init and aria-labelledby
 * come from the model, then a shared header partial, a sidebar of category groups, a main area
 * that switches between an upload panel and a search-and-grid view, a footer and a small style
 * block. Only ModalId and JSManager are filled in on the server. Every other value is an Angular
 * expression evaluated in the browser against the controller's scope, so the functions and fields
 * named in the markup are the contract with that controller. Warning 1591, the compiler warning
 * for public members without XML doc comments, is switched off for the whole file.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Authorization.Policies;

    #line default
    #line hidden
    /// <summary>
    /// Tags the class with the view path it renders, so the view engine can match a request for
    /// that view to this type.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/IconPickerModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_IconPickerModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    {
        /// <summary>
        /// Properties marked with RazorInject are filled from the request's services when the page
        /// is activated, before ExecuteAsync runs; the private setters leave that activation as the
        /// only writer.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; }
        /// <summary>
        /// Writes every piece of markup in document order to the page's output, and the header
        /// partial is the only asynchronous step it awaits.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The dialog starts hidden with display:none, so it stays invisible until the modal
            // script shows it.
            WriteLiteral("\r\n<div class=\"modal\"");
            // Opens a conditional attribute with a single value part (the final argument). With
            // one part, a null value leaves out the whole id attribute rather than writing an
            // empty one.
            BeginWriteAttribute("id", " id=\"", 83, "\"", 102, 1);
#nullable restore
#line 1 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
// The false flag marks ModalId as a dynamic value, so it is HTML-encoded as it is written rather
// than copied raw.
WriteAttributeValue("", 88, Model.ModalId, 88, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // ng-controller gives everything inside this element the scope of
            // iconPickerModalController, which is where every binding and ng-click below is
            // resolved.
            WriteLiteral(" style=\"display:none;\"\r\n     ng-controller=\"iconPickerModalController\"");
            // Builds ng-init from six parts, as the final argument says: three server values or
            // fragments and three literal fragments that are joined with no separators between
            // them.
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 173, "\"", 262, 6);
#nullable restore
#line 4 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
// For example, a JSManager of "pageMgr" and a ModalId of "iconPicker" produce
// ng-init="pageMgr.setModal(init('iconPicker',pageMgr));", so the scope's init runs first and its
// result is handed to the manager.
WriteAttributeValue("", 189, Model.JSManager, 189, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 207, ".setModal(init('", 207, 16, true);
#nullable restore
#line 4 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
// ModalId lands inside a single-quoted string in the Angular expression, while JSManager is used
// twice as a bare expression, so JSManager must name something the scope can resolve.
WriteAttributeValue("", 223, Model.ModalId, 223, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 239, "',", 239, 2, true);
#nullable restore
#line 4 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
WriteAttributeValue("", 241, Model.JSManager, 241, 18, false);

#line default
#line hidden
#nullable disable
            // Closes both the init call and the setModal call and ends the statement, which keeps
            // the assembled expression balanced.
            WriteAttributeValue("", 259, "));", 259, 3, true);
            EndWriteAttribute();
            // Exactly one of the two fullscreen classes is applied, depending on
            // modal.isMaximized. A tabindex of -1 lets script give the dialog focus while keeping
            // it out of the Tab order.
            WriteLiteral("\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     tabindex=\"-1\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 385, "\"", 417, 1);
#nullable restore
#line 6 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
// Reuses ModalId, encoded the same way as the id attribute.
WriteAttributeValue("", 403, Model.ModalId, 403, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Opens the extra-large dialog and content wrappers, which the footer literal closes
            // at the end.
            WriteLiteral(">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 9 "D:\a\Gallerel\Gallerel\Gallerel.WebClientCore\Views\Shared\Modals\IconPickerModal.cshtml"
       // Renders the shared header partial with the same model. PartialAsync returns HTML content,
       // so Write outputs it without encoding it a second time.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            // The markup is written as consecutive literal chunks that sometimes break mid-word,
            // and only their joined text matters. Groups are tracked by group.type, so two groups
            // with the same type would make ng-repeat throw a duplicate error. The "|| undefined"
            // makes ng-attr-title leave out the title when the group has none.
            WriteLiteral(@"
            <div class=""modal-body p-0"">
                <div class=""d-flex"" style=""min-height: 400px; max-height: calc(100vh - 200px);"">
                    <!-- Sidebar — grouped categories with collapsible headers -->
                    <div class=""border-right bg-white icon-picker-sidebar"" style=""min-width: 220px; max-width: 250px; overflow-y: auto;"">
                        <div class=""p-2"">
                            <div ng-repeat=""group in categoryGroups track by group.type"" class=""mb-2"">
                                <button class=""btn btn-sm btn-block text-left font-weight-bold""
                                                                                type=""button""
                                                                                ng-click=""toggleCategoryGroup(group)""
                                                                                ng-attr-title=""{{group.title || undefined}}""
                                                                           ");
            // The count badge appears only when getGroupTotalCount(group) is above zero, and its
            // tooltip also reports how many categories the group holds. The caret character
            // switches on group.expanded through ng-bind.
            WriteLiteral(@"     aria-expanded=""{{group.expanded}}"">
                                    <i class=""{{group.icon}} fa-fw""></i>
                                    {{group.groupName}}
                                    <span class=""badge badge-pill badge-info ml-1""
                                                                                    ng-if=""getGroupTotalCount(group) > 0""
                                                                                    title=""{{getGroupTotalCount(group)}} icons in {{group.categories.length}} categories"">{{getGroupTotalCount(group)}}</span>
                                                                <span class=""icon-group-caret-text float-right mt-1""
                                                                      ng-bind=""group.expanded ? '▾' : '▸'""></span>
                                </button>
                                <div ng-show=""group.expanded"" class=""ml-2 icon-group-categories"">
                                    <div ng-repeat=""cat in g");
            // Categories are keyed by type plus slug, and selection compares both, so the same
            // slug under two sources stays distinct. In the custom group, the category whose slug
            // matches editingCategory.originalSlug swaps its normal row for the rename card below.
            WriteLiteral(@"roup.categories track by (cat.type + ':' + cat.slug)"" class=""mb-1"">
                                        <div ng-if=""!(group.type === 'custom' && editingCategory && editingCategory.originalSlug === cat.slug)"" class=""d-flex align-items-center"">
                                            <button class=""btn btn-sm btn-block text-left text-truncate flex-fill""
                                                    data-category-key=""{{cat.type + ':' + cat.slug}}""
                                                    ng-class=""{'btn-primary': selectedCategory.type === cat.type && selectedCategory.slug === cat.slug, 'btn-light': !(selectedCategory.type === cat.type && selectedCategory.slug === cat.slug)}""
                                                    ng-click=""selectCategory(cat)""
                                                    title=""{{cat.displayName}}"">
                                                <i class=""{{cat.icon}} fa-fw""></i>
                                                <span>{{cat.di");
            WriteLiteral(@"splayName}}</span>
                                                <span class=""badge badge-pill float-right mt-1""
                                                      ng-class=""{'badge-light': selectedCategory.type === cat.type && selectedCategory.slug === cat.slug, 'badge-secondary': !(selectedCategory.type === cat.type && selectedCategory.slug === cat.slug)}"">
                                                    {{cat.count}}
                                                </span>
                                                                <span class=""ml-1 text-success""
                                                                    ng-if=""selectedCategory.type === cat.type && selectedCategory.slug === cat.slug""
                                                                    aria-hidden=""true"">✓</span>
                                            </button>
                                            <button type=""button""
                                                    class=""b");
            // The rename pen appears only in the custom group and passes $event to
            // startRenameCategory together with the category.
            WriteLiteral(@"tn-link btn-sm text-muted p-0 ml-2""
                                                    ng-if=""group.type === 'custom'""
                                                    ng-click=""startRenameCategory(cat, $event)""
                                                    title=""Rename category"">
                                                <i class=""far fa-pen fa-xs""></i>
                                            </button>
                                        </div>
                                        <div ng-if=""group.type === 'custom' && editingCategory && editingCategory.originalSlug === cat.slug""
                                             class=""card card-body p-2 border-primary"">
                                            <label class=""small font-weight-bold mb-1"">Rename category</label>
                                            <input type=""text""
                                                   class=""form-control form-control-sm""
                                              ");
            // Keydown uses short-circuit && so that Enter calls saveRenameCategory and Escape
            // calls cancelRenameCategory, while any other key does nothing. The input is locked
            // while a rename request is in flight.
            WriteLiteral(@"     ng-model=""editingCategory.newName""
                                                   ng-disabled=""isCategoryRenameInFlight""
                                                   ng-keydown=""$event.key === 'Enter' && saveRenameCategory($event); $event.key === 'Escape' && cancelRenameCategory($event);""
                                                   autofocus />
                                            <div class=""small text-muted mt-2"">
                                                Updates {{editingCategory.iconCount}} custom icon(s). Empty categories disappear automatically.
                                            </div>
                                            <div class=""small text-danger mt-1"" ng-if=""categoryRenameError"">{{categoryRenameError}}</div>
                                            <div class=""mt-2"">
                                                <button type=""button""
                                                        class=""btn btn-primary btn-sm mr-2""
      ");
            // Save stays disabled during a request and for a blank or whitespace-only name: "  "
            // trims to an empty string, which is falsy.
            WriteLiteral(@"                                                  ng-click=""saveRenameCategory($event)""
                                                        ng-disabled=""isCategoryRenameInFlight || !editingCategory.newName || !editingCategory.newName.trim()"">
                                                    <span ng-if=""isCategoryRenameInFlight"" class=""spinner-border spinner-border-sm mr-1"" role=""status"" aria-hidden=""true""></span>
                                                    Save
                                                </button>
                                                <button type=""button""
                                                        class=""btn btn-secondary btn-sm""
                                                        ng-click=""cancelRenameCategory($event)""
                                                        ng-disabled=""isCategoryRenameInFlight"">
                                                    Cancel
                                                </button>
     ");
            // One upload button per custom group. When hasStagedUploadChoices() is true, the label
            // switches to an import count, so three staged icons read "Add from XML (3)".
            WriteLiteral(@"                                       </div>
                                        </div>
                                    </div>
                                    <!-- Upload button — one per Custom group -->
                                    <button class=""btn btn-sm btn-outline-primary btn-block mt-1""
                                            ng-if=""group.type === 'custom'""
                                            ng-click=""showUploadPanel()"">
                                        <i class=""far fa-fw"" ng-class=""hasStagedUploadChoices() ? 'fa-file-import' : 'fa-plus'""></i>
                                        {{hasStagedUploadChoices() ? ('Add from XML (' + stagedIcons.length + ')') : 'Upload icon'}}
                                    </button>
                                </div>
                            </div>
                        </div>
                    </div>
                    <!-- Main Content Area -->
                    <div class=""flex-fill d-flex fle");
            // The upload panel and the search-and-grid view are toggled by uploadPanel.visible
            // with ng-show, so both stay in the DOM and keep their state. The ng-hide class
            // already present on the header icons keeps both hidden until Angular evaluates their
            // ng-show.
            WriteLiteral(@"x-column"" style=""overflow: hidden;"">
                        <!-- INLINE UPLOAD PANEL -->
                        <div ng-show=""uploadPanel.visible"" data-testid=""icon-upload-panel"" class=""p-4"" style=""flex: 1; overflow-y: auto;"">
                            <div class=""card"">
                                <div class=""card-header"">
                                    <h5 class=""mb-0"">
                                        <span class=""ng-hide"" ng-show=""uploadPanel.mode === 'staged'""><i class=""far fa-fw mr-1 fa-file-import""></i></span><span class=""ng-hide"" ng-show=""uploadPanel.mode !== 'staged'""><i class=""far fa-fw mr-1 fa-upload""></i></span>
                                        {{uploadPanel.mode === 'staged' ? 'Add icon from imported XML' : 'Upload custom SVG icon'}}
                                    </h5>
                                </div>
                                <div class=""card-body"">
                                    <div class=""form-group"" ng-if=""uploadPanel.mode === 'sta");
            // The staged icon list appears only in 'staged' mode. Items are tracked by $index, so
            // repeated entries are allowed, and selection is by position through
            // selectStagedUploadIcon.
            WriteLiteral(@"ged'"">
                                        <label>Select icon from XML</label>
                                        <div class=""row"">
                                            <div class=""col-md-6"" ng-repeat=""icon in stagedIcons track by $index"">
                                                   <div class=""card mb-2""
                                                       ng-class=""{'border-primary': uploadPanel.selectedStagedIndex === $index}""
                                                       style=""cursor:pointer;""
                                                       ng-click=""selectStagedUploadIcon($index)"">
                                                    <div class=""card-body py-2 px-3 d-flex align-items-center"">
                                                        <img ng-src=""{{getStagedPreviewDataUri(icon.SvgContent)}}""
                                                             alt=""Imported icon {{$index + 1}}""
                                                      ");
            // Unnamed staged icons fall back to a one-based label, so index 0 reads "Import Icon
            // 1".
            WriteLiteral(@"       style=""width:24px;height:24px;object-fit:contain;""
                                                             class=""mr-2"" />
                                                        <div class=""small text-truncate"">{{icon.Name || ('Import Icon ' + ($index + 1))}}</div>
                                                    </div>
                                                </div>
                                            </div>
                                        </div>
                                    </div>

                                    <div class=""form-group"">
                                        <label for=""icon-upload-name-input"">Display name</label>
                                        <input type=""text"" class=""form-control"" id=""icon-upload-name-input""
                                               data-testid=""icon-upload-name""
                                               ng-model=""uploadPanel.name""
                                               placehold");
            // The category picker binds option.value and filters choices by label against the
            // typed search text. The category is optional, so an empty selection is allowed.
            WriteLiteral(@"er=""Enter a display name for the icon""
                                               ng-disabled=""uploadPanel.isUploading"" />
                                    </div>
                                    <div class=""form-group"">
                                        <label for=""icon-upload-category-select"">Category <span class=""text-muted font-weight-normal"">(optional)</span></label>
                                        <ui-select ng-model=""uploadPanel.categorySelection"" theme=""bootstrap"" input-id=""icon-upload-category-select""
                                                   data-testid=""icon-upload-category"" ng-disabled=""uploadPanel.isUploading"">
                                            <ui-select-match placeholder=""Select a category..."">{{$select.selected.label}}</ui-select-match>
                                            <ui-select-choices repeat=""option.value as option in uploadCategoryOptions | filter: {label: $select.search}"">{{option.label}}</ui-select-choices>
                  ");
            // The free-text category field is shown only when the selection equals the '__new__'
            // value. Because it uses ng-show, newCategoryName survives switching away from that
            // option and back.
            WriteLiteral(@"                      </ui-select>
                                        <input type=""text"" class=""form-control mt-2""
                                               id=""icon-upload-category-new-input""
                                               ng-show=""uploadPanel.categorySelection === '__new__'""
                                               ng-model=""uploadPanel.newCategoryName""
                                               placeholder=""Enter a new category name""
                                               ng-disabled=""uploadPanel.isUploading"" />
                                        <small class=""form-text text-muted"">Choose an existing category or create a new one for this imported icon.</small>
                                    </div>

                                    <div class=""form-group"" ng-if=""uploadPanel.mode !== 'staged'"">
                                        <label>SVG file</label>
                                        <input type=""file"" class=""form-control-file""");
            // The file picker exists only outside 'staged' mode. It uses a plain onchange because
            // ngModel does not bind file inputs, so onFileSelected runs outside an Angular digest.
            // It also relies on angular.element(...).scope(), which returns nothing when Angular
            // debug info is disabled.
            WriteLiteral(@"
                                               id=""icon-upload-file-input""
                                               accept="".svg,image/svg+xml""
                                               onchange=""angular.element(this).scope().onFileSelected(this)""
                                               ng-disabled=""uploadPanel.isUploading"" />
                                    </div>

                                    <div class=""small text-muted mb-2"" ng-if=""uploadPanel.mode === 'staged'"">
                                        Selected icon is uploaded to the Custom icon library and will be available for future use.
                                    </div>

                                    <div ng-show=""uploadPanel.error"" data-testid=""icon-upload-error""
                                         class=""alert alert-danger mt-2"" role=""alert"">
                                        <i class=""far fa-triangle-exclamation mr-1""></i> {{uploadPanel.error}}
                                  ");
            // Whether the Upload button is enabled depends only on canSubmitUpload(). The two
            // ng-show spans swap the spinner and the normal label on uploadPanel.isUploading.
            WriteLiteral(@"  </div>
                                    <div class=""mt-3"">
                                        <button type=""button"" class=""btn btn-primary mr-2""
                                                data-testid=""icon-upload-submit""
                                                ng-disabled=""!canSubmitUpload()""
                                                ng-click=""doUpload()"">
                                            <span ng-show=""uploadPanel.isUploading"">
                                                <span class=""spinner-border spinner-border-sm mr-1"" role=""status"" aria-hidden=""true""></span>
                                                Uploading…
                                            </span>
                                            <span ng-show=""!uploadPanel.isUploading"">
                                                <i class=""far fa-upload mr-1""></i> Upload
                                            </span>
                                        </button>
       ");
            // Cancel is locked during an upload, so hideUploadPanel cannot run mid-request. The
            // search bar hides whenever the panel is visible.
            WriteLiteral(@"                                 <button type=""button"" class=""btn btn-secondary""
                                                ng-click=""hideUploadPanel()""
                                                ng-disabled=""uploadPanel.isUploading"">
                                            Cancel
                                        </button>
                                    </div>
                                </div>
                            </div>
                        </div>
                        <!-- Search Bar -->
                        <div class=""p-3 border-bottom"" ng-show=""!uploadPanel.visible"">
                            <div class=""input-group"">
                                <div class=""input-group-prepend"">
                                    <span class=""input-group-text""><i class=""far fa-magnifying-glass""></i></span>
                                </div>
                                <input type=""text"" class=""form-control""
                                      ");
            // The clear button sets searchQuery itself and then calls onSearchChange, because
            // ng-change fires only on edits typed into the input and not when the model is
            // assigned.
            WriteLiteral(@" placeholder=""Search icons by name...""
                                       ng-model=""searchQuery""
                                       ng-change=""onSearchChange()"" />
                                <div class=""input-group-append"" ng-if=""searchQuery"">
                                    <button class=""btn btn-outline-secondary"" ng-click=""searchQuery = ''; onSearchChange();"">
                                        <i class=""far fa-xmark""></i>
                                    </button>
                                </div>
                            </div>
                            <div class=""small text-muted mt-2"" ng-if=""currentSelectedIcon"">
                                <strong>Current icon:</strong>
                                <span ng-if=""isCurrentIconFontAwesome()"">
                                    <span class=""mr-1"" ng-bind-html=""IconHelper.getIcon(getCurrentSelectedFaClass())""></span>
                                    {{currentSelectedIcon.iconReference}}
         ");
            // The retired badge and its note start hidden through the ng-hide class and show only
            // when currentAzureIcon.retired is set, with retiredIn used as the label text.
            WriteLiteral(@"                       </span>
                                <span ng-if=""!isCurrentIconFontAwesome()"">
                                    {{currentSelectedIcon.iconReference || 'None'}}
                                </span>
                                <span class=""badge badge-warning ml-1 ng-hide"" ng-show=""currentAzureIcon.retired"" data-testid=""icon-picker-current-retired"">Retired in {{currentAzureIcon.retiredIn}}</span>
                                <div class=""ng-hide"" ng-show=""currentAzureIcon.retired"" data-testid=""icon-picker-current-retired-note"">
                                    Microsoft no longer offers this icon, so the picker does not list it. It still shows wherever it is used; pick another icon to replace it.
                                </div>
                            </div>
                        </div>
                        <!-- Loading State -->
                        <div class=""text-center p-5"" ng-if=""isLoading"" ng-show=""!uploadPanel.visible"">
           ");
            // Each state block below combines ng-if for its own condition with ng-show on
            // !uploadPanel.visible, so it is both built on demand and hidden while the upload
            // panel is open.
            WriteLiteral(@"                 <div class=""spinner-border text-muted"" role=""status"" style=""width:2rem; height:2rem;"">
                                <span class=""sr-only"">Loading...</span>
                            </div>
                            <p class=""text-muted mt-2"">Loading icons...</p>
                        </div>
                        <!-- Empty State: no category selected and no search -->
                        <div class=""text-center p-5"" ng-if=""!isLoading && filteredIcons.length === 0 && !selectedCategory && !searchQuery"" ng-show=""!uploadPanel.visible"">
                            <i class=""far fa-icons fa-3x text-muted mb-3""></i>
                            <p class=""text-muted"">Select a category from the sidebar, or use the search box to find icons across all sources.</p>
                            <p class=""text-muted small"">Click an icon to select it, then press <strong>Use</strong>. Double-clicking an icon uses it right away.</p>
                        </div>
                      ");
            // The three empty states are mutually exclusive when filteredIcons is empty. With a
            // category selected and searchQuery "abc", only the no-results message shows, because
            // the other two both require an empty searchQuery.
            WriteLiteral(@"  <!-- Empty State: search with no results -->
                        <div class=""text-center p-5"" ng-if=""!isLoading && filteredIcons.length === 0 && searchQuery"" ng-show=""!uploadPanel.visible"">
                            <i class=""far fa-icons fa-3x text-muted mb-3""></i>
                            <p class=""text-muted"">No icons match ""<strong>{{searchQuery}}</strong>""</p>
                            <p class=""text-muted small mt-3"">
                                <i class=""far fa-lightbulb mr-1""></i> Missing an icon that should be available by default?
                                <a href=""https://portal.example/support/"" target=""_blank"" rel=""noopener noreferrer"">Let us know</a> and we'll look into adding it.
                            </p>
                        </div>
                        <!-- Empty State: category selected but no results -->
                        <div class=""text-center p-5"" ng-if=""!isLoading && filteredIcons.length === 0 && selectedCategory && !searchQuery"" n");
            // The grid appears only with at least one filtered icon. Its plain onscroll wraps the
            // scope lookup in a function that calls onIconGridScroll only when the scope and that
            // handler both exist, passing the browser's event, and it runs outside a digest.
            WriteLiteral(@"g-show=""!uploadPanel.visible"">
                            <i class=""far fa-icons fa-3x text-muted mb-3""></i>
                            <p class=""text-muted"" ng-if=""selectedCategory.type === 'custom'"">
                                No custom icons uploaded yet.
                            </p>
                            <p class=""text-muted"" ng-if=""selectedCategory.type !== 'custom'"">
                                No icons available in this category.
                            </p>
                        </div>
                        <!-- Icon Grid -->
                        <div class=""p-3 icon-picker-grid"" style=""overflow-y: auto; flex: 1;"" ng-if=""!isLoading && filteredIcons.length > 0"" ng-show=""!uploadPanel.visible"" onscroll=""(function(s){ if (s && s.onIconGridScroll) { s.onIconGridScroll(event); } })(angular.element(this).scope())"">
                            <!-- Delete confirmation banner -->
                            <div ng-if=""deletingIcon"" class=""alert alert-danger d-flex a");
            // The delete banner appears while deletingIcon is set. Grid items are tracked by
            // canonicalIconKey(icon), so that key must be unique across filteredIcons or ng-repeat
            // throws.
            WriteLiteral(@"lign-items-center mb-3"" role=""alert"">
                                <i class=""far fa-triangle-exclamation mr-2""></i>
                                <span class=""flex-fill"">Delete <strong>{{deletingIcon.displayName}}</strong>? This cannot be undone.</span>
                                <button type=""button"" class=""btn btn-danger btn-sm mr-2"" ng-click=""executeDeleteIcon($event)"">
                                    <i class=""far fa-trash-can mr-1""></i> Delete
                                </button>
                                <button type=""button"" class=""btn btn-secondary btn-sm"" ng-click=""cancelDeleteIcon($event)"">
                                    Cancel
                                </button>
                            </div>
                            <div class=""d-flex flex-wrap"">
                                  <div ng-repeat=""icon in filteredIcons track by canonicalIconKey(icon)""
                                     class=""text-center p-2 m-1 rounded cursor-pointer icon-pic");
            // A single click only selects an icon. Double-click selects again and then calls
            // useSelectedIcon, so the chosen icon is set right before it is used.
            // data-origin-category falls back to iconSource when an icon has no category.
            WriteLiteral(@"ker-item""
                                     ng-class=""{'border border-primary bg-light': isSelected(icon)}""
                                     ng-click=""selectIcon(icon)""
                                     ng-dblclick=""selectIcon(icon); useSelectedIcon()""
                                     style=""width: 90px; cursor: pointer;""
                                    title=""{{getIconTooltip(icon)}}""
                                    data-origin-category=""{{icon.category || icon.iconSource}}"">
                                    <!-- Azure / Custom icon (SVG image) -->
                                    <img ng-if=""icon.imageUrl""
                                         ng-src=""{{icon.imageUrl}}""
                                         alt=""{{icon.displayName}}""
                                         style=""width: 40px; height: 40px; object-fit: contain;"" />
                                    <!-- Font Awesome icon -->
                                    <div ng-if=""icon.faClass""
     ");
            // An icon renders as an image when it has imageUrl and as a Font Awesome glyph when it
            // has faClass. The inline editor appears only for the custom icon whose iconReference
            // matches editingIcon, and it stops clicks so they do not select the icon.
            WriteLiteral(@"                                    style=""width: 40px; height: 40px; display: inline-flex; align-items: center; justify-content: center;"">
                                        <i class=""{{icon.faClass}} fa-2x""></i>
                                    </div>
                                    <!-- Inline rename for custom icons -->
                                    <div ng-if=""icon.iconSource === 'custom' && editingIcon && editingIcon.iconReference === icon.iconReference"" ng-click=""$event.stopPropagation()"">
                                        <input type=""text"" class=""form-control form-control-sm mt-1"" style=""font-size: 0.7em;""
                                               ng-model=""editingIcon.newName""
                                               ng-keydown=""$event.key === 'Enter' && saveRenameIcon($event); $event.key === 'Escape' && cancelRenameIcon($event);""
                                               autofocus />
                                        <div class=""mt-1"">
       ");
            // The name line uses the exact inverse of the editor's condition, so each tile shows
            // either the rename input or the display name, never both.
            WriteLiteral(@"                                     <button type=""button"" class=""btn btn-success btn-sm p-0 px-1"" ng-click=""saveRenameIcon($event)"" title=""Save""><i class=""far fa-check""></i></button>
                                            <button type=""button"" class=""btn btn-secondary btn-sm p-0 px-1"" ng-click=""cancelRenameIcon($event)"" title=""Cancel""><i class=""far fa-xmark""></i></button>
                                        </div>
                                    </div>
                                    <!-- Normal display name -->
                                    <div ng-if=""!(icon.iconSource === 'custom' && editingIcon && editingIcon.iconReference === icon.iconReference)""
                                         class=""small text-truncate mt-1"" style=""font-size: 0.7em;"">
                                        {{icon.displayName}}
                                    </div>
                                    <!-- Rename/Delete actions for custom icons -->
                                    <div ");
            // Rename and delete are offered only on custom icons that are not being edited, and
            // clicks on them are stopped from reaching the tile. The source badge appears only
            // while isSearchActive is set.
            WriteLiteral(@"ng-if=""icon.iconSource === 'custom' && !(editingIcon && editingIcon.iconReference === icon.iconReference)""
                                         class=""icon-picker-actions mt-1"" ng-click=""$event.stopPropagation()"">
                                        <button type=""button"" class=""btn btn-link btn-sm p-0 mr-1 text-muted"" title=""Rename"" ng-click=""startRenameIcon(icon, $event)"">
                                            <i class=""far fa-pen fa-xs""></i>
                                        </button>
                                        <button type=""button"" class=""btn btn-link btn-sm p-0 text-muted"" title=""Delete"" ng-click=""confirmDeleteIcon(icon, $event)"">
                                            <i class=""far fa-trash-can fa-xs text-danger""></i>
                                        </button>
                                    </div>
                                                                        <span ng-if=""isSearchActive""
                                                 ");
            // Maps iconSource to a badge label and colour. Any source other than the four listed
            // reads "Custom", so 'staged' gives "Import" in green and an unknown value gives
            // "Custom".
            WriteLiteral(@"                                   class=""badge badge-light""
                                                                                    style=""font-size:9px;""
                                                                                    ng-class=""{'badge-info': icon.iconSource === 'azure', 'badge-primary': icon.iconSource === 'mermaid', 'badge-warning': icon.iconSource === 'fontawesome', 'badge-success': icon.iconSource === 'staged', 'badge-secondary': icon.iconSource === 'custom'}"">
                                                                                {{icon.iconSource === 'azure' ? 'Azure' : (icon.iconSource === 'mermaid' ? 'Mermaid' : (icon.iconSource === 'fontawesome' ? 'FA' : (icon.iconSource === 'staged' ? 'Import' : 'Custom')))}}
                                                                        </span>
                                </div>
                            </div>
");
            // The Azure usage note appears for a selected category of type 'azure', or during a
            // search whose results include Azure icons, and it uses azurePackDescription when one
            // is set.
            WriteLiteral(@"                            <div class=""mt-2 small text-muted"" data-testid=""icon-picker-azure-terms""
                                 ng-if=""(selectedCategory && selectedCategory.type === 'azure') || (isSearchActive && searchHasAzureIcons)"">
                                <i class=""far fa-circle-info mr-1"" aria-hidden=""true""></i>
                                <span ng-if=""azurePackDescription""><strong>{{azurePackDescription}}</strong> from Microsoft.</span>
                                <span ng-if=""!azurePackDescription""><strong>Azure icons</strong> from Microsoft.</span>
                                Microsoft permits them in architecture diagrams, training material and documentation. Keep each icon as drawn (no cropping, flipping, rotating or distorting),
                                and use it only for the Microsoft service it stands for. This also applies to diagrams you export or share. Microsoft recommends the service's name near the icon in a diagram.
                                S");
            // The terms link uses azurePack.termsUrl when the pack provides one, and otherwise a
            // fixed default address. The custom-upload licence reminder shows only in a custom
            // category, while the general third-party line always shows.
            WriteLiteral(@"ee <a ng-href=""{{(azurePack && azurePack.termsUrl) || 'https://learn.microsoft.com/azure/architecture/icons/'}}"" target=""_blank"" rel=""noopener noreferrer"">Microsoft's icon terms</a>.
                            </div>
                            <div class=""mt-2 small text-muted"" ng-if=""selectedCategory && selectedCategory.type === 'custom'"">
                                <i class=""far fa-circle-info mr-1"" aria-hidden=""true""></i>
                                When uploading custom SVG icons, ensure you have the right to use and share them under the owner's license terms.
                            </div>
                            <div class=""mt-1 small text-muted"">
                                Third-party icons may have separate licensing terms.
                            </div>
                        </div>
                    </div>
                </div>
            </div>
");
            // Use stays disabled until pickedIcon is set, and Close calls modal.close(true). The
            // styles keep each icon's rename and delete buttons at zero opacity until the pointer
            // hovers over that icon.
            WriteLiteral("            <div class=\"modal-footer\">\r\n                <button type=\"button\" class=\"btn btn-success\" ng-disabled=\"!pickedIcon\" ng-click=\"useSelectedIcon()\" data-testid=\"icon-picker-use\"><i class=\"fas fa-fw fa-check\"></i> Use</button>\r\n                <button type=\"button\" class=\"btn btn-primary\" ng-click=\"modal.close(true)\"><i class=\"fas fa-fw fa-xmark\"></i> Close</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<style>\r\n    .icon-group-categories {\r\n        padding-top: 8px;\r\n    }\r\n\r\n    .icon-group-caret-text {\r\n        width: 1rem;\r\n        display: inline-block;\r\n        text-align: center;\r\n        color: #64748b;\r\n        font-size: 0.95rem;\r\n        line-height: 1;\r\n    }\r\n\r\n    .icon-picker-item:hover {\r\n        background-color: rgba(0, 123, 255, 0.1);\r\n        border: 1px solid rgba(0, 123, 255, 0.3);\r\n    }\r\n\r\n    .icon-picker-actions {\r\n        opacity: 0;\r\n        transition: opacity 0.15s;\r\n    }\r\n\r\n    .icon-picker-item:hover .icon-picker-actions {\r\n        opacity: 1;\r\n   ");
            // Closes the style rule and the style block, which ends the page output.
            WriteLiteral(" }\r\n</style>\r\n");
        }
    }
}
#pragma warning restore 1591
