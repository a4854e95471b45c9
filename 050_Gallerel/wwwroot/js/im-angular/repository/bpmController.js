// A BPM's edit page (/Repository/ItemEdit?item=BPM&id={id}): loads the BPM from api/BPMs/{id} into the form of
// Parts/BPMMainPart (a new one starts empty); the toolbar links to its page, its log search and its export.
gallerelApp.controller('bpmController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        $scope.addBPM = id == null;
        if ($scope.addBPM) {
            $scope.bpm = { Name: '', Description: '' };
            return;
        }
        $scope.bpmId = id;
        webApiService.get('api/BPMs/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.bpm = result.items[0];
            $scope.bpmAvailable = !!$scope.bpm;
        });
    };
}]);
