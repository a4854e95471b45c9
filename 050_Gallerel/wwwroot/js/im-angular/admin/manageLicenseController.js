// Manage License (/Admin/ManageLicense): shows the licence the Web API reports (api/Status/licenseinformation) and
// sends a customer name and product key to it: Verify asks whether the pair is valid, Save stores a valid pair and
// shows the licence the Web API answers with. The check is the Web API's; a refusal is shown as it comes.
gallerelApp.controller('manageLicenseController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.license = {};
    $scope.productKey = '';
    $scope.valid = null;

    function show(result) {
        $scope.license = result.items[0] || {};
        $scope.customerName = $scope.license.CustomerName;
    }

    webApiService.get('api/Status/licenseinformation', null, $scope.apiCalls).then(show);

    function request() { return { CustomerName: $scope.customerName, ProductKey: $scope.productKey }; }

    $scope.verify = function () {
        return webApiService.post('api/Status/licenseinformation/verify', request(), $scope.apiCalls).then(function (result) {
            $scope.valid = result.items[0] === true;
            return $scope.valid;
        });
    };

    // The Web API keeps the stored licence when the pair is not valid, so Save verifies first.
    $scope.save = function () {
        $scope.verify().then(function (valid) {
            if (valid) webApiService.put('api/Status/licenseinformation', request(), $scope.apiCalls).then(show);
        });
    };
}]);
