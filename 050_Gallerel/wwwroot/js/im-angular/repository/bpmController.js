// A BPM's edit page (/Repository/ItemEdit?item=BPM&id={id}): loads the BPM from api/BPMs/{id} into the form of
// Parts/BPMMainPart (a new one starts empty), whose custom metadata card shows and edits the BPM's CustomMetaDatas; the
// toolbar links to its page, its log search and its export; its Duplicate (DuplicateManager: api/BPMs/N/Duplicate)
// opens the copy's edit page.
gallerelApp.controller('bpmController', ['$scope', '$window', 'webApiService', 'CustomMetaDataManager', 'DuplicateManager', function ($scope, $window, webApiService, CustomMetaDataManager, DuplicateManager) {
    $scope.apiCalls = webApiService.connection();
    $scope.duplicateManager = new DuplicateManager('api/BPMs', function (copy) { $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=BPM&id=' + copy.BPMId; });
    $scope.duplicateManager.modal = { show: function () { $scope.duplicateManager.open($scope.bpmId); } };
    $scope.customMetaDataManager = new CustomMetaDataManager('api/BPMs', 0x100); // CustomMetaDataRepositoryTypes.BPMs
    $scope.pristine = true;

    $scope.init = function (id) {
        $scope.addBPM = id == null;
        if ($scope.addBPM) {
            $scope.bpm = $scope.customMetaDataManager.repositoryItem = { Name: '', Description: '' };
            return;
        }
        $scope.bpmId = id;
        webApiService.get('api/BPMs/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.bpm = $scope.customMetaDataManager.repositoryItem = result.items[0];
            $scope.bpmAvailable = !!$scope.bpm;
        });
    };
}]);
