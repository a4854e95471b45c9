// Repository (/Repository): a card per repository type the user may see; each card's ng-init loads the items of
// its Web API list route, and its badge counts them (repository.<types>.length).
gallerelApp.controller('repositoryController', ['$scope', 'webApiService', 'sharedAssets', function ($scope, webApiService, sharedAssets) {
    $scope.apiCalls = webApiService.connection();
    $scope.repository = {};

    function load(key, route, params) {
        return webApiService.get(route, angular.extend({ numberOfItems: 2147483647, page: 1 }, params), $scope.apiCalls).then(function (result) {
            $scope.repository[key] = result.items;
        });
    }

    // load<Type>s() of the cards, with the key their badge reads and the route that lists them.
    [['Integrations', 'integrations'], ['Systems', 'systems'], ['Services', 'services'], ['Contracts', 'contracts'],
        ['MessageTypes', 'messagetypes'], ['EndPoints', 'endpoints'], ['Maps', 'maps'], ['BPMs', 'bpms'], ['Domains', 'domains'],
        ['C4Diagrams', 'c4diagrams'], ['C4DiagramSets', 'c4diagramsets'], ['ComponentTypes', 'componenttypes', 'C4ComponentTypes'],
        ['Articles', 'articles'], ['CustomFields', 'customFields'], ['CustomMetaDatas', 'customMetaDatas']].forEach(function (type) {
        $scope['load' + type[0]] = function () { return load(type[1], 'api/' + (type[2] || type[0])); };
    });

    // Snippets, Templates and Document Profiles are articles of another document type.
    $scope.loadArticleDocuments = function (statsKey, pluralType) {
        return load(pluralType, 'api/Articles', { documentType: statsKey.charAt(0).toUpperCase() + statsKey.slice(1) });
    };

    // Images and Files: the shared assets of their kind (api/SharedAssets?kind=).
    ['image', 'file'].forEach(function (kind) {
        $scope['load' + kind.charAt(0).toUpperCase() + kind.slice(1) + 's'] = function () {
            return sharedAssets.list({ kind: kind, page: 1, pageSize: 2147483647 }, $scope.apiCalls).then(function (result) {
                $scope.repository[kind + 's'] = result.items;
            });
        };
    });

    $scope.loadDocumentationHealth = function () {
        return webApiService.get('api/Articles/DocumentationHealth', null, $scope.apiCalls).then(function (result) {
            $scope.repository.documentationHealth = result.items;
        });
    };
}]);
