// User Notifications (/Admin/UserNotifications): the notifications from api/UserNotifications in an ng-table
// filtered by title, inactive and deleted ones on request, each with its activity (upcoming, active, passed).
// Deactivate (or postpone, when it recurs) puts to api/UserNotifications/Deactivate/{id}, Add one hour puts the
// notification back with its end an hour later; both ask first, as Delete and Restore do.
gallerelApp.controller('userNotificationsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false, includeInactive: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted, includeInactive: $scope.filters.includeInactive };
            return webApiService.get('api/UserNotifications', query, $scope.apiCalls).then(function (result) {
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

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.includeInactive'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.formatDate = $scope.nCommon.fromOffsetToLocalFormatted;
    $scope.isPassed = function (userNotification) { return new Date(userNotification.EndDate) < new Date(); };
    $scope.userNotificationActivityStatus = function (userNotification) {
        if ($scope.isPassed(userNotification)) return { status: 3, title: 'passed' };
        if (new Date(userNotification.StartDate) > new Date()) return { status: 1, title: 'upcoming' };
        return { status: 2, title: 'active' };
    };

    $scope.setSelectedUserNotification = function (userNotification) { $scope.selectedUserNotification = userNotification; };

    function done(call, modalId) {
        call.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    // From the row: ask in the modal; from the modal's Yes: do it.
    $scope.turnOffUserNotification = function (userNotification, confirmed) {
        $scope.selectedUserNotification = userNotification;
        if (!confirmed) return $('#ConfirmModalTurnOffUserNotification').modal('show');
        done(webApiService.put('api/UserNotifications/Deactivate/' + userNotification.UserNotificationId, null, $scope.apiCalls), 'ConfirmModalTurnOffUserNotification');
    };

    $scope.addOneHourToUserNotification = function (userNotification, confirmed) {
        $scope.selectedUserNotification = userNotification;
        if (!confirmed) return $('#ConfirmModalAddOneHourUserNotification').modal('show');
        var prolonged = angular.extend({}, userNotification, { EndDate: new Date(new Date(userNotification.EndDate).getTime() + 3600000).toISOString() });
        done(webApiService.put('api/UserNotifications/' + userNotification.UserNotificationId, prolonged, $scope.apiCalls), 'ConfirmModalAddOneHourUserNotification');
    };

    $scope.deleteUserNotification = function () { done(webApiService.remove('api/UserNotifications/' + $scope.selectedUserNotification.UserNotificationId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restoreUserNotification = function () { done(webApiService.put('api/UserNotifications/' + $scope.selectedUserNotification.UserNotificationId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
}]);
