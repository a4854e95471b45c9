// The edit page of an integration (/Repository/ItemEdit?item=Integration&id=N): loads it from api/Integrations/{id} and saves it there
// with PUT (a new one with POST to api/Integrations), once its required fields are filled in (repositoryManagers.item);
// its BizTalk part: integrationArticle.
gallerelApp.controller('integrationController', ['$scope', 'repositoryManagers', 'bizTalkIntegrationArticleService', 'viewsModals', function ($scope, repositoryManagers, bizTalkIntegrationArticleService, viewsModals) {
    repositoryManagers.item($scope, 'integration', 'api/Integrations', 'Integrations');
    // The related-item cards' Edit: their pickers put the chosen services, contracts, custom fields, log and monitor views
    // on the integration, which Save sends.
    $scope.serviceManager = new ListManager($scope, 'integration.Services');
    $scope.contractsManager = new ListManager($scope, 'integration.Contracts');
    $scope.customFieldsManager = new ListManager($scope, 'integration.CustomFields');
    $scope.logViewsManager = viewsModals.manager($scope, 'EditLogViews', 'integration.LogViews', 'LogViewId');
    $scope.monitorViewsManager = viewsModals.manager($scope, 'EditMonitorViews', 'integration.MonitorViews', 'MonitorViewId');
    $scope.integrationArticle = bizTalkIntegrationArticleService($scope);
}]);
