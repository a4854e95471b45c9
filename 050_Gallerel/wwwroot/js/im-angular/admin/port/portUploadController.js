// The Port page's Upload tab (Admin/Port/Tabs/PortUploadTab): an export file (the pallet that Export downloads, as JSON)
// browsed for or dropped (ng-file-upload), read in the browser and POSTed to api/Port/Upload; the Import tab then
// lists it (portUploaded).
gallerelApp.requires.push('ngFileUpload');

gallerelApp.controller('portUploadController', ['$scope', '$rootScope', '$q', 'webApiService', function ($scope, $rootScope, $q, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.loaded = true;
    $scope.hasFlash = false;
    $scope.selectedFile = null;

    $scope.onFileSelect = function ($files) {
        if ($files && $files.length) {
            $scope.selectedFile = $files[0];
            $scope.uploadFailed = false;
        }
    };

    $scope.dragOverClass = function () { return 'dragover'; };

    $scope.uploadFile = function () {
        var reader = new FileReader();
        $scope.uploading = true;
        // The file is read outside AngularJS: its answer is taken in a digest.
        reader.onload = function () {
            $scope.$apply(function () {
                var pallet;
                try { pallet = JSON.parse(reader.result); } catch (e) { pallet = null; }
                (pallet ? webApiService.post('api/Port/Upload', pallet, $scope.apiCalls) : $q.reject()).then(function () {
                    $scope.selectedFile = null;
                    $rootScope.$broadcast('portUploaded');
                }, function () {
                    $scope.uploadFailed = true;
                })['finally'](function () {
                    $scope.uploading = false;
                });
            });
        };
        reader.readAsText($scope.selectedFile);
    };
}]);
