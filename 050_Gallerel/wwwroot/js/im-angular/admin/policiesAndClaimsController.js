// Claims (/Admin/Claims): the claims from api/Claims with the policies that use them, in an ng-table filtered by key
// or value, deleted ones on request. A claim is added or edited in its row: Key and Value are required and their pair
// must be free (api/Claims/[N/]IsKeyValueAvailable); Save posts a new claim or PUTs the changed one. Delete (refused
// while a policy that is not deleted uses the claim) and Restore act on the claim set by setSelectedClaim once their
// confirm modal is answered.
gallerelApp.controller('claimsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.editing = {};
    $scope.editingPristine = {};
    var originals = {}, newIds = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted, includeUses: true };
            return webApiService.get('api/Claims', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = total;
                $scope.editing = {};
                $scope.editingPristine = {};
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.activePolicies = function (claim) { return ((claim && claim.Policies) || []).filter(function (policy) { return !policy.IsDeleted; }); };
    $scope.policyNamesTitle = function (claim) { return (claim.Policies || []).slice(10).map(function (policy) { return policy.Name; }).join(', '); };
    $scope.setSelectedClaim = function (claim) { $scope.selectedClaim = claim; };

    // A new claim is a row of its own (a negative id until the Web API gives it one), edited at once.
    $scope.addClaim = function () {
        var claim = { ClaimId: --newIds, Key: '', Value: '', Description: '', Policies: [] };
        $scope.tableData.unshift(claim);
        $scope.numberOfItems++;
        $scope.startEditing(claim);
    };

    $scope.startEditing = function (claim) {
        originals[claim.ClaimId] = angular.copy(claim);
        $scope.editing[claim.ClaimId] = true;
        $scope.updateEditingPristine(claim);
    };

    $scope.updateEditingPristine = function (claim) {
        var original = originals[claim.ClaimId];
        var state = $scope.editingPristine[claim.ClaimId] = {
            pristine: original.Key === claim.Key && original.Value === claim.Value && original.Description === claim.Description,
            errorKey: !claim.Key,
            errorValue: !claim.Value
        };
        state.error = state.errorKey || state.errorValue ? 'required' : null;
        state.errors = !!state.error;
        if (state.errors || state.pristine || (original.Key === claim.Key && original.Value === claim.Value)) return;
        var url = 'api/Claims/' + (claim.ClaimId > 0 ? claim.ClaimId + '/' : '') + 'IsKeyValueAvailable';
        webApiService.get(url, { key: claim.Key, value: claim.Value }, $scope.apiCalls).then(function (result) {
            if ($scope.editingPristine[claim.ClaimId] !== state || result.items[0] !== false) return;
            state.error = 'available';
            state.errors = true;
        });
    };

    // Cancel puts the claim back as it was (a new one goes); Save sends it once it is changed and valid.
    $scope.stopEditing = function (claim, cancel) {
        var state = $scope.editingPristine[claim.ClaimId];
        if (cancel) {
            if (claim.ClaimId > 0) angular.extend(claim, originals[claim.ClaimId]);
            else { $scope.tableData.splice($scope.tableData.indexOf(claim), 1); $scope.numberOfItems--; }
            $scope.editing[claim.ClaimId] = false;
            return;
        }
        if (state.errors || state.pristine) return;
        var data = { ClaimId: claim.ClaimId > 0 ? claim.ClaimId : null, Key: claim.Key, Value: claim.Value, Description: claim.Description };
        var request = claim.ClaimId > 0 ? webApiService.put('api/Claims/' + claim.ClaimId, data, $scope.apiCalls) : webApiService.post('api/Claims', data, $scope.apiCalls);
        request.then(function () { $scope.tableParams.reload(); });
    };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deleteClaim = function () { act(webApiService.remove('api/Claims/' + $scope.selectedClaim.ClaimId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restoreClaim = function () { act(webApiService.put('api/Claims/' + $scope.selectedClaim.ClaimId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
}]);

// Policies (/Admin/Policies): the policies from api/Policies in an ng-table filtered by text, deleted ones on request;
// Delete and Restore act on the policy set by setSelectedPolicy once their confirm modal is answered.
gallerelApp.controller('policiesController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/Policies', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.setSelectedPolicy = function (policy) { $scope.selectedPolicy = policy; };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deletePolicy = function () { act(webApiService.remove('api/Policies/' + $scope.selectedPolicy.PolicyId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restorePolicy = function () { act(webApiService.put('api/Policies/' + $scope.selectedPolicy.PolicyId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
}]);

// Policy (/Admin/Policy/{id}, /Admin/Policy to add one): the policy's name, description, claims and roles, loaded from
// api/Policies/{id}, the claims and roles to choose from api/Claims and api/Roles. Save (once the Name is given) puts
// it to api/Policies/{id}, or posts a new one to api/Policies (repositoryManagers.item).
gallerelApp.controller('policyController', ['$scope', 'webApiService', 'repositoryManagers', function ($scope, webApiService, repositoryManagers) {
    repositoryManagers.item($scope, 'policy', 'api/Policies', 'Policies');
    var load = $scope.init;
    $scope.init = function (id) {
        webApiService.get('api/Claims', { numberOfItems: -1 }, $scope.apiCalls).then(function (result) { $scope.claims = result.items; });
        webApiService.get('api/Roles', { numberOfItems: -1 }, $scope.apiCalls).then(function (result) { $scope.roles = result.items; });
        load(id);
    };

    function indexOf(list, key, item) {
        return (($scope.policy && $scope.policy[list]) || []).map(function (chosen) { return chosen[key]; }).indexOf(item[key]);
    }

    $scope.isChosen = function (list, key, item) { return indexOf(list, key, item) >= 0; };

    $scope.choose = function (list, key, item) {
        var at = indexOf(list, key, item);
        $scope.policy[list] = $scope.policy[list] || [];
        if (at >= 0) $scope.policy[list].splice(at, 1);
        else $scope.policy[list].push(item);
    };
}]);
