// Message Types (/Repository/MessageTypes): the message types from api/MessageTypes in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. A row's Edit Retention opens the retention modal on it
// (days to keep its events, context and bodies; none kept forever): Save PUTs them to api/MessageTypes/EditRetentions,
// after ConfirmModalConfigureRetention when it would keep less than now. Reindex opens the Reindex modal
// (ReindexModalManager: api/MessageTypes/Reindex).
gallerelApp.controller('messageTypesController', ['$scope', 'repositoryManagers', 'webApiService', 'ReindexModalManager', function ($scope, repositoryManagers, webApiService, ReindexModalManager) {
    repositoryManagers.list($scope, 'api/MessageTypes');
    var kinds = ['Events', 'Context', 'Bodies'], pending;
    $scope.retention = {};
    $scope.selectedMessageTypes = [];

    $scope.editRetention = function (messageType) {
        var consolidate = { messageType: {}, status: 0 };
        kinds.forEach(function (kind) {
            var days = consolidate.messageType['DaysToKeep' + kind] = messageType['DaysToKeep' + kind] == null ? null : messageType['DaysToKeep' + kind];
            consolidate['keep' + kind + 'Forever'] = days === null;
        });
        $scope.selectedMessageTypes = [messageType];
        $scope.retention.consolidate = consolidate;
        $('#retentionModal').modal('show');
    };
    $scope.closeRetentionModal = function () { $('#retentionModal').modal('hide'); };

    function save(retention) {
        retention.status = 1;
        webApiService.put('api/MessageTypes/EditRetentions', pending, $scope.apiCalls).then(function () {
            retention.status = 2;
            $scope.tableParams.reload();
        }, function () { retention.status = 3; });
    }
    $scope.saveRetentionConsolidate = function () {
        var consolidate = $scope.retention.consolidate;
        pending = { MessageTypeIds: $scope.selectedMessageTypes.map(function (messageType) { return messageType.MessageTypeId; }) };
        var reduced = false;
        kinds.forEach(function (kind) {
            var days = pending['DaysToKeep' + kind] = consolidate['keep' + kind + 'Forever'] ? null : consolidate.messageType['DaysToKeep' + kind];
            reduced = reduced || (days != null && $scope.selectedMessageTypes.some(function (messageType) {
                var now = messageType['DaysToKeep' + kind];
                return now == null || days < now;
            }));
        });
        if (reduced) $('#ConfirmModalConfigureRetention').modal('show');
        else save(consolidate);
    };
    $scope.confirmConfigureRetention = function () {
        $('#ConfirmModalConfigureRetention').modal('hide');
        save($scope.retention.consolidate);
    };

    $scope.reindexModalManager = new ReindexModalManager('api/MessageTypes/Reindex');
    $scope.reindex = function (messageType) { $scope.reindexModalManager.open([{ MessageTypeId: messageType.MessageTypeId, Name: messageType.Name }]); };
    // The With Selected menu's Edit Retention (the modal on the first one's days, saved to all) and Reindex of the checked ones.
    $scope.editRetentionMultiple = function (messageTypes) {
        if (!messageTypes.length) return;
        $scope.editRetention(messageTypes[0]);
        $scope.selectedMessageTypes = messageTypes;
    };
    $scope.reindexMultiple = function (messageTypes) {
        $scope.reindexModalManager.open(messageTypes.map(function (messageType) { return { MessageTypeId: messageType.MessageTypeId, Name: messageType.Name }; }));
    };
}]);
