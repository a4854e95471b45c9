// A service's edit page (/Admin/Service/{id}, /Repository/ItemEdit?item=Service): loads the service from
// api/Services/{id} and saves it there with PUT (a new one with POST to api/Services), once its required fields
// are filled in.
gallerelApp.controller('serviceController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id, showBpms) {
        $scope.showBpms = showBpms;
        $scope.addService = id == null;
        if ($scope.addService) {
            $scope.service = { Name: '', Description: '' };
            watch();
            return;
        }
        webApiService.get('api/Services/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.service = result.items[0];
            $scope.serviceAvailable = !!$scope.service;
            watch();
        });
    };

    // Save stays disabled until a field changes.
    function watch() {
        $scope.pristine = true;
        var stop = $scope.$watch('service', function (value, old) {
            if (value !== old) { $scope.pristine = false; stop(); }
        }, true);
    }

    $scope.save = function () {
        $scope.mainForm.$setSubmitted();
        if ($scope.mainForm.$invalid) return null;
        var request = $scope.addService
            ? webApiService.post('api/Services', $scope.service, $scope.apiCalls)
            : webApiService.put('api/Services/' + $scope.service.ServiceId, $scope.service, $scope.apiCalls);
        return request.then(function (result) {
            $scope.service = result.items[0] || $scope.service;
            $scope.addService = false;
            $scope.serviceAvailable = true;
            watch();
        });
    };

    $scope.saveAndClose = function () {
        var saved = $scope.save();
        if (saved) saved.then(function () { $window.location.href = webClientBaseUrl + 'Repository/Services'; });
    };
}]);
