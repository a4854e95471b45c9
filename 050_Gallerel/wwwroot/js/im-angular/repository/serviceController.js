// A service's edit page (/Admin/Service/{id}, /Repository/ItemEdit?item=Service): loads the service from
// api/Services/{id} and saves it there with PUT (a new one with POST to api/Services), once its required fields
// are filled in; its Delete, Restore and Duplicate (repositoryManagers.item). A saved service's Direction or System
// changed in its form asks first (ConfirmModalChangeDirection, ConfirmModalChangeSystem): Yes keeps the change and
// drops the relations with other services it loses, No puts the old value back.
gallerelApp.controller('serviceController', ['$scope', 'webApiService', 'repositoryManagers', 'serviceChangeConfirms', function ($scope, webApiService, repositoryManagers, serviceChangeConfirms) {
    repositoryManagers.item($scope, 'service', 'api/Services', 'Services');
    var init = $scope.init;
    $scope.init = function (id, showBpms) {
        $scope.showBpms = showBpms;
        init(id);
    };
    // The Resources, Integrations, Custom Fields and Transport Contracts cards' Edit: their modals put the chosen (or edited)
    // ones on the service, which Save sends.
    $scope.resourcesManager = new ListManager($scope, 'service.Resources');
    $scope.integrationsManager = new ListManager($scope, 'service.Integrations');
    $scope.customFieldsManager = new ListManager($scope, 'service.CustomFields');
    $scope.transportContractsManager = new ListManager($scope, 'service.TransportContracts');

    // The systems to choose from; the confirms of a changed Direction or System (below).
    webApiService.get('api/Systems', { numberOfItems: 1000, page: 1 }).then(function (result) { $scope.systems = result.items; });
    serviceChangeConfirms($scope);
}]);

// The confirms of a service's changed Direction or System, on the service page and in a service's Quick Edit
// (editRepositoryItemModalController): serviceChangeConfirms($scope) gives the scope their calls.
gallerelApp.factory('serviceChangeConfirms', [function () {
    return function ($scope) {
        // The Direction and System the service was loaded (or last confirmed) with.
        var kept = {};
        $scope.$watch('service', function (service) { if (service) kept = { Direction: service.Direction, System: service.System }; });
        // Asked only when the value differs from the kept one: the selects also report a change as their options load (the
        // Direction as null before the service is loaded). Closed without Yes (No, its ×, Esc, a click beside it), the
        // kept value is put back.
        function ask(id, reset) { $(id).modal('show').one('hidden.bs.modal', function () { $scope.$evalAsync(reset); }); }
        $scope.onDirectionChanged = function () { if (!$scope.addService && $scope.service.Direction != kept.Direction) ask('#ConfirmModalChangeDirection', 'resetDirectionOfService()'); };
        $scope.onSystemChanged = function () { if (!$scope.addService && ($scope.service.System || {}).SystemId !== (kept.System || {}).SystemId) ask('#ConfirmModalChangeSystem', 'resetSystemOfService()'); };

        function related(keep) {
            ['ServiceRelationsInbound', 'ServiceRelationsOutbound'].forEach(function (list) {
                $scope.service[list] = ($scope.service[list] || []).filter(keep);
            });
        }
        $scope.changeDirectionOfService = function () {
            related(function () { return false; });
            kept.Direction = $scope.service.Direction;
            $('#ConfirmModalChangeDirection').modal('hide');
        };
        $scope.resetDirectionOfService = function () { $scope.service.Direction = kept.Direction; };
        $scope.changeSystemOfService = function () {
            var old = (kept.System || {}).SystemId;
            related(function (other) { return !other.System || other.System.SystemId !== old; });
            kept.System = $scope.service.System;
            $('#ConfirmModalChangeSystem').modal('hide');
        };
        $scope.resetSystemOfService = function () { $scope.service.System = kept.System; };
    };
}]);
