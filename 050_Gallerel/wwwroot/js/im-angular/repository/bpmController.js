// A BPM's edit page (/Repository/ItemEdit?item=BPM&id={id}): loads the BPM from api/BPMs/{id} into the form of
// Parts/BPMMainPart (a new one starts empty), whose custom metadata card shows and edits the BPM's CustomMetaDatas; the
// toolbar links to its page, its log search and its export; its Duplicate (DuplicateManager: api/BPMs/N/Duplicate)
// opens the copy's edit page. The Designer tab (?designer=1 opens it at once) draws the BPM in Parts/BPMDiagram
// (bpmDiagramManager), where it is edited; once it has been opened and something changed, Save PUTs the BPM with the
// lanes, phases and connectors the diagram holds to api/BPMs/{id}, or POSTs a new one to api/BPMs and opens its page.
gallerelApp.controller('bpmController', ['$scope', '$window', 'webApiService', 'CustomMetaDataManager', 'DuplicateManager', function ($scope, $window, webApiService, CustomMetaDataManager, DuplicateManager) {
    $scope.apiCalls = webApiService.connection();
    $scope.duplicateManager = new DuplicateManager('api/BPMs', function (copy) { $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=BPM&id=' + copy.BPMId; });
    $scope.duplicateManager.modal = { show: function () { $scope.duplicateManager.open($scope.bpmId); } };
    $scope.customMetaDataManager = new CustomMetaDataManager('api/BPMs', 0x100); // CustomMetaDataRepositoryTypes.BPMs
    $scope.pristine = true;
    $scope.bpmDiagramManager = { changed: function () { $scope.pristine = false; } };

    $scope.init = function (id) {
        $scope.addBPM = id == null;
        if ($scope.addBPM) {
            show({ Name: '', Description: '', Lanes: [], Phases: [], Connectors: [] });
            return;
        }
        $scope.bpmId = id;
        webApiService.get('api/BPMs/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.bpmAvailable = !!$scope.bpm;
        });
    };

    var stop;
    function watchChanges() {
        if (stop) stop();
        $scope.pristine = true;
        stop = $scope.$watch('bpm', function (value, old) { if (value !== old) $scope.pristine = false; }, true);
    }
    function show(bpm) {
        $scope.bpm = $scope.customMetaDataManager.repositoryItem = bpm;
        watchChanges();
        if (/[?&]designer=1/.test($window.location.search)) $scope.openDesigner();
    }

    $scope.openDesigner = function () {
        if (!$scope.bpm) return;
        if (!$scope.openedDesignerAtLeastOnce) $scope.bpmDiagramManager.draw($scope.bpm);
        $scope.openedDesignerAtLeastOnce = true;
        $('.BPMPartial a[href="#bpmDesignerTab"]').tab('show');
    };

    $scope.save = function () {
        if ($scope.pristine || !$scope.openedDesignerAtLeastOnce || !$scope.bpm.Name || ($scope.baseNameForm && $scope.baseNameForm.$invalid)) return;
        var bpm = angular.extend({}, $scope.bpm, $scope.bpmDiagramManager.read());
        var saved = $scope.addBPM ? webApiService.post('api/BPMs', bpm, $scope.apiCalls) : webApiService.put('api/BPMs/' + $scope.bpmId, bpm, $scope.apiCalls);
        return saved.then(function (result) {
            var savedBpm = result.items[0] || bpm;
            if ($scope.addBPM) { $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=BPM&id=' + savedBpm.BPMId; return; }
            angular.extend($scope.bpm, savedBpm);
            watchChanges();
        });
    };
}]);
