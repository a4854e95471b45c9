// Component Types (/Repository/ComponentTypes): the C4 component types from api/C4ComponentTypes in an ng-table,
// filtered by text, category and deleted ones, sorted by category or sort order; each row links to its type's page, and New Type,
// a row's Edit, Delete, Restore and Hard Delete change the types through that route, as the With Selected menu's
// Delete, Restore and Permanently Delete do the checked ones (multiCheck, batch: POST .../Delete|Restore/Batch,
// hardDelete), a built-in type kept out.
// componentTypes (shared with a type's page and the C4 import): a type's icon, the edit form and the confirms' actions.
gallerelApp.factory('componentTypes', ['$q', '$compile', '$templateRequest', 'webApiService', 'hardDeleteBatch', function ($q, $compile, $templateRequest, webApiService, hardDeleteBatch) {
    var route = 'api/C4ComponentTypes';

    // A type's icon as the views show it: {type: 'fa', faClass} for Font Awesome (IconSource 1), {type: 'img', url} for
    // an Azure (2), custom (3) or Mermaid (4) icon, served by the Web API's api/icons routes (as ComponentTypeIconHtml).
    function icon(type) {
        var ref = ((type && type.IconReference) || '').trim();
        if (!ref) return { type: 'fallback' };
        switch (type.IconSource) {
            case 1: return { type: 'fa', faClass: /^fa[srlbt]\s/.test(ref) ? ref : 'far ' + ref };
            case 2: return { type: 'img', url: webClientBaseUrl + 'api/icons/azure/file?reference=' + encodeURIComponent(ref.replace(/^icons\/azure\//i, '')) };
            case 3: return { type: 'img', url: webClientBaseUrl + 'api/icons/custom/' + ref };
            case 4: return { type: 'img', url: webClientBaseUrl + 'api/icons/mermaid/' + ref.replace(/^icons\/mermaid\//i, '') };
            default: return { type: 'fallback' };
        }
    }

    // The categories the types use, with their counts ({name, count}), for the category pickers.
    function categories() {
        return webApiService.get(route, { numberOfItems: -1, page: -1 }).then(function (result) {
            var counts = {};
            result.items.forEach(function (type) { if (type.Category) counts[type.Category] = (counts[type.Category] || 0) + 1; });
            return Object.keys(counts).sort().map(function (name) { return { name: name, count: counts[name] }; });
        });
    }

    function categoryName(category) { return category && typeof category === 'object' ? category.name : category || null; }

    return {
        route: route,
        icon: icon,
        categories: categories,
        categoryName: categoryName,

        // New Type and Edit: the edit form (Admin/ComponentTypeEditForm) over the page, on a scope of its own; Save posts a
        // new type or puts the edited one (type: null for a new one), then saved(type); its icon comes from the page's
        // icon picker (ctIconPickerManager).
        form: function ($scope, type, saved) {
            var scope = $scope.$new(), element;
            scope.formMode = type ? 'edit' : 'create';
            scope.formData = angular.copy(type || { Name: '', Description: '', Category: null, SortOrder: 0, IconSource: 0, IconReference: null });
            var original = angular.copy(scope.formData);
            scope.formApiCalls = webApiService.connection();
            scope.formIconPreview = icon(scope.formData);
            scope.formSelectDirectorCategories = { values: [] };
            categories().then(function (values) { scope.formSelectDirectorCategories.values = values; });
            scope.tagCategory = function (name) { return { name: name, count: 0 }; };
            scope.onCategorySelected = function () { scope.formData.Category = categoryName(scope.formData.Category); };
            scope.openIconPicker = function () {
                $scope.ctIconPickerManager.open({ iconSource: scope.formData.IconSource === 1 ? 'fontawesome' : 'custom', iconReference: scope.formData.IconReference }, function (picked) {
                    scope.formData.IconSource = picked.IconSource;
                    scope.formData.IconReference = picked.IconReference;
                    scope.formIconPreview = icon(scope.formData);
                });
            };
            scope.saveForm = function () {
                var data = angular.extend({}, scope.formData, { Category: categoryName(scope.formData.Category) });
                var request = type ? webApiService.put(route + '/' + type.TypeId, data, scope.formApiCalls) : webApiService.post(route, data, scope.formApiCalls);
                request.then(function (result) {
                    scope.doCloseForm();
                    saved(result.items[0] || data);
                });
            };
            scope.closeForm = function () {
                if (angular.equals(scope.formData, original)) scope.doCloseForm();
                else scope.showDiscardWarning = true;
            };
            scope.dismissDiscardWarning = function () { scope.showDiscardWarning = false; };
            scope.doCloseForm = function () {
                if (element) element.remove();
                scope.$destroy();
            };
            $templateRequest(webClientBaseUrl + 'Admin/ComponentTypeEditForm').then(function (html) {
                element = $compile('<div>' + html + '</div>')(scope);
                angular.element(document.body).append(element);
            });
        },

        // The confirms' Yes: Delete (DELETE api/C4ComponentTypes/N), Restore (POST .../N/Restore) of $scope[selected], and
        // hardDelete.confirm(types) / run() (hardDeleteBatch over the page's multiCheck, if any: the deleted types but the
        // built-in ones, POST .../HardDelete/Batch, its refusals shown on the page's apiCalls), each closing its modal and
        // calling done(what, outcome) (a promise: the page reloaded).
        actions: function ($scope, selected, hardDeleteModalId, done) {
            function finish(what) {
                return function (result) {
                    var outcome = result.items[0] || {};
                    return $q.when(done(what, outcome)).then(function () {
                        if (!(outcome.Refusals || []).length) return;
                        $scope.apiCalls.state = enumState.Error;
                        $scope.apiCalls.message = outcome.Refusals.map(function (r) { return (r.Name || r.Id) + ': ' + r.Reason; }).join('; ');
                    });
                };
            }
            function act(request, modalId, what) {
                request.then(function (result) {
                    $('#' + modalId).modal('hide');
                    return finish(what)(result);
                });
            }
            $scope.deleteType = function () { act(webApiService.remove(route + '/' + $scope[selected].TypeId, $scope.apiCalls), 'ConfirmModalDelete', 'delete'); };
            $scope.restoreType = function () { act(webApiService.post(route + '/' + $scope[selected].TypeId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore', 'restore'); };
            $scope.hardDelete = hardDeleteBatch($scope.multiCheck || { selected: function () { return []; } }, {
                modalId: hardDeleteModalId, isProtected: function (type) { return type.IsBuiltIn; }, done: finish('hardDelete'),
                send: function (types) { return webApiService.post(route + '/HardDelete/Batch', { Ids: types.map(function (type) { return type.TypeId; }) }, $scope.apiCalls); }
            });
        }
    };
}]);

// A type's icon where the C4 views name it: <component-type-icon type="t"> or source="s" reference="r" (size in px).
gallerelApp.directive('componentTypeIcon', ['componentTypes', function (componentTypes) {
    return {
        restrict: 'E',
        scope: { type: '<?', source: '<?', reference: '<?', size: '@?' },
        template: '<i ng-if="icon.type === \'fa\'" class="{{icon.faClass}} fa-fw"></i><img ng-if="icon.type === \'img\'" ng-src="{{icon.url}}" alt="" style="object-fit:contain" ng-style="{width: (size || 16) + \'px\', height: (size || 16) + \'px\'}" />',
        link: function (scope) {
            scope.$watchGroup(['type', 'source', 'reference'], function () {
                scope.icon = componentTypes.icon(scope.type || { IconSource: scope.source, IconReference: scope.reference });
            });
        }
    };
}]);

gallerelApp.controller('componentTypesController', ['$scope', 'NgTableParams', 'webApiService', 'componentTypes', 'withSelectedBatch', function ($scope, NgTableParams, webApiService, componentTypes, withSelectedBatch) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };
    $scope.ctIconPickerManager = new ModalManager();
    componentTypes.categories().then(function (values) { $scope.selectDirectorCategories = { values: values }; });

    $scope.tableParams = new NgTableParams({ page: 1, count: 25, sorting: { Category: 'asc' } }, {
        getData: function (params) {
            var sorting = params.sorting(), field = Object.keys(sorting)[0] || 'Category', direction = (sorting[field] || 'asc').toUpperCase();
            var orderBy = field === 'Category' ? 'Category ' + direction + ', SortOrder ASC, Name ASC' : 'SortOrder ' + direction + ', Name ASC';
            var query = { numberOfItems: params.count(), page: params.page() - 1, search: $scope.filters.filter, category: componentTypes.categoryName($scope.filters.category), includeDeleted: $scope.filters.includeDeleted, orderBy: orderBy };
            return webApiService.get(componentTypes.route, query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = $scope.pagination.length = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) {
        if (value === old) return;
        $scope.hasActiveFilter = !!value.filter;
        $scope.tableParams.reload();
    }, true);

    // The Category and Sort Order headers: sort by that column, a second click the other way.
    $scope.setSortField = function (field) {
        var column = field === 'category' ? 'Category' : 'SortOrder';
        $scope.tableParams.sorting(column, $scope.tableParams.isSortBy(column, 'asc') ? 'desc' : 'asc');
    };

    $scope.getTypeCategoryName = function (type) { return type.Category || 'Uncategorized'; };
    $scope.getIconHtml = componentTypes.icon;

    function reload() { return $scope.tableParams.reload(); }
    $scope.openNewComponentType = function () { componentTypes.form($scope, null, reload); };
    $scope.openEditComponentType = function ($event, type) {
        if ($event) $event.preventDefault();
        componentTypes.form($scope, type, reload);
    };
    $scope.confirmDelete = function (type) { $scope.selectedType = type; };
    withSelectedBatch.attach($scope, componentTypes.route, 'TypeId').isProtected = function (type) { return type.IsBuiltIn; };
    componentTypes.actions($scope, 'selectedType', 'ConfirmModalHardDeleteComponentTypes', reload);
}]);
