// The Refresh from BizTalk options modal (Modals/Repository/_BizTalkRefreshOptionsModal, on the article and snippet edit
// pages of an administrator with Mapify): its manager hands itself to init(modalId, manager) and gets the modal back to
// open and close; the page's options toggle opens it with the article's stored options. Run refreshes the page's
// article with the options chosen (bizTalkArticleRefreshService) and, once done, closes and loads the article again.
gallerelApp.controller('bizTalkRefreshOptionsModalController', ['$scope', 'webApiService', 'bizTalkArticleRefreshService', function ($scope, webApiService, bizTalkArticleRefreshService) {
    $scope.modal = { isMaximized: false };
    $scope.apiCalls = webApiService.connection();
    $scope.form = {};
    $scope.agents = [];
    $scope.agent = {};
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () {
            $scope.optionsAvailable = false;
            bizTalkArticleRefreshService.options($scope.article.ArticleId, $scope.apiCalls).then(function (stored) {
                $scope.form = { IncludePipelineStages: stored.IncludePipelineStages, IncludeConfiguration: stored.IncludeConfiguration, FollowTransportLoopbacks: stored.FollowTransportLoopbacks, OrchestrationDesign: stored.OrchestrationDesign };
                $scope.isIntegration = stored.DocumentKind === 'BizTalk Integration';
                $scope.optionsAvailable = true;
            });
            $('#' + modalId).modal('show');
        };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.wantsImage = function () { return $scope.form.OrchestrationDesign === 'OdxAndImage'; };
    $scope.run = function () {
        return bizTalkArticleRefreshService.refresh([$scope.article.ArticleId], $scope.form, $scope.wantsImage() ? $scope.agent.selectedId : null, $scope.apiCalls).then(function () {
            $scope.modal.close();
            $scope.$parent.init($scope.article.ArticleId);
        });
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);
