// What the repository's list and edit controllers share: a list screen's ng-table over its api/<Types> route, and an
// item's edit form, loaded from and saved to api/<Types>/{id} (a new item is POSTed to api/<Types>). The repository
// pages' pickers are ui-select's (its script is in the user bundle).
gallerelApp.requires.push('ui.select');

gallerelApp.factory('repositoryManagers', ['NgTableParams', 'webApiService', '$window', 'DuplicateManager', 'withSelectedBatch', 'hardDeleteBatch', 'selectDirectors', function (NgTableParams, webApiService, $window, DuplicateManager, withSelectedBatch, hardDeleteBatch, selectDirectors) {
    return {
        // The list: the items of the page, filtered by text, tags, deleted ones and its filters' choices (selectDirectors) and sorted as its n-sort badges sort it
        // (orderBy Field or -Field), as servicesController lists (params: the
        // route's other query values, or a function that gives them as the list loads).
        list: function ($scope, route, params) {
            var extra = params;
            $scope.apiCalls = webApiService.connection();
            $scope.filters = { filter: '', tags: [], includeDeleted: false };
            $scope.tableData = [];
            $scope.numberOfItems = 0;
            $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
                getData: function (params) {
                    var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters), angular.isFunction(extra) ? extra() : extra);
                    if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
                    var sorting = params.orderBy()[0];
                    if (sorting) query.orderBy = sorting.replace(/^\+/, '');
                    return webApiService.get(route, query, $scope.apiCalls).then(function (result) {
                        var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                        params.total(total);
                        $scope.tableData = result.items;
                        $scope.numberOfItems = total;
                        return result.items;
                    }, function (message) {
                        $scope.tableData = [];
                        $scope.tableData.message = message;
                        return [];
                    });
                }
            });
            $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);
            $scope.selectDirectorTags = {
                open: function (tags) { $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; }); }
            };
            this.rowActions($scope, route);
        },

        // A list row's Delete and Restore, as the admin lists have them: setSelected<Name>(item) picks the row for the
        // confirm modals (their text names selected<Name>), and Yes sends DELETE api/<Types>/N or PUT
        // api/<Types>/N/Restore (N: the item's <Name>Id), closes the modal and reloads the list. <Name> is the route's
        // type without its plural s (api/EndPoints: setSelectedEndPoint, deleteEndPoint, restoreEndPoint).
        // Also the row's Duplicate, duplicateSelected<Name>(item): the Duplicate modal (DuplicateManager, POST
        // api/<Types>/N/Duplicate), then the list reloads; and Hard Delete, hardDelete.confirm(items): the list's
        // RepositoryHardDeleteModal (hardDeleteModalManager, repositoryHardDeleteModalController), then the list reloads.
        // The With Selected menu's: multiCheck (the rows of the page checked), batch (Delete, Restore and Manage Tags of
        // the checked rows: POST api/<Types>/Delete|Restore|Tags/Batch) and hardDelete's count of the checked deleted ones
        // (withSelectedBatch, hardDeleteBatch); the Manage Tags pickers' choices (selectDirectorTags, selectDirectorArticleTags).
        rowActions: function ($scope, route) {
            var Name = route.replace(/^.*\//, '').replace(/s$/, '');
            var selected = 'selected' + Name;
            function reload() { $scope.tableParams.reload(); }
            function act(request, modalId) {
                request.then(function () {
                    $('#' + modalId).modal('hide');
                    reload();
                });
            }
            $scope['setSelected' + Name] = function (item) { $scope[selected] = item; };
            $scope.duplicateManager = new DuplicateManager(route, reload);
            $scope['duplicateSelected' + Name] = function (item) {
                $scope[selected] = item;
                $scope.duplicateManager.open(item[Name + 'Id']);
            };
            $scope.hardDeleteModalManager = new ModalManager();
            withSelectedBatch.attach($scope, route, Name + 'Id');
            $scope.hardDelete = hardDeleteBatch($scope.multiCheck, { isProtected: function (item) { return $scope.batch.isProtected(item); },
                open: function (items) { $scope.hardDeleteModalManager.open(items, reload); } });
            $scope['delete' + Name] = function () {
                act(webApiService.remove(route + '/' + $scope[selected][Name + 'Id'], $scope.apiCalls), 'ConfirmModalDelete');
            };
            $scope['restore' + Name] = function () {
                act(webApiService.put(route + '/' + $scope[selected][Name + 'Id'] + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore');
            };
        },

        // The edit form of one item: $scope[name] (its id in name + 'Id'), $scope.add<Name> and $scope.<name>Available;
        // Save waits for a change and for the form's required fields; saveAndClose goes back to the list. The Delete and
        // Restore confirms' delete<Name>/restore<Name> send DELETE api/<Types>/N or PUT api/<Types>/N/Restore and load it
        // again; confirmClose leaves without saving; Duplicate (duplicateManager.modal.show()) opens the copy's edit page.
        item: function ($scope, name, route, listPage) {
            var Name = name.charAt(0).toUpperCase() + name.slice(1);
            $scope.apiCalls = webApiService.connection();
            $scope.pristine = true;

            function act(request, modalId) {
                request.then(function () {
                    $('#' + modalId).modal('hide');
                    $scope.init($scope[name + 'Id']);
                });
            }
            $scope['delete' + Name] = function () { act(webApiService.remove(route + '/' + $scope[name + 'Id'], $scope.apiCalls), 'ConfirmModalDelete'); };
            $scope['restore' + Name] = function () { act(webApiService.put(route + '/' + $scope[name + 'Id'] + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
            $scope.confirmClose = function () { $window.location.href = webClientBaseUrl + 'Repository/' + listPage; };
            $scope.duplicateManager = new DuplicateManager(route, function (copy) {
                $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=' + Name + '&id=' + copy[Name + 'Id'];
            });
            $scope.duplicateManager.modal = { show: function () { $scope.duplicateManager.open($scope[name + 'Id']); } };

            function watch() {
                $scope.pristine = true;
                var stop = $scope.$watch(name, function (value, old) {
                    if (value !== old) { $scope.pristine = false; stop(); }
                }, true);
            }

            $scope.init = function (id) {
                $scope[name + 'Id'] = id;
                $scope['add' + Name] = id == null;
                if (id == null) {
                    $scope[name] = { Name: '', Description: '' };
                    watch();
                    return;
                }
                webApiService.get(route + '/' + id, null, $scope.apiCalls).then(function (result) {
                    $scope[name] = result.items[0];
                    $scope[name + 'Available'] = !!$scope[name];
                    watch();
                });
            };

            $scope.save = function () {
                $scope.mainForm.$setSubmitted();
                if ($scope.mainForm.$invalid) return null;
                var item = $scope[name];
                var request = $scope['add' + Name]
                    ? webApiService.post(route, item, $scope.apiCalls)
                    : webApiService.put(route + '/' + $scope[name + 'Id'], item, $scope.apiCalls);
                return request.then(function (result) {
                    $scope[name] = result.items[0] || item;
                    $scope[name + 'Id'] = $scope[name][Name + 'Id'] || $scope[name + 'Id'];
                    $scope['add' + Name] = false;
                    $scope[name + 'Available'] = true;
                    watch();
                });
            };

            $scope.saveAndClose = function () {
                var saved = $scope.save();
                if (saved) saved.then($scope.confirmClose);
            };
        }
    };
}]);
