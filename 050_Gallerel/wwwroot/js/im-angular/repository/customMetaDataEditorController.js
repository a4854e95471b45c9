// The custom metadata editor of an item's edit page (Repository/CustomMetaDatas/_EditorDynamic): init(manager) takes the
// page's CustomMetaDataManager. Each Custom Metadata that applies to the item's type is a field with the item's value:
// text, text area, link, Markdown, Mermaid, date and number (cmd.value), select (cmd.selectValue, one of its values),
// check boxes (cmd.checkboxValues, with the item's values the Custom Metadata no longer has) and table
// (cmd.tableData), image and file (the shared asset's id, chosen in the page's image picker, cmdImagePicker) and item
// link (the linked item's {RepositoryType, Id} in JSON, searched in api/CustomMetaDatas/SearchItems); other kinds keep
// the item's values as they are. A change is written to the item's CustomMetaDatas, which the page's Save sends with
// the item. Quick Add adds a select's new value (api/CustomMetaDatas/N/CustomValues). The inline definition form
// (New, Add Existing To, Edit definition: Repository/CustomMetaDatas/_DefinitionForm over editor.defBridge) saves a
// Custom Metadata to api/CustomMetaDatas and shows the fields again.
gallerelApp.controller('customMetaDataEditorController', ['$scope', '$filter', 'webApiService', function ($scope, $filter, webApiService) {
    var single = [0, 1, 2, 10, 11, 14, 15], definitions = [], built, changed;

    // The item link field's search (ui-select's refresh and its scroll for more).
    function itemLinkDirector() {
        var director = { values: [], page: 1, filter: '' };
        function get() {
            return webApiService.get('api/CustomMetaDatas/SearchItems', { filter: director.filter, page: director.page, numberOfItems: 25 }).then(function (result) { return result.items; });
        }
        director.load = function ($select) {
            director.filter = $select.search || '';
            director.page = 1;
            return get().then(function (items) { director.values = items; });
        };
        director.loadMore = function () {
            director.page++;
            return get().then(function (items) { director.values = director.values.concat(items); });
        };
        return director;
    }

    function field(definition, item, editor) {
        var cmd = angular.copy(definition), held = (item && item.CustomValues) || [], value = held.length ? held[0].Value : null;
        cmd._held = held;
        cmd._isMandatory = (definition.RepositoryTypesRequired & editor.repositoryTypeBit) !== 0;
        cmd.CustomValues = definition.CustomValues || [];
        if (single.indexOf(cmd.DataType) >= 0) cmd.value = value;
        if (cmd.DataType === 9 && value) { var day = value.substring(0, 10).split('-'); cmd.value = new Date(day[0], day[1] - 1, day[2]); }
        if (cmd.DataType === 12 && value != null && value !== '') cmd.value = parseFloat(value);
        if (cmd.DataType === 3) {
            cmd._select = { customValues: cmd.CustomValues };
            cmd.selectValue = cmd.CustomValues.filter(function (v) { return held.some(function (h) { return h.CustomValueId === v.CustomValueId; }); })[0] || null;
        }
        if (cmd.DataType === 5) {
            cmd.checkboxValues = cmd.CustomValues.map(function (v) { return held.some(function (h) { return h.CustomValueId === v.CustomValueId; }); });
            cmd.deletedCheckboxValues = held.filter(function (h) { return !cmd.CustomValues.some(function (v) { return v.CustomValueId === h.CustomValueId; }); })
                .map(function (h) { return { value: h, kept: true }; });
        }
        if (cmd.DataType === 6) { try { cmd.tableData = JSON.parse(value); } catch (e) { } cmd.tableData = cmd.tableData || { Columns: [], Data: [] }; }
        if (cmd.DataType === 16) { cmd._itemLink = { director: itemLinkDirector() }; try { cmd._itemLink.selected = JSON.parse(value); } catch (e) { } }
        return cmd;
    }

    // The values the field holds now, as the item keeps them (its first held value keeps its id).
    function values(cmd) {
        var text = function (value) { return [angular.extend({}, cmd._held[0], { Value: value })]; };
        if (cmd.DataType === 3) return cmd.selectValue ? [cmd.selectValue] : [];
        if (cmd.DataType === 5) return cmd.CustomValues.filter(function (v, i) { return cmd.checkboxValues[i]; })
            .concat(cmd.deletedCheckboxValues.filter(function (d) { return d.kept; }).map(function (d) { return d.value; }));
        if (cmd.DataType === 6) return cmd.tableData.Columns.length ? text(JSON.stringify(cmd.tableData)) : [];
        if (cmd.DataType === 9) return cmd.value ? text($filter('date')(cmd.value, 'yyyy-MM-dd')) : [];
        if (cmd.DataType === 12) return cmd.value != null ? text(String(cmd.value)) : [];
        if (cmd.DataType === 16) { var link = cmd._itemLink.selected; return link ? text(JSON.stringify({ RepositoryType: link.RepositoryType, Id: link.Id })) : []; }
        if (single.indexOf(cmd.DataType) >= 0) return cmd.value ? text(cmd.value) : [];
        return cmd._held;
    }

    $scope.init = function (manager) {
        var editor = $scope.editor = { loading: true, customMetaDatas: [], repositoryTypeBit: manager.repositoryTypeBit, fieldButtons: {}, fieldSplits: {}, inlineDefHost: {} };

        function show() {
            var held = (manager.repositoryItem && manager.repositoryItem.CustomMetaDatas) || [];
            editor.customMetaDatas = definitions.map(function (definition) {
                return field(definition, held.filter(function (h) { return h.CustomMetaDataId === definition.CustomMetaDataId; })[0], editor);
            });
            built = angular.copy(editor.customMetaDatas);
            changed = false;
        }

        function load() { return manager.load().then(function (items) { definitions = items; show(); }); }
        load()['finally'](function () { editor.loading = false; });
        $scope.$watch(function () { return manager.repositoryItem; }, show);
        $scope.$watch('editor.customMetaDatas', function (value) {
            if (!manager.repositoryItem || (!changed && angular.equals(value, built))) return;
            changed = true;
            manager.repositoryItem.CustomMetaDatas = value.map(function (cmd) {
                return { CustomMetaDataId: cmd.CustomMetaDataId, Name: cmd.Name, DataType: cmd.DataType, CustomValues: values(cmd) };
            }).filter(function (cmd) { return cmd.CustomValues.length; });
        }, true);

        editor.fieldClear = function (cmd) {
            cmd.value = cmd.selectValue = null;
            cmd.checkboxValues = [];
            (cmd.deletedCheckboxValues || []).forEach(function (d) { d.kept = false; });
            cmd.tableData = { Columns: [], Data: [] };
            cmd._held = [];
        };
        editor.isRequiredCheckbox = function (cmd) { return !cmd.checkboxValues.some(Boolean); };
        editor.selectRefresh = function (cmd, $select) {
            cmd._select.customValues = cmd.CustomValues.filter(function (v) { return String(v.Value).toLowerCase().indexOf(($select.search || '').toLowerCase()) >= 0; });
        };
        editor.tableAddColumn = function (cmd) { cmd.tableData.Columns.push({ Name: '' }); cmd.tableData.Data.forEach(function (row) { row.push(''); }); };
        editor.tableRemoveColumn = function (cmd, i) { cmd.tableData.Columns.splice(i, 1); cmd.tableData.Data.forEach(function (row) { row.splice(i, 1); }); };
        editor.tableAddRow = function (cmd) { cmd.tableData.Data.push(cmd.tableData.Columns.map(function () { return ''; })); };
        editor.tableRemoveRow = function (cmd, i) { cmd.tableData.Data.splice(i, 1); };

        editor.selectQuickAdd = function (cmd, $select) {
            webApiService.post('api/CustomMetaDatas/' + cmd.CustomMetaDataId + '/CustomValues', { Value: $select.search }).then(function (result) {
                cmd.CustomValues.push(result.items[0]);
                cmd.selectValue = result.items[0];
            });
        };
        editor.itemLinkChanged = function (cmd) { cmd._itemLink.error = null; };
        editor.openImagePicker = function (cmd) {
            manager.cmdImagePicker.open({ mode: 'image', select: function (asset) { cmd.value = String(asset.SharedAssetId); } });
        };
        editor.openFilePicker = function (cmd) {
            manager.cmdImagePicker.open({ mode: 'file', select: function (asset) { cmd.value = String(asset.SharedAssetId); cmd._filePreview = asset; } });
        };
        editor.removeImage = editor.removeFile = function (cmd) { cmd.value = null; cmd._filePreview = null; };

        // The inline definition form: the form (customMetaDataDefinitionController) puts load, definition and isValid
        // on the bridge; Save posts a new Custom Metadata or puts the edited one, then the fields are loaded again.
        var host = editor.inlineDefHost, bridge = editor.defBridge = {};
        host.apiCalls = webApiService.connection();
        function open(definition) { host.visible = host.formVisible = true; bridge.load(definition); }
        host.initAdd = function () { host.existing = null; open({ Name: '', DataType: 0, RepositoryTypes: editor.repositoryTypeBit, CustomValues: [] }); };
        host.initEdit = function (cmd) {
            host.existing = null;
            webApiService.get('api/CustomMetaDatas/' + cmd.CustomMetaDataId, null, host.apiCalls).then(function (result) { open(result.items[0]); });
        };
        host.initAddExisting = function () {
            host.visible = true;
            host.formVisible = false;
            host.existing = { loading: true, choices: [] };
            webApiService.get('api/CustomMetaDatas', { numberOfItems: 1000, page: 1 }, host.apiCalls).then(function (result) {
                host.existing.choices = result.items.filter(function (cmd) { return (cmd.RepositoryTypes & editor.repositoryTypeBit) === 0; });
            })['finally'](function () { host.existing.loading = false; });
        };
        host.existingPicked = function () {
            webApiService.get('api/CustomMetaDatas/' + host.existing.selected.CustomMetaDataId, null, host.apiCalls).then(function (result) {
                var definition = result.items[0];
                definition.RepositoryTypes |= editor.repositoryTypeBit;
                host.formVisible = true;
                bridge.load(definition);
            });
        };
        host.cancel = function () { host.visible = host.formVisible = false; host.existing = null; };
        host.save = function () {
            var definition = bridge.definition();
            host.saving = true;
            var saved = definition.CustomMetaDataId ? webApiService.put('api/CustomMetaDatas/' + definition.CustomMetaDataId, definition, host.apiCalls)
                : webApiService.post('api/CustomMetaDatas', definition, host.apiCalls);
            return saved.then(function () { host.cancel(); return load(); })['finally'](function () { host.saving = false; });
        };
    };
}]);
