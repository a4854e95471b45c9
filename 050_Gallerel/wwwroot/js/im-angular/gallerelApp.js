// The Gallerel client application: the AngularJS module that every page script registers on. The layout's
// ng-app starts it once the bundles have loaded; the repository and administration bundles may add the modules
// they need to gallerelApp.requires before that.
var gallerelApp = angular.module('gallerelApp', ['ngSanitize', 'ngTable', 'valrito']);

gallerelApp.config(['$httpProvider', '$qProvider', function ($httpProvider, $qProvider) {
    // The API routes see a script's call, and a failed call is shown on the page rather than thrown.
    $httpProvider.defaults.headers.common['X-Requested-With'] = 'XMLHttpRequest';
    $qProvider.errorOnUnhandledRejections(false);
}]);

// What every view reads from its scope: the common helpers, the status helper and the call states.
gallerelApp.run(['$rootScope', '$templateCache', 'nCommon', function ($rootScope, $templateCache, nCommon) {
    $rootScope.nCommon = nCommon;
    $rootScope.StatusCodeHelper = StatusCodeHelper;
    $rootScope.enumState = enumState;
    // The tables name their pager "custom-ng-table/pager.html": ng-table's own.
    $templateCache.put('custom-ng-table/pager.html', $templateCache.get('ng-table/pager.html'));
}]);
