// The Custom Metadata definition form (Repository/CustomMetaDatas/_DefinitionForm), which the custom metadata editor of
// an item's edit page holds for its inline New / Add Existing / Edit: init(bridge, options) puts on the editor's bridge
// load(definition), which fills the form (name, description, web site, data type, the values of a select or check
// boxes, a table's columns, the repository types it applies to and those that require it), definition(), the
// Custom Metadata the form holds, and isValid() (a Name, a data type and a repository type).
gallerelApp.controller('customMetaDataDefinitionController', ['$scope', function ($scope) {
    var names = ['Text Field', 'Text Area', 'Link', 'Select', 'Multi Select', 'Check Box', 'Table', 'Attachment', 'Date Time', 'Date', 'Markdown', 'Mermaid Diagram', 'Number'];
    $scope.dataTypes = names.map(function (name, id) { return { Id: id, Name: name }; })
        .concat([{ Id: 14, Name: 'Image' }, { Id: 15, Name: 'Shared File' }, { Id: 16, Name: 'Item Link' }]);
    $scope.repoTypeOptions = Object.keys(CustomMetaDataRepositoryTypeHelper.types).map(function (bit) {
        var type = CustomMetaDataRepositoryTypeHelper.types[bit];
        return { value: Number(bit), plural: type[1], icon: type[2], controllerName: type[1].replace(/ /g, '') };
    });
    $scope.def = { repoTypes: [], required: {}, optionValues: [], tableData: { Columns: [] } };
    var TABLE_LAYOUT = 'Default table layout';

    function load(definition) {
        var values = definition.CustomValues || [], layout = values.filter(function (v) { return v.Description === TABLE_LAYOUT; })[0], table;
        try { table = JSON.parse(layout.Value); } catch (e) { }
        $scope.def = angular.extend(angular.copy(definition), {
            _original: definition,
            selectedDataType: $scope.dataTypes.filter(function (t) { return t.Id === definition.DataType; })[0],
            optionValues: values.filter(function (v) { return v.Description !== TABLE_LAYOUT; }).map(angular.copy),
            tableData: table || { Columns: [{ Name: '' }], Data: [] },
            repoTypes: $scope.repoTypeOptions.filter(function (o) { return (definition.RepositoryTypes & o.value) !== 0; }),
            required: {}
        });
        $scope.repoTypeOptions.forEach(function (o) { $scope.def.required[o.controllerName] = (definition.RepositoryTypesRequired & o.value) !== 0; });
    }

    function definition() {
        var def = $scope.def, result = angular.copy(def._original);
        ['Name', 'Description', 'WebSite'].forEach(function (key) { result[key] = def[key]; });
        result.DataType = def.selectedDataType.Id;
        result.RepositoryTypes = result.RepositoryTypesRequired = 0;
        def.repoTypes.forEach(function (o) {
            result.RepositoryTypes |= o.value;
            if (def.required[o.controllerName]) result.RepositoryTypesRequired |= o.value;
        });
        if ([3, 4, 5].indexOf(result.DataType) >= 0) result.CustomValues = def.optionValues.map(function (v) { return angular.copy(v); });
        if (result.DataType === 6) result.CustomValues = [{ Value: JSON.stringify(def.tableData), Description: TABLE_LAYOUT }];
        return result;
    }

    // No bridge where the page's editor has no manager (its init failed), so the form stays unused.
    $scope.init = function (bridge, options) {
        $scope.options = options;
        if (!bridge) return;
        bridge.load = load;
        bridge.definition = definition;
        bridge.isValid = function () { return !!($scope.def.Name && $scope.def.selectedDataType && $scope.def.repoTypes.length); };
    };
    $scope.$watch('def.selectedDataType', function (type) { if (type) $scope.def.DataType = type.Id; });

    $scope.addOption = function () { $scope.def.optionValues.push({ Value: '' }); };
    $scope.removeOption = function (opt) {
        if (opt.CustomValueId) opt.IsDeleted = true;
        else $scope.def.optionValues.splice($scope.def.optionValues.indexOf(opt), 1);
    };
    $scope.restoreOption = function (opt) { opt.IsDeleted = false; };
    $scope.deleteOptionPermanently = function (opt) { $scope.def.optionValues.splice($scope.def.optionValues.indexOf(opt), 1); };
    $scope.toggleOptionDetails = function (opt) { opt._expanded = !opt._expanded; };
    $scope.addColumn = function () { $scope.def.tableData.Columns.push({ Name: '' }); };
    $scope.removeColumn = function (i) { $scope.def.tableData.Columns.splice(i, 1); };
    $scope.onSelectAllChanged = function () { $scope.def.repoTypes = $scope.def._allSelected ? $scope.repoTypeOptions.slice() : []; };
    $scope.onRequireAllChanged = function () {
        $scope.repoTypeOptions.forEach(function (o) { $scope.def.required[o.controllerName] = $scope.def._allRequired; });
    };
}]);
