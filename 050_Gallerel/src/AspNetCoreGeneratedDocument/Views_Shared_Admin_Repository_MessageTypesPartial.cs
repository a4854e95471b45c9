/*
 * Renders the message type list section of an admin page as HTML with AngularJS bindings: the
 * confirm, hard-delete, reindex and retention modals come first, then a filter bar, a sortable
 * paged table and a no-results panel. ExecuteAsync writes literal markup and partial views
 * strictly in document order. Each permission-gated block asks the injected scoped settings about
 * the current user at render time, so which modals, columns and menu items exist depends on
 * EnterpriseMessageTypeManage, MessageTypeView, MessageTypeManage, ArticleView and administrator
 * status. The server only decides which markup is sent. Loading, selecting, saving and sorting all
 * happen in the Angular scope through shared names such as filters, tableParams, retention,
 * selectedMessageTypes and multiCheck, which this markup and the partials must agree on.
 */
namespace AspNetCoreGeneratedDocument
{
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Models;
    using static Gallerel.WebClientCore.Extensions.HtmlExtensions;

    /// <summary>
    /// Registers the page under the view path that view and partial lookups resolve. The second
    /// attribute makes hot reload create a fresh instance when metadata changes.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/MessageTypesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_MessageTypesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FilterViewModel>
    {
        /// <summary>
        /// Emits the whole section top to bottom, awaiting each partial before writing the next
        /// piece, so the order of Write and WriteLiteral calls is exactly the order of the
        /// resulting HTML. Moving a call moves its markup. Splitting a literal can leave an element
        /// unclosed, because several tags are opened in one call and closed in a later one.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // The delete, restore and with-selected modals go out only for users with
            // EnterpriseMessageTypeManage. Without them, the matching menu items further down have
            // no dialog to open, which is why the same check guards those items too.
            if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
            {
                // The {{selectedMessageType.Name}} placeholder is not filled on the server.
                // Angular interpolates it when the dialog is shown, so the scope must set
                // selectedMessageType before opening the modal. The Yes button runs
                // deleteMessageType() in that scope.
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Message Type: <strong>{{selectedMessageType.Name}}</strong>? ", YesClick = "deleteMessageType()" }));
                // Same dialog pattern as delete, with its own id so both can exist on the page at
                // once. Yes calls restoreMessageType().
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Message Type: <strong>{{selectedMessageType.Name}}</strong>?", YesClick = "restoreMessageType()" }));
                // ItemHref is built from the current controller plus "/{{item.id}}", and Angular
                // completes it per item. For example, an action URL of /Admin/MessageType and an
                // item id of 7 gives /Admin/MessageType/7. ShowTags and selectDirectorTags tie
                // these modals to the same tag selector that the filter bar and row tag buttons
                // use.
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedModalsPart("Message Type") {ItemHref=Url.Action("MessageType",Html.CurrentController())+"/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags"}));
            }

            // The permanent-delete and reindex dialogs are administrator-only, matching the
            // administrator-only Hard delete and Reindex actions added to the batch menu and row
            // menu below.
            if (Html.IsAdministrator())
            {
                // ApiRoute "MessageTypes" and the entity names are handed to the shared
                // hard-delete modal so it can word its text and pick its route. The client-side
                // controller is reached as hardDeleteModalManager.
                Write(await Html.PartialAsync("Modals/_RepositoryHardDeleteModal", new Gallerel.WebClientCore.Models.Modals.RepositoryHardDeleteModal{ModalId = "RepositoryHardDeleteModal", Title="Permanently Delete Message Types", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", JSManager = "hardDeleteModalManager", EntityName="Message Type", EntityNamePlural="Message Types", ApiRoute="MessageTypes"}));
                // The reindex dialog is driven by reindexModalManager. The reindex and
                // reindexMultiple calls emitted later are expected to open it.
                Write(await Html.PartialAsync("Modals/ReindexModal", new Gallerel.WebClientCore.Models.Modals.ReindexModal{ModalId = "ReindexModal", AriaLabelledBy="reindexModal", Title="Reindex Message Types", JSManager = "reindexModalManager" }));
            }

            WriteLiteral("\r\n\r\n");

            // The retention editor and its warning dialog share the manage permission used for the
            // Edit Retention menu and batch entries, so users who cannot open the editor never
            // receive its markup.
            if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
            {
                // Shown before saving when the new retention would shorten what is kept. Its Yes
                // button calls confirmConfigureRetention(), so the actual save goes through that
                // function rather than straight from the form.
                Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalConfigureRetention", AriaLabelledBy = "ConfirmModalConfigureRetention", Title = "Configure Retention", Text = "<div class='alert alert-danger'>The retention configuration of one or more Message Type will be <strong>reduced</strong> if you proceed. This <strong>may cause data loss</strong>.</div>Are you sure you want to edit the retention configuration for the selected Message Types?", YesClick = "confirmConfigureRetention()" }));
                // Opens the retention modal. The title adds the name only when exactly one message
                // type is selected, and the close icon runs closeRetentionModal() instead of
                // relying on Bootstrap dismissal. The body then uses ng-if rather than ng-show, so
                // for a given selection count either the single card or the multi-mode card
                // exists, never both.
                WriteLiteral("    <div class=\"modal\" tabindex=\"-1\" id=\"retentionModal\">\r\n        <div class=\"modal-dialog modal-lg\">\r\n            <div class=\"modal-content\">\r\n                <div class=\"modal-header\">\r\n                    <h5 class=\"modal-title\">\r\n                        <i class=\"far fa-fw fa-box-archive\"></i> Edit Retention\r\n                        <span ng-show=\"selectedMessageTypes.length==1\"> for {{selectedMessageTypes[0].Name}}</span>\r\n                    </h5>\r\n                    <a class=\"close ml-0 pl-2\" style=\"line-height:1.3em\" ng-click=\"closeRetentionModal();\" >\r\n                        <i class=\"fas fa-xmark\"></i>\r\n                    </a>\r\n                </div>\r\n                <div class=\"modal-body\">\r\n                    <div ng-if=\"selectedMessageTypes.length == 1\">\r\n                        <div class=\"card card-body\">\r\n                            ");
                // Single-selection form. It binds retention.consolidate just like the Consolidate
                // tab, but under the form name "Single". The footer Save button checks
                // retentionForms.Single.$valid and calls saveRetentionConsolidate(), so editing
                // one type reuses the consolidate save path. Both forms sharing one model is only
                // sound because ng-if keeps them from coexisting.
                Write(await Html.PartialAsync("Parts/MessageTypeRetentionPart", new  Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart { NgModel = "retention.consolidate", JSManager = "", PermittedCreateOrModify = null, Form = "Single", FormName = "" }));
                // Closes the single card and builds the three-tab card for more than one
                // selection. Tabs switch through Bootstrap's data-toggle="tab" on the pane ids,
                // with Consolidate active by default. Each tab has its own form and Save button.
                WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"card\" ng-if=\"selectedMessageTypes.length > 1\">\r\n                        <div class=\"card-header\">\r\n                            <div class=\"nav nav-tabs card-header-tabs\">\r\n                                <a class=\"nav-item nav-link active\" data-toggle=\"tab\" href=\"#retention-consolidate\">\r\n                                    <span class=\"fa-layers fa-fw\">\r\n                                        <i class=\"far fa-arrow-up-to-line\" data-fa-transform=\"down-6 shrink-0.5\"></i>\r\n                                        <i class=\"far fa-arrow-down-to-line\" data-fa-transform=\"up-6 shrink-0.5\"></i>\r\n                                    </span>\r\n                                    Consolidate\r\n                                </a>\r\n                                <a class=\"nav-item nav-link\" data-toggle=\"tab\" href=\"#retention-grouped\"><i class=\"fad fa-diagram-nested fa-fw\"></i> Grouped</a>\r\n                                <a class" +
                    "=\"nav-item nav-link\" data-toggle=\"tab\" href=\"#retention-all\"><i class=\"far fa-list fa-fw\"></i> Individual</a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n                            <div class=\"tab-content\">\r\n                                <div id=\"retention-consolidate\" class=\"tab-pane active\">\r\n                                    <p>Consolidating will set the retention of <strong>all</strong> selected message types \r\n                                    to the <strong>same values</strong>, specified below.</p>\r\n                                    <div class=\"card card-body\">\r\n                                        ");
                // Consolidate form, named "Consolidate". Its Save button below checks
                // retentionForms.Consolidate.$valid, so this Form value and that expression must
                // change together.
                Write(await Html.PartialAsync("Parts/MessageTypeRetentionPart", new  Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart { NgModel = "retention.consolidate", JSManager = "", PermittedCreateOrModify = null, Form="Consolidate", FormName = "" }));
                // Starts the consolidate footer: the count of affected types, a plural "s" only
                // above one, and a name list whose Angular call is assembled over the next few
                // writes.
                WriteLiteral("\r\n                                    </div>\r\n                                    <div class=\"d-flex justify-content-between px-1 mt-3\">\r\n                                        <div style=\"width:1%;\" class=\"flex-grow-1\">\r\n                                            {{selectedMessageTypes.length}} affected Message Type<span ng-show=\"selectedMessageTypes.length>1\">s</span><br />\r\n                                            <span ng-bind-html=\"listOfMessageTypeNames(selectedMessageTypes,");
                // The next three writes put the Admin MessageType action URL inside single quotes
                // as the second argument. The attribute ends up as
                // listOfMessageTypeNames(selectedMessageTypes, '/Admin/MessageType'); when the
                // action resolves to that path.
                WriteLiteral(" \'");
                Write(Url.Action("MessageType", "Admin"));
                WriteLiteral("\'");
                // The Save button's look follows retention.consolidate.status. A status of 0 shows
                // Save, 1 Saving with a spinner, 2 Saved and 3 Error, with red styling instead of
                // green. The disabled class is added while the form is invalid or a save is in
                // flight (status 1). The Grouped tab then repeats one collapsible card per entry
                // of retention.grouped.
                WriteLiteral(");\" class=\"expandOnHover\"></span>\r\n                                        </div>\r\n                                        <div>\r\n                                            <button class=\"btn btn-success text-nowrap\" \r\n                                                    ng-class=\"{disabled:!retentionForms.Consolidate.$valid || retention.consolidate.status==1, 'btn-success':retention.consolidate.status!=3, 'btn-danger':retention.consolidate.status==3}\" \r\n                                                    ng-click=\"saveRetentionConsolidate();\">\r\n                                                <span ng-show=\"retention.consolidate.status==0\"><i class=\"far fa-floppy-disk fa-fw\"></i> Save</span>\r\n                                                <span ng-show=\"retention.consolidate.status==1\"><i class=\"far fa-code-commit fa-spin fa-fw\"></i> Saving...</span>\r\n                                                <span ng-show=\"retention.consolidate.status==2\"><i class=\"far fa-check fa-fw\"></i> Saved!</span>\r\n                " +
                    "                                <span ng-show=\"retention.consolidate.status==3\"><i class=\"far fa-triangle-exclamation fa-fw\"></i> Error!</span>\r\n                                            </button>\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                <div id=\"retention-grouped\" class=\"tab-pane\">\r\n                                    <p>This grouped list allows you to edit the retention configuration for several Message Types - which are currently using identical configurations - simultaneously.\r\n                                    <br /><small>(To move a Message Type from one group to another, go to the Individual tab and edit that specific Message Type first)</small></p>\r\n                                    <hr />\r\n                                    <div class=\"card mb-3\" ng-repeat=\"grp in retention.grouped\">\r\n                                        <div class=\"card-header clickable collapsed\" dat" +
                    "a-toggle=\"collapse\" data-target=\"#retentionGroupedCollapse{{grp.key}}\">\r\n                                            <div class=\"card-title mb-0\">\r\n                                                <div class=\"float-right accordion-icon collapseClosed ml-2\">\r\n                                                    <i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i>\r\n                                                </div>\r\n                                                <div class=\"float-right accordion-icon collapseOpened ml-2\">\r\n                                                    <i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i>\r\n                                                </div>\r\n                                                <span class=\"badge badge-secondary mr-2 mt-1 float-right\">\r\n                                                    <i class=\"far fa-fw fa-file\"></i> {{grp.list.length}} Message Type<span ng-show=\"grp.list.length>1\">s</span>\r\n                                                </span>\r\n            " +
                    "                                    <span title=\"Events\">\r\n                                                    <i class=\"far fa-fw fa-envelope-open-text text-50\"></i> <span ng-bind-html=\"daysToKeep(grp.messageType.DaysToKeepEvents)\"></span>\r\n                                                </span> \r\n                                                <span title=\"Context\">\r\n                                                    <i class=\"far fa-fw fa-key text-50\"></i> <span ng-bind-html=\"daysToKeep(grp.messageType.DaysToKeepContext)\"></span>\r\n                                                </span> \r\n                                                <span title=\"Bodies\">\r\n                                                    <i class=\"far fa-fw fa-file-code text-50\"></i> <span ng-bind-html=\"daysToKeep(grp.messageType.DaysToKeepBodies)\"></span>\r\n                                                </span>\r\n                                            </div>\r\n                                        </div>\r\n                       " +
                    "                 <div class=\"collapse\" id=\"retentionGroupedCollapse{{grp.key}}\">\r\n                                            <div class=\"card-body\">\r\n                                                ");
                // Per-group form named by grp.key inside the "grouped" form set. The group's Save
                // button reads retentionForms.grouped[grp.key].$valid, so keys must be unique per
                // group. The key is also used in the collapse element id, so it has to be usable
                // inside an HTML id.
                Write(await Html.PartialAsync("Parts/MessageTypeRetentionPart", new  Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart { NgModel = "grp", JSManager = "", PermittedCreateOrModify = null, Form = "grouped", FormName="grp.key" }));
                // Group footer with the same count-plus-names block as Consolidate, but listing
                // grp.list.
                WriteLiteral("\r\n                                            </div>\r\n                                            <div class=\"card-footer d-flex justify-content-between\">\r\n                                                <div style=\"width:1%;\" class=\"flex-grow-1\">\r\n                                                    {{grp.list.length}} affected Message Type<span ng-show=\"grp.list.length>1\">s</span><br />\r\n                                                    <span ng-bind-html=\"listOfMessageTypeNames(grp.list,");
                WriteLiteral(" \'");
                // Same quoted Admin MessageType URL as the consolidate list, this time passed with
                // grp.list.
                Write(Url.Action("MessageType", "Admin"));
                WriteLiteral("\'");
                // The group Save button follows grp.status with the same 0 to 3 meanings and calls
                // saveRetentionGrouped(grp). The Individual tab then repeats one card per
                // retention.list item, with collapse ids built from $index. Those ids stay unique
                // within the list but shift if the list is reordered.
                WriteLiteral(")\" class=\"expandOnHover\"></span>\r\n                                                </div>\r\n                                                <div>\r\n                                                    <button class=\"btn btn-success text-nowrap\" \r\n                                                            ng-class=\"{disabled:!retentionForms.grouped[grp.key].$valid || grp.status==1, 'btn-success':grp.status!=3, 'btn-danger':grp.status==3}\" \r\n                                                            ng-click=\"saveRetentionGrouped(grp);\">\r\n                                                        <span ng-show=\"grp.status==0\"><i class=\"far fa-floppy-disk fa-fw\"></i> Save</span>\r\n                                                        <span ng-show=\"grp.status==1\"><i class=\"far fa-code-commit fa-spin fa-fw\"></i> Saving...</span>\r\n                                                        <span ng-show=\"grp.status==2\"><i class=\"far fa-check fa-fw\"></i> Saved!</span>\r\n                                                        " +
                    "<span ng-show=\"grp.status==3\"><i class=\"far fa-triangle-exclamation fa-fw\"></i> Error!</span>\r\n                                                    </button>\r\n                                                </div>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                <div id=\"retention-all\" class=\"tab-pane\">\r\n                                    <p>This list allows you to edit the retention configuration for each individual Message Type separately.</p>\r\n                                    <hr />\r\n                                    <div class=\"card mb-3\" ng-repeat=\"item in retention.list\">\r\n                                        <div class=\"card-header clickable collapsed\" data-toggle=\"collapse\" data-target=\"#retentionListCollapse{{$index}}\">\r\n                                            <div class=\"card-title mb-0\">\r\n                                 " +
                    "               <div class=\"float-right accordion-icon collapseClosed ml-2\">\r\n                                                    <i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i>\r\n                                                </div>\r\n                                                <div class=\"float-right accordion-icon collapseOpened ml-2\">\r\n                                                    <i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i>\r\n                                                </div>\r\n                                                <span title=\"Message Type Name\">\r\n                                                    <i class=\"far fa-fw fa-file\"></i> {{item.Name}}\r\n                                                </span>\r\n                                                (<span title=\"Events\">\r\n                                                    <i class=\"far fa-fw fa-envelope-open-text text-50\"></i> <span ng-bind-html=\"daysToKeep(item.messageType.DaysToKeepEvents)\"></span>\r\n                        " +
                    "                        </span> \r\n                                                <span title=\"Context\">\r\n                                                    <i class=\"far fa-fw fa-key text-50\"></i> <span ng-bind-html=\"daysToKeep(item.messageType.DaysToKeepContext)\"></span>\r\n                                                </span> \r\n                                                <span title=\"Bodies\">\r\n                                                    <i class=\"far fa-fw fa-file-code text-50\"></i> <span ng-bind-html=\"daysToKeep(item.messageType.DaysToKeepBodies)\"></span>\r\n                                                </span>)\r\n                                            </div>\r\n                                        </div>\r\n                                        <div class=\"collapse\" id=\"retentionListCollapse{{$index}}\">\r\n                                            <div class=\"card-body\">\r\n                                                ");
                // Per-item form inside the "list" form set, named by item.MessageTypeId. The
                // item's Save button reads retentionForms.list[item.MessageTypeId].$valid, so the
                // id must be unique among listed items.
                Write(await Html.PartialAsync("Parts/MessageTypeRetentionPart", new  Gallerel.WebClientCore.Models.Parts.MessageTypeRetentionPart { NgModel = "item", JSManager = "", PermittedCreateOrModify = null, Form = "list", FormName="item.MessageTypeId" }));
                // Closes the tabs and adds the modal footer. Its Save button exists only for a
                // single selection, because multi-selection saves happen inside each tab, and it
                // drives the same retention.consolidate status as the Consolidate tab. Cancel
                // always calls closeRetentionModal().
                WriteLiteral("\r\n                                            </div>\r\n                                            <div class=\"card-footer text-right\">\r\n                                                <button class=\"btn btn-success text-nowrap\" \r\n                                                        ng-class=\"{disabled:!retentionForms.list[item.MessageTypeId].$valid || item.status==1, 'btn-success':item.status!=3, 'btn-danger':item.status==3}\" \r\n                                                        ng-click=\"saveRetentionList(item);\">\r\n                                                    <span ng-show=\"item.status==0\"><i class=\"far fa-floppy-disk fa-fw\"></i> Save</span>\r\n                                                    <span ng-show=\"item.status==1\"><i class=\"far fa-code-commit fa-spin fa-fw\"></i> Saving...</span>\r\n                                                    <span ng-show=\"item.status==2\"><i class=\"far fa-check fa-fw\"></i> Saved!</span>\r\n                                                    <span ng-show=\"item.sta" +
                    "tus==3\"><i class=\"far fa-triangle-exclamation fa-fw\"></i> Error!</span>\r\n                                                </button>\r\n                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"modal-footer\">\r\n                    <div class=\"btn-group\">\r\n                        <button class=\"btn btn-success text-nowrap\" \r\n                                ng-class=\"{disabled:!retentionForms.Single.$valid || retention.consolidate.status==1, 'btn-success':retention.consolidate.status!=3, 'btn-danger':retention.consolidate.status==3}\" \r\n                                ng-click=\"saveRetentionConsolidate();\"\r\n                                ng-if=\"selectedMessageTypes.length==1\">\r\n                            <span ng-show=\"retention.consolidate.statu" +
                    "s==0\"><i class=\"far fa-floppy-disk fa-fw\"></i> Save</span>\r\n                            <span ng-show=\"retention.consolidate.status==1\"><i class=\"far fa-code-commit fa-spin fa-fw\"></i> Saving...</span>\r\n                            <span ng-show=\"retention.consolidate.status==2\"><i class=\"far fa-check fa-fw\"></i> Saved!</span>\r\n                            <span ng-show=\"retention.consolidate.status==3\"><i class=\"far fa-triangle-exclamation fa-fw\"></i> Error!</span>\r\n                        </button>\r\n                        <button class=\"btn btn-primary\" ng-click=\"closeRetentionModal();\"><i class=\"fas fa-fw fa-xmark\"></i> Cancel</button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
            }

            WriteLiteral("\r\n");
            // Always rendered, whatever the permissions. Its apiCalls manager is the place where
            // outcomes of the modal actions above can be shown.
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel {JSManager="apiCalls" }));
            WriteLiteral("\r\n\r\n");

            // Read once and reused for the scope flag, the component-type filter and the row icon,
            // so all three agree within one render.
            bool hasMapify = Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify);
            if (hasMapify)
            {
                // Sets hasMapify in the Angular scope through a hidden element. When the feature
                // is inactive nothing is emitted, and the scope value is left to the client
                // script.
                WriteLiteral("    <div ng-init=\"hasMapify = true\" class=\"d-none\"></div>\r\n");
            }

            // The filter-text element is opened but not closed here: the optional ng-init
            // attribute is written next, and the closing ">" follows after it.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n        <div class=\"n-filter-item n-filter-text\" ");
            if (Model.HasFilter)
            {
                // Seeds filters.filter with the server-side filter. The value goes through
                // Html.JsonSafe before being wrapped in single quotes inside the double-quoted
                // attribute, and the whole attribute is omitted when the model has no filter.
                WriteLiteral("ng-init=\"filters.filter=\'" + Html.JsonSafe(Model.Filter) + "\'\"");
            }
            WriteLiteral(">\r\n            ");
            // Every filter partial binds into the one "filters" object, which is what the table's
            // data source is expected to read.
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart{NgModel = "filters"}));
            WriteLiteral("\r\n        </div>\r\n");
            if (hasMapify)
            {
                WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-messagetypes-visualtype\">\r\n                ");
                // Component-type filter, offered only when Mapify is active. It uses its own
                // selector director, separate from the tag one.
                Write(await Html.PartialAsync("Parts/Filters/ComponentType", new Gallerel.WebClientCore.Models.Parts.Filters.ComponentTypePart{NgModel = "filters", SelectDirector = "selectDirectorComponentTypes"}));
                WriteLiteral("\r\n            </div>\r\n");
            }
            WriteLiteral("        <div class=\"n-filter-item\">\r\n            ");
            // Multi-select tag filter. selectDirectorTags is shared with the with-selected tag
            // modal and the row tag buttons, so all three work against one tag selector instance.
            Write(await Html.PartialAsync("Parts/Filters/Tag", new Gallerel.WebClientCore.Models.Parts.Filters.TagPart{NgModel = "filters", SelectDirector="selectDirectorTags", IsMultiple=true}));
            WriteLiteral("\r\n        </div>\r\n        <div class=\"n-filter-item n-filter-auto\">\r\n            ");
            // Drives filters.includeDeleted, which also decides whether the deleted-status column
            // appears in the header and rows.
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart{NgModel = "filters", DisplayName = "Message Types"}));
            WriteLiteral("\r\n        </div>\r\n\t\t");
            // Custom metadata filters go to filters.customMetaDatas for message-type repositories.
            // The same part type renders the matching header (IsHeader) and the per-row cells, so
            // those three stay aligned.
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart { NgModel = "filters.customMetaDatas", RepositoryTypes= CustomMetaDataRepositoryTypes.MessageTypes }));
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            // Loading and error panel for the table data. It exposes the item count as
            // numberOfItems, which both the table wrapper below and the no-results part at the end
            // read.
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager="tableData", ShowLoadingNumberOfItemsVariable="numberOfItems" }));
            // The wrapper starts with the ng-hide class so the table stays hidden until Angular
            // evaluates numberOfItems > 0. Without that class, an empty table would flash before
            // the scripts run. ng-table binds it to tableParams with a custom pager template.
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <thead>\r\n                <tr>\r\n\t\t\t\t\t\r\n\t\t\t\t\t");
            // Header for the deleted-status column. Its NgIf matches the ng-if on the first body
            // cell, so the header and row cell counts stay equal whether or not deleted items are
            // included.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="IsDeleted", Text="", Title="Is Deleted", NgIf = "filters.includeDeleted"}));
            WriteLiteral("\r\n\t\t\t\t\t");
            // Name column header, flagged to include changed and created information.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{IsNameWithChangedCreated = true}));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Text="Tags", Title="Tags"}));
            WriteLiteral("\r\n\t\t\t\t\t");
            // Description and Encoding headers are hidden below the large breakpoint, as are their
            // body cells, so the columns line up at every width.
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="Description", Text="Description", Title="Description", Class="text-left sortable d-none d-lg-table-cell text-nowrap align-top"}));
            WriteLiteral("\r\n\t\t\t\t\t");
            Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="MessageEncodingType", Text="Encoding", Title="The encoding the message bodies are read with", Class="text-left sortable d-none d-lg-table-cell text-nowrap align-top"}));
            // Days-to-keep header with three n-sort badges. Each sorts tableParams by one
            // retention field: events, context or bodies.
            WriteLiteral("\r\n\r\n                    <th title=\"Days to keep\">\r\n\t                    <div class=\"d-flex flex-column\" style=\"gap:4px;\">\r\n\t\t                    <div class=\"d-flex flex-row\">\r\n\t\t\t                    Days to keep\r\n\t\t                    </div>\r\n\t\t                    <div class=\"d-flex flex-row flex-nowrap\" style=\"gap:2px;\">\r\n\t\t\t                    <n-sort n-sort-by=\"DaysToKeepEvents\" ng-model=\"tableParams\" n-sort-badge title=\"Sort by Days to keep events\"><i class=\"far fa-envelope-open-text\"></i> Events</n-sort>\r\n\t\t\t                    <n-sort n-sort-by=\"DaysToKeepContext\" ng-model=\"tableParams\" n-sort-badge title=\"Sort by Days to keep context\"><i class=\"far fa-key\"></i> Context</n-sort>\r\n\t\t\t                    <n-sort n-sort-by=\"DaysToKeepBodies\" ng-model=\"tableParams\" n-sort-badge title=\"Sort by Days to keep bodies\"><i class=\"far fa-file-code\"></i> Bodies</n-sort>\r\n\t\t                    </div>\r\n\t                    </div>\r\n                    </th>\r\n\r\n");

            // The four size and first/last-seen headers depend on MessageTypeView. The body cells
            // use the identical check, which keeps the header and row column counts equal.
            if (Html.IsPermitted(PermissionObjectTypes.MessageTypeView, _scopedSettings.Settings))
            {
                // Sorts by MaxSeenSize, the largest primary body ever recorded.
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="MaxSeenSize",Text="Max Body Size",Title = "The size of the largest primary body ever seen for a Log Event of this Message Type, since forever. Only the primary body is measured, any additional bodies on the Log Event are ignored.", Class="text-left sortable align-top"}));
                // Sorts by MaxSeenRecentSize. The row cell marks it in red when the value exceeds
                // the configured body size limit.
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="MaxSeenRecentSize",Text="Max Recent Body Size",Title = "The size of the largest primary body seen for this Message Type within the 'Days to keep Bodies' retention window. Once the Log Event behind the value ages past that window the value falls back to 0 and starts over from the next Log Event. When Bodies are never removed this is the same as Max Body Size.", Class="text-left sortable align-top"}));
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="EventFirstSeen",Text="First Event", Class="text-left sortable align-top"}));
                Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart{Sortable="EventLastSeen",Text="Last Event", Class="text-left sortable align-top"}));
            }

            WriteLiteral("\t\t\t\t\t");
            // Header cells for the custom metadata columns, matching the cells written for each
            // row.
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart",  new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart{ IsHeader = true }));
            WriteLiteral("\r\n");

            // The header for the action column goes out with either manage permission, like the row
            // action cell; its with-selected batch menu requires EnterpriseMessageTypeManage.
            if (Html.IsPermitted(PermissionObjectTypes.MessageTypeManage, _scopedSettings.Settings) || Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
            {
                WriteLiteral("\t\t\t\t\t\t<th>\r\n");

                // Batch actions are gathered in the order they are added: tags first, then
                // delete/restore, then Edit Retention, then the administrator-only Reindex.
                var actions = new List<Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction>
                {
                    Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchManageTags("batch.tags")
                };
                // Delete and restore are always added. A hard-delete action name is passed only
                // for administrators; other users get null, leaving permanent delete out.
                actions.AddRange(Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction.BatchDeleteRestore("batch", "Delete", "Restore", Html.IsAdministrator() ? "hardDelete" : null));

                // Opens the retention modal for every row checked in multiCheck, which the modal
                // then handles in its multi-selection tabs.
                actions.Add(new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction
                {
                    Label = "Edit Retention",
                    IconClass = "far fa-fw fa-gears",
                    NgClick = "editRetentionMultiple(multiCheck.selected())"
                });

                // Reindex is added last and only for administrators, in step with the
                // administrator-only reindex modal above.
                if (Html.IsAdministrator())
                {
                    actions.Add(new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedAction
                    {
                        Label = "Reindex",
                        IconClass = "fal fa-fw fa-gear-complex-code",
                        NgClick = "reindexMultiple(multiCheck.selected())"
                    });
                }

                WriteLiteral("                            ");
                // The header partial renders the collected actions. Their NgClick strings run in
                // the Angular scope against multiCheck.selected() when clicked.
                if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedHeader", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedPart { Actions = actions }));
                WriteLiteral("\r\n\t\t\t\t\t\t</th>\r\n");
            }

            // Rows are keyed by MessageTypeId through "track by", so AngularJS rejects duplicate
            // ids in $data instead of rendering them. Deleted rows get the "deleted" class only
            // when IsDeleted is exactly true. The first cell exists only when deleted items are
            // included and shows either the Deleted or the Available badge.
            WriteLiteral("                </tr>\r\n            </thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"messageType in $data track by messageType.MessageTypeId\" ng-class=\"{'deleted':(messageType.IsDeleted == true)}\">\r\n                    <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                        <span class=\"badge badge-danger\" ng-show=\"messageType.IsDeleted\" title=\"This Message Type is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                        <span class=\"badge badge-success\" ng-show=\"!messageType.IsDeleted\" title=\"This Message Type is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                    </td>\r\n                    <td class=\"table-col-break-all\">\r\n");
            if (hasMapify)
            {
                // Shows the component-type icon only when the row has a component-type or own icon
                // reference. Rows with neither get no empty span.
                WriteLiteral("                            <span ng-if=\"messageType.ComponentTypeIconReference || messageType.IconReference\" style=\"margin-right: 4px;\" class=\"component-type-icon\" title=\"{{messageType.ComponentTypeName}}\">\r\n                                <component-type-icon type=\"messageType\" size=\"20\"></component-type-icon>\r\n                            </span>\r\n");
            }
            WriteLiteral("                        ");
            // Writes the name cell for the "messageType" row variable. It is given the manage
            // permission, the scoped settings and tableParams as the sort model, with ng sort-by
            // output turned on.
            Write(Html.NameViewEditUrl(Url, _scopedSettings.Settings, PermissionObjectTypes.EnterpriseMessageTypeManage, "messageType", sortBy: "tableParams", showNgSortBy: true));
            WriteLiteral("\r\n                    </td>\r\n                    <td>\r\n                        ");
            // Tag buttons for the row's Tags, using the shared tag selector director.
            Write(await Html.PartialAsync("Parts/Filters/TagButton", new Gallerel.WebClientCore.Models.Parts.TagsPart{NgModel="messageType.Tags",JSManager="selectDirectorTags"}));
            // Description and encoding cells are hidden below the large breakpoint like their
            // headers. The encoding is shown through the messageEncodingName filter, and each
            // retention value is rendered by daysToKeep() as HTML.
            WriteLiteral("\r\n                    </td>\r\n                    <td class=\"d-none d-lg-table-cell\">\r\n                        <div valrito-read-more valrito-text=\"{{messageType.Description}}\"></div>\r\n                    </td>\r\n                    <td class=\"d-none d-lg-table-cell text-nowrap\">{{messageType.MessageEncodingType | messageEncodingName}}</td>\r\n                    \r\n                    <td title=\"Days to keep\" class=\"text-left\">\r\n                        <div class=\"d-flex flex-row flex-nowrap\" style=\"gap:2px;\">\r\n                            <span class=\"badge badge-secondary\">\r\n                                <i class=\"far fa-envelope-open-text\"></i> \r\n                                <span ng-bind-html=\"daysToKeep(messageType.DaysToKeepEvents)\"></span>\r\n                            </span>\r\n                            <span class=\"badge badge-secondary\">\r\n                                <i class=\"far fa-key\"></i> \r\n                                <span ng-bind-html=\"daysToKeep(messageType.DaysToKeepContext)\"></span>\r\n    " +
                "                        </span>\r\n                            <span class=\"badge badge-secondary\">\r\n                                <i class=\"far fa-file-code\"></i> \r\n                                <span ng-bind-html=\"daysToKeep(messageType.DaysToKeepBodies)\"></span>\r\n                            </span>\r\n                        </div>\r\n                    </td>\r\n\r\n");

            // Same check as the header block, so these four cells appear exactly when their
            // headers do.
            if (Html.IsPermitted(PermissionObjectTypes.MessageTypeView, _scopedSettings.Settings))
            {
                // Within the recent-size cell exactly one span is visible: the plain value, or a
                // red warning badge when MaxSeenRecentSizeExceedsLimit is set. The badge carries
                // ng-hide so it cannot flash before Angular runs. Sizes are formatted in bytes
                // with one decimal. The first and last seen cells show N/A only for a strict null,
                // so an undefined value shows neither a date nor N/A.
                WriteLiteral("                        <td>\r\n                            <span class=\"text-nowrap\" ng-attr-title=\"The largest primary body ever seen for this Message Type: {{messageType.MaxSeenSize}} bytes\">\r\n                                {{messageType.MaxSeenSize | formatUnit:{unit:\"B\",numberOfDecimals:1} }}\r\n                            </span>\r\n                        </td>\r\n                        <td>\r\n                            <span class=\"text-nowrap\" ng-show=\"!messageType.MaxSeenRecentSizeExceedsLimit\"\r\n                                  ng-attr-title=\"The largest primary body seen for this Message Type within the retention window: {{messageType.MaxSeenRecentSize}} bytes\">\r\n                                {{messageType.MaxSeenRecentSize | formatUnit:{unit:\"B\",numberOfDecimals:1} }}\r\n                            </span>\r\n                            <span class=\"badge badge-danger ng-hide\" ng-show=\"messageType.MaxSeenRecentSizeExceedsLimit\"\r\n                                  ng-attr-title=\"A body of {{messageType.Max" +
                    "SeenRecentSize}} bytes was seen for this Message Type, which is larger than the System Parameter 'MessageProcessingMaxBodySize' allows. Logging Service cannot process Log Events with a body this large, they get Processing State Error and are never indexed.\">\r\n                                <i class=\"fas fa-fw fa-triangle-exclamation\"></i>\r\n                                {{messageType.MaxSeenRecentSize | formatUnit:{unit:\"B\",numberOfDecimals:1} }}\r\n                            </span>\r\n                        </td>\r\n                        <td>\r\n                            <span class=\"text-nowrap\" ng-attr-title=\"First time an Event with this Message Type was seen: {{logDateTimeFormatWithUtcOffset(messageType.EventFirstSeen)}}\">\r\n                                {{logDateTimeFormat(messageType.EventFirstSeen)}}\r\n                                <span ng-show=\"messageType.EventFirstSeen===null\" class=\"text-black-20\">N/A</span>\r\n                            </span>\r\n                        </td>\r\n                 " +
                    "       <td>\r\n                            <span class=\"text-nowrap\" ng-attr-title=\"Last time an Event with this Message Type was seen: {{logDateTimeFormatWithUtcOffset(messageType.EventLastSeen)}}\">\r\n                                {{logDateTimeFormat(messageType.EventLastSeen)}}\r\n                                <span ng-show=\"messageType.EventLastSeen===null\" class=\"text-black-20\">N/A</span>\r\n                            </span>\r\n                        </td>\r\n");
            }

            WriteLiteral("\t\t\t\t\t");
            // Per-row custom metadata cells read from the row object itself.
            Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new Gallerel.WebClientCore.Models.Parts.Filters.CustomMetaDataFilterPart { NgModel = "messageType" }));
            WriteLiteral("\r\n\r\n");

            // The action cell, holding the optional article badge, the Action dropdown and the row
            // selection checkbox, requires either manage permission, like the header action column.
            if (Html.IsPermitted(PermissionObjectTypes.MessageTypeManage, _scopedSettings.Settings) || Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
            {
                WriteLiteral("                        <td class=\"table-col-action text-right align-middle\">\r\n");
                if (Html.IsPermitted(PermissionObjectTypes.ArticleView, _scopedSettings.Settings))
                {
                    // The article badge is added only for users who may view articles. It is given
                    // the row id and the count expression articleBadge.count(...).
                    Write(await Html.PartialAsync("Parts/ArticleBadgePart",  new Gallerel.WebClientCore.Models.Parts.ArticleBadgePart("messageType.MessageTypeId", "articleBadge.count(messageType.MessageTypeId)")));
                }
                WriteLiteral("                            <div class=\"btn-group\">\r\n                                <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">Action</button>\r\n                                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                    ");
                // Shared repository menu entries for the row come first in the dropdown.
                Write(await Html.PartialAsync("Parts/RepositoryDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.Base.BasePart { NgModel = "messageType" }));
                WriteLiteral("\r\n\r\n                                    <a class=\"dropdown-item\" href=\"");
                // View always points to the Repository controller's MessageType action with the
                // row id appended by Angular. For example, /Repository/MessageType becomes
                // /Repository/MessageType/42 for id 42.
                Write(Url.Action("MessageType", "Repository"));
                WriteLiteral("/{{messageType.MessageTypeId}}\">\r\n                                        <i class=\"far fa-fw fa-eye\"></i> View\r\n                                    </a>\r\n");
                // Edit, Edit Retention, Reindex and Export are added only with
                // EnterpriseMessageTypeManage.
                if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
                {
                    // The Edit link shape depends on the area. In the administration area it is
                    // the Admin MessageType action plus "/{id}".
                    if (Html.IsAdministrationArea())
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item\" href=\"");
                        Write(Url.Action("MessageType", "Admin"));
                        WriteLiteral("/{{messageType.MessageTypeId}}\">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }
                    else
                    {
                        WriteLiteral("                                            <a class=\"dropdown-item\" href=\"");
                        // Outside the administration area, the Edit link is the Repository
                        // controller's base URL followed by "/MessageType/{id}/Edit". For id 42 it
                        // therefore ends in /MessageType/42/Edit.
                        Write(Url.Action("", "Repository"));
                        WriteLiteral("/MessageType/{{messageType.MessageTypeId}}/Edit\">\r\n                                                <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                            </a>\r\n");
                    }
                    // Opens the retention modal for this one row, which then shows the
                    // single-selection form.
                    WriteLiteral("                                        <a class=\"dropdown-item clickable\" ng-click=\"editRetention(messageType)\">\r\n                                            <i class=\"far fa-fw fa-box-archive\"></i> Edit Retention\r\n                                        </a>\r\n");
                    if (Html.IsAdministrator())
                    {
                        // Per-row reindex for administrators. The item shows only when IsDeleted
                        // is exactly false, so deleted rows, and rows where the flag is missing,
                        // do not offer it.
                        WriteLiteral("                                            <a class=\"dropdown-item dropdown-item-link\" ng-show=\"messageType.IsDeleted==false\" ng-click=\"reindex(messageType)\">\r\n                                                <i class=\"fal fa-fw fa-gear-complex-code\"></i> Reindex\r\n                                            </a>\r\n");
                    }
                    // Export button for the row object. The second constructor argument is true.
                    Write(await Html.PartialAsync("Export/ExportButton", new Gallerel.WebClientCore.Models.Parts.ExportButtonPart("messageType", true)));
                }
                WriteLiteral("\r\n                                    <div class=\"dropdown-divider\"></div>\r\n                                    ");
                // The Mapify diagram menu is given the entity kind "MessageType" and the row id
                // expression, and it is rendered for every user who reaches this menu.
                Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("MessageType", "messageType.MessageTypeId")));
                WriteLiteral("\r\n\r\n");
                // Row-level delete, restore and optional hard delete sit behind a divider, under
                // the same manage permission as the batch actions.
                if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
                {
                    WriteLiteral("                                        <div class=\"dropdown-divider\"></div>\r\n");
                    // Administrators get a hard-delete item that hands a one-element array holding
                    // this row to hardDelete.confirm, the same hardDelete action name used for the
                    // batch menu. For other users it is null.
                    Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("messageType") { HardDeleteNgClick = Html.IsAdministrator() ? "hardDelete.confirm([messageType])" : null }));
                }
                WriteLiteral("                                </div>\r\n                                ");
                // The per-row checkbox is identified by MessageTypeId. The with-selected actions
                // in the header operate on the rows checked here, so it shares their permission.
                if (Html.IsPermitted(PermissionObjectTypes.EnterpriseMessageTypeManage, _scopedSettings.Settings))
                Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox", new Gallerel.WebClientCore.Models.Parts.Tables.WithSelectedRowPart { Row="messageType", RowId="messageType.MessageTypeId" }));
                WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n");
            }

            WriteLiteral("                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n    ");
            // Pagination count under the table, labelled in terms of Message Types.
            Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Message Type")));
            WriteLiteral("\r\n</div>\r\n ");
            // Placed outside the numberOfItems wrapper so it can show when that wrapper is hidden.
            // It reads the same tableData manager and numberOfItems variable as the loading panel.
            Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Message Types", Id = "messagetypes", NumberOfItems = "numberOfItems"}));
        }

        /// <summary>
        /// Set by the framework before ExecuteAsync runs. Its Settings value is passed to every
        /// IsPermitted check on this page, and = default! only quiets nullable warnings until it is
        /// assigned.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Builds the Admin, Repository and current-controller action URLs that the Angular-side id
        /// segments are appended to.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to FilterViewModel. It supplies the permission, feature and area checks, JsonSafe
        /// and the partial rendering used throughout ExecuteAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FilterViewModel> Html { get; private set; } = default!;
    }
}
