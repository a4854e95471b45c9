// Tags (/Admin/Tags): the tags from api/Tags/Search with their uses in an ng-table filtered by name, deleted ones on
// request; a tag's name is edited in its row and saved with PUT api/Tags/N; Delete, Restore, Clear (its uses) and the
// permanent Delete act on the tag set by setSelectedTag once their confirm modal is answered.
gallerelApp.controller('tagsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };
    $scope.editing = {};
    $scope.limits = {};
    $scope.defaultLimits = 10;
    var names = {};

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted, includeUses: true };
            return webApiService.get('api/Tags/Search', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.setSelectedTag = function (tag) { $scope.selectedTag = tag; };

    $scope.startEditing = function (tag) {
        names[tag.TagId] = tag.Name;
        $scope.editing[tag.TagId] = true;
    };

    // Save keeps the new name once the Web API took it; cancel (or a refused save) puts the old name back.
    $scope.stopEditing = function (tag, save) {
        if (!save) {
            tag.Name = names[tag.TagId];
            $scope.editing[tag.TagId] = false;
            return;
        }
        webApiService.put('api/Tags/' + tag.TagId, tag, $scope.apiCalls).then(function () {
            $scope.editing[tag.TagId] = false;
        });
    };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deleteTag = function () { act(webApiService.remove('api/Tags/' + $scope.selectedTag.TagId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restoreTag = function () { act(webApiService.put('api/Tags/' + $scope.selectedTag.TagId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
    $scope.clearTag = function () { act(webApiService.remove('api/Tags/' + $scope.selectedTag.TagId + '/Clear', $scope.apiCalls), 'ConfirmModalClear'); };
    $scope.hardDeleteTag = function () { act(webApiService.remove('api/Tags/' + $scope.selectedTag.TagId + '/HardDelete', $scope.apiCalls), 'ConfirmModalHardDelete'); };
}]);
