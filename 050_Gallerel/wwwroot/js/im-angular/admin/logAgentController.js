// Log Agent (/Admin/LogAgent/{id}): one log agent, loaded from api/LogAgents/{id}, or a new one. Save refuses a
// form the view marks invalid (an empty name, no value id) and otherwise puts it to api/LogAgents/{id}, or posts a
// new one to api/LogAgents; Delete and Restore ask first (their confirm modals).
gallerelApp.controller('logAgentController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    $scope.valueIdAvailable = $scope.valueIdSizeCorrect = true;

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
