// Log Agent (/Admin/LogAgent/{id}): one log agent, loaded from api/LogAgents/{id}, or a new one. Save refuses a
// form the view marks invalid (an empty name, no value id) and otherwise puts it to api/LogAgents/{id}, or posts a
// new one to api/LogAgents; Delete and Restore ask first (their confirm modals). Its BizTalk configuration's Add
// fills in the defaults. The Log Status Codes card's Edit edits its status codes (Modals/LogStatusCodesModal).
gallerelApp.controller('logAgentController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    $scope.valueIdAvailable = $scope.valueIdSizeCorrect = true;
    // The Log Status Codes card's Edit: its modal puts the edited codes on the log agent, which Save sends.
    $scope.logStatusCodesManager = new ListManager($scope, 'logAgent.LogStatusCodes');

    function show(result) {
        $scope.logAgent = result.items[0] || $scope.logAgent;
        $scope.addLogAgent = false;
        $scope.logAgentAvailable = true;
    }

    $scope.init = function (id) {
        if (id == null) {
            $scope.logAgent = { Name: '', LogAgentValueId: 0, Description: '', WebSite: '' };
            $scope.addLogAgent = true;
            return;
        }
        webApiService.get('api/LogAgents/' + id, null, $scope.apiCalls).then(show);
    };

    $scope.save = function () {
        $scope.pristine = false;
        $scope.saved = false;
        if ($scope.LogAgentForm.$invalid) return;
        (!$scope.logAgent.LogAgentId ? webApiService.post('api/LogAgents', $scope.logAgent, $scope.apiCalls)
            : webApiService.put('api/LogAgents/' + $scope.logAgent.LogAgentId, $scope.logAgent, $scope.apiCalls)).then(function (result) {
                show(result);
                $scope.saved = true;
            });
    };

    // The BizTalk configuration's Add: the databases' usual names and the defaults the form's hints give (poll every
    // 30 seconds, at most 5000 events and 500 message/context rows a poll; the end point sync, off, at the same
    // period); the servers are the user's to fill in.
    $scope.setBizTalkDefaults = function () {
        $scope.logAgent.BizTalkLogAgent = {
            IsActive: true, MgmtDatabaseName: 'BizTalkMgmtDb', DTADatabaseName: 'BizTalkDTADb', MgmtServerName: '', DTAServerName: '',
            CopyTrackedEventsAndDataPollingInterval: 30, MaxNumberOfEvents: 5000, MaxNumberOfDataRows: 500,
            SyncEndPointsTracking: false, SyncEndPointsPollingInterval: 30
        };
    };

    $scope.deleteLogAgent = function () {
        webApiService.remove('api/LogAgents/' + $scope.logAgent.LogAgentId, $scope.apiCalls).then(function () {
            $scope.logAgent.IsDeleted = true;
            $('#ConfirmModalDelete').modal('hide');
        });
    };

    $scope.restoreLogAgent = function () {
        webApiService.put('api/LogAgents/' + $scope.logAgent.LogAgentId + '/Restore', null, $scope.apiCalls).then(function () {
            $scope.logAgent.IsDeleted = false;
            $('#ConfirmModalRestore').modal('hide');
        });
    };
}]);
