// Article editor (/Admin/Article/{id}, also Snippets, Templates and Document Profiles): one article's title, slug and
// content type, loaded from api/Articles/{id}, or a new one from the page's blank model (the documentsUrl of the
// form's data-article-context). Save (once something changed and the Title is given) puts it to api/Articles/{id}, or
// posts a new one to api/Articles; Save and close then goes back to the list. The related-item cards list the
// article's applications, categories and resources; their modals get their manager (applicationsManager ...), as does
// the Refresh from BizTalk options modal. The custom metadata card edits the article's CustomMetaDatas, which Save sends.
// A BizTalk-generated one's Refresh from BizTalk regenerates it (bizTalkArticleRefreshService) and loads it again, or
// shows why the Web API refused to (its message panel).
gallerelApp.controller('articleController', ['$scope', '$element', '$window', 'webApiService', 'CustomMetaDataManager', 'bizTalkArticleRefreshService', function ($scope, $element, $window, webApiService, CustomMetaDataManager, bizTalkArticleRefreshService) {
    $scope.apiCalls = webApiService.connection();
    $scope.bizTalkCalls = webApiService.connection();
    $scope.pristine = true;
    var stop;

    function modalManager() { return { setModal: function (modal) { this.modal = modal; }, open: function () { this.modal.open(); } }; }
    $scope.applicationsManager = modalManager();
    $scope.categoriesManager = modalManager();
    $scope.resourcesManager = modalManager();
    $scope.bizTalkRefreshOptionsManager = modalManager();
    $scope.customMetaDataManager = new CustomMetaDataManager('api/Articles', 0x80); // CustomMetaDataRepositoryTypes.Articles

    function show(article) {
        if (stop) stop();
        $scope.article = $scope.customMetaDataManager.repositoryItem = article;
        $scope.articleId = article.ArticleId;
        $scope.pristine = true;
        var loaded = angular.copy(article);
        stop = $scope.$watch('article', function (value) { $scope.pristine = angular.equals(value, loaded); }, true);
    }

    $scope.init = function (id) {
        var context = angular.fromJson($element[0].querySelector('[data-article-context]').getAttribute('data-article-context'));
        $scope.articleContext = context;
        if (id == null) {
            var blank = angular.copy(context.documentsUrl || {});
            if (blank.DocumentType == null) blank.DocumentType = context.documentType;
            show(blank);
            $scope.addArticle = true;
            return;
        }
        webApiService.get('api/Articles/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.articleAvailable = true;
        });
    };

    $scope.isBizTalkGenerated = function () { return !!($scope.article && $scope.article.GenerationSource === 'BizTalk'); };
    $scope.refreshFromBizTalk = function () {
        bizTalkArticleRefreshService.refresh([$scope.article.ArticleId], null, null, $scope.bizTalkCalls).then(function (result) {
            var refused = bizTalkArticleRefreshService.refused(result);
            if (refused) $scope.bizTalkCalls.message = 'Not refreshed: ' + refused;
            else $scope.init($scope.article.ArticleId);
        });
    };

    $scope.isShipped = function () { return !!($scope.article && $scope.article.IsShipped); };

    $scope.save = function (close) {
        if ($scope.pristine || !$scope.article.Title) return;
        var saved = $scope.addArticle ? webApiService.post('api/Articles', $scope.article, $scope.apiCalls)
            : webApiService.put('api/Articles/' + $scope.article.ArticleId, $scope.article, $scope.apiCalls);
        saved.then(function (result) {
            if (close) { $window.location.href = $element[0].querySelector('.footer a').getAttribute('href'); return; }
            show(result.items[0] || $scope.article);
            $scope.addArticle = false;
            $scope.articleAvailable = true;
        });
    };
    $scope.saveAndClose = function () { $scope.save(true); };
}]);
