// Documentation health (/Repository/DocumentationHealth): the findings of api/Articles/DocumentationHealth in an
// ng-table, each linking to the article it is about.
gallerelApp.controller('documentationHealthController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/Articles/DocumentationHealth');
}]);

// The kind picker's ui-select theme (nSearchKinds): drawn with ui-select's bootstrap templates.
gallerelApp.run(['$templateCache', function ($templateCache) {
    ['choices', 'match', 'match-multiple', 'no-choice', 'select', 'select-multiple'].forEach(function (part) {
        $templateCache.put('nSearchKinds/' + part + '.tpl.html', $templateCache.get('bootstrap/' + part + '.tpl.html'));
    });
}]);
