// The export pages (/Export/Index?type=X&id=Y): FactoryExportHelper.controller registers export{Type}Controller,
// which lists the items of api/{route} (or the one item Y, checked), and `exportItems` posts the checked ones as a
// parcel of their type to localapi/Export/Download; the web client answers with the link of the file it made from
// the Web API's pallet, and the browser goes there to download it.
var FactoryExportHelper = {
    controller: function (type, parcelTypeId, route, idName) {
        gallerelApp.controller('export' + type + 'Controller', ['$scope', '$http', '$window', 'webApiService', function ($scope, $http, $window, webApiService) {
            $scope.apiCalls = webApiService.connection();
            $scope.items = [];
            $scope.export = { description: '', fileName: '' };

            $scope.init = function (id) {
                var loaded = id == null ? webApiService.get(route, { numberOfItems: 1000, page: 1 }, $scope.apiCalls)
                    : webApiService.get(route + '/' + id, null, $scope.apiCalls);
                loaded.then(function (result) {
                    result.items.forEach(function (item) { item.checked = id != null && item[idName] == id; });
                    $scope.items = result.items;
                });
            };

            $scope.anyChecked = function () { return $scope.items.some(function (item) { return item.checked; }); };

            $scope.exportItems = function () {
                var items = $scope.items.filter(function (item) { return item.checked; }).map(function (item) {
                    var copy = angular.copy(item);
                    delete copy.checked;
                    return copy;
                });
                $scope.apiCalls.state = enumState.Loading;
                $scope.apiCalls.message = null;
                $http.post(webClientBaseUrl + 'localapi/Export/Download', [{ ParcelTypeId: parcelTypeId, Items: items }],
                    { params: { description: $scope.export.description, fileName: $scope.export.fileName || null } }).then(function (response) {
                        $scope.apiCalls.state = enumState.Done;
                        // This route answers in camel case.
                        $scope.download = response.data.collection.items[0].href;
                        $window.location.href = $scope.download;
                    }, function (response) {
                        var error = response.data && response.data.Collection && response.data.Collection.Error;
                        $scope.apiCalls.state = enumState.Error;
                        $scope.apiCalls.message = error && error.Message ? error.Message : 'The export failed (' + response.status + ')';
                    });
            };
        }]);
    }
};
