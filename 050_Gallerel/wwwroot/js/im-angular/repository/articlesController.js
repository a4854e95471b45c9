// Articles, Snippets, Templates and Document Profiles (/Repository/Articles, ...): one view, its document type in the
// element's data-article-context; the articles of that type from api/Articles in an ng-table, with each row's count of
// revisions (api/Articles/Revisions/Counts). A row's Duplicate (DuplicateManager: api/Articles/N/Duplicate) and Copy as
// Template (the same with targetDocumentType 2), Compare... (the Article Compare modal, compareManager), Purge
// Revisions (api/Articles/Bulk/PurgeRevisions, all of them or all but the newest) and Hard Delete
// (api/Articles/N/HardDelete), once confirmed, then the list is loaded again. Add's From Template... and With Document
// Profile... pick one in their picker and open a new article on it (Repository/ItemEdit?item=Article with templateId or
// profileId).
gallerelApp.controller('articlesController', ['$scope', '$element', '$window', 'repositoryManagers', 'webApiService', 'DuplicateManager',
    function ($scope, $element, $window, repositoryManagers, webApiService, DuplicateManager) {
        $scope.articleContext = angular.fromJson($element.attr('data-article-context') || '{}');
        repositoryManagers.list($scope, 'api/Articles', { documentType: $scope.articleContext.articleDocumentType || 0 });

        $scope.revisionCounts = {};
        $scope.$watch('tableData', function (articles) {
            var ids = (articles || []).map(function (article) { return article.ArticleId; });
            if (!ids.length) return;
            webApiService.get('api/Articles/Revisions/Counts', { ids: ids }).then(function (result) {
                result.items.forEach(function (count) { $scope.revisionCounts[count.ArticleId] = count.RevisionCount; });
            });
        });
        function reload() { $scope.tableParams.reload(); }

        $scope.compareManager = new ModalManager();
        $scope.manageTags = new ModalManager();
        $scope.createFromTemplatePickerManager = new ModalManager();
        $scope.createFromProfilePickerManager = new ModalManager();
        $scope.duplicateManager = new DuplicateManager('api/Articles', reload);
        $scope.copyAsTemplateManager = new DuplicateManager('api/Articles', reload, { targetDocumentType: 2 });

        $scope.duplicateSelectedArticle = function (article) {
            $scope.selectedArticle = article;
            $scope.duplicateManager.open(article.ArticleId);
        };
        $scope.copySelectedArticleAsTemplate = function (article) {
            $scope.selectedArticle = article;
            $scope.copyAsTemplateManager.open(article.ArticleId);
        };
        $scope.openCompare = function (article) { $scope.compareManager.open(article.ArticleId); };

        $scope.openPurgeRevisions = function (article) {
            $scope.purgeRevisions = { article: article, mode: 'all', keepNewest: 1 };
            $('#ArticlePurgeRevisionsModal').modal('show');
        };
        $scope.purgeRevisionsSubject = function () { return $scope.purgeRevisions && $scope.purgeRevisions.article.Title; };
        $scope.runPurgeRevisions = function () {
            var purge = $scope.purgeRevisions;
            webApiService.post('api/Articles/Bulk/PurgeRevisions', { Ids: [purge.article.ArticleId], KeepNewest: purge.mode === 'keep' ? purge.keepNewest : null }, $scope.apiCalls).then(function () {
                $('#ArticlePurgeRevisionsModal').modal('hide');
                $scope.revisionCounts = {};
                reload();
            });
        };

        $scope.hardDeleteArticle = function () {
            webApiService.remove('api/Articles/' + $scope.selectedArticle.ArticleId + '/HardDelete', $scope.apiCalls).then(function () {
                $('#ConfirmModalHardDelete').modal('hide');
                reload();
            });
        };

        function createFrom(manager, documentType, parameter) {
            manager.open({
                documentType: documentType, select: function (article) {
                    $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=Article&' + parameter + '=' + article.ArticleId;
                }
            });
        }
        $scope.openCreateFromTemplatePicker = function () { createFrom($scope.createFromTemplatePickerManager, 2, 'templateId'); };
        $scope.openCreateFromProfilePicker = function () { createFrom($scope.createFromProfilePickerManager, 3, 'profileId'); };
    }]);
