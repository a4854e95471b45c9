// Articles, Snippets, Templates and Document Profiles (/Repository/Articles, ...): one view, its document type in the
// element's data-article-context; the articles of that type from api/Articles in an ng-table, with each row's count of
// revisions (api/Articles/Revisions/Counts). A row's Duplicate (DuplicateManager: api/Articles/N/Duplicate) and Copy as
// Template (the same with targetDocumentType 2), Compare... (the Article Compare modal, compareManager), Purge
// Revisions (api/Articles/Bulk/PurgeRevisions, all of them or all but the newest) and Hard Delete
// (api/Articles/N/HardDelete), once confirmed, then the list is loaded again. Add's From Template... and With Document
// Profile... pick one in their picker and open a new article on it (Repository/ItemEdit?item=Article with templateId or
// profileId). The With Selected menu's Delete, Restore, Manage Tags (manageTags) and Permanently Delete (hardDelete) of
// the checked documents go to api/Articles/Bulk/Delete, Restore, Tags and HardDelete, a shipped one kept out; the
// documents a refused hard delete names (their live users) show above the list (hardDeleteBlockers). Its Purge
// revisions, Compare (2) and Export act on the checked documents too. Regenerate from BizTalk (the menu's, of the checked
// BizTalk-generated documents, once confirmed; a row's Refresh from BizTalk) POSTs them to api/C4/BizTalk/articles/refresh
// (bizTalkArticleRefreshService), the page inert while it runs (bizTalkRegenerating), and names the refused ones; a
// generated Integration Article's Edit selection opens the route picker on its routes (bizTalkRoutePickerService) and
// saves those ticked (PUT api/C4/BizTalk/articles/N/selection), which regenerates it. Apply Document Profile opens its modal
// (articleBulkDocumentProfileModalController) on the checked documents, a shipped one kept out.
gallerelApp.controller('articlesController', ['$scope', '$element', '$window', '$http', 'repositoryManagers', 'webApiService', 'DuplicateManager', 'withSelectedBatch', 'hardDeleteBatch',
    'bizTalkArticleRefreshService', 'bizTalkRoutePickerService',
    function ($scope, $element, $window, $http, repositoryManagers, webApiService, DuplicateManager, withSelectedBatch, hardDeleteBatch, refreshes, pickers) {
        $scope.articleContext = angular.fromJson($element.attr('data-article-context') || '{}');
        // A generation run's or source's documents where the address names one (the BizTalk wizard's run links).
        function fromAddress(name) { var value = new RegExp('[?&]' + name + '=([^&]*)').exec($window.location.search); return value ? decodeURIComponent(value[1]) : undefined; }
        repositoryManagers.list($scope, 'api/Articles', { documentType: $scope.articleContext.documentType || 0, generationRun: fromAddress('generationRun'), generationSource: fromAddress('generationSource') });
        $scope.isShipped = function (article) { return !!article.IsShipped; };
        function bulk(action, ids, body) { return webApiService.post('api/Articles/Bulk/' + action, angular.extend({ Ids: ids }, body), $scope.apiCalls); }
        $scope.batch = withSelectedBatch($scope, $scope.multiCheck, { name: 'batch', key: 'ArticleId', send: bulk, done: reload });
        $scope.batch.isProtected = $scope.isShipped;
        $scope.hardDeleteBlockers = [];
        $scope.hardDelete = hardDeleteBatch($scope.multiCheck, { isProtected: $scope.isShipped, modalId: 'ConfirmModalBulkHardDelete', send: function (articles) {
            return bulk('HardDelete', articles.map(function (article) { return article.ArticleId; }));
        }, done: function (result) {
            $scope.hardDeleteBlockers = [].concat.apply([], result.items.filter(function (item) { return item.Status === 'Refused'; }).map(function (item) {
                return item.Blockers && item.Blockers.length ? item.Blockers.map(function (blocker) { return { Code: blocker.ArticleId, Title: blocker.Title, Message: blocker.Reason }; })
                    : [{ Code: item.ArticleId, Title: item.Title, Message: item.Message }];
            }));
            reload();
        } });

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
        $scope.manageTags = $scope.batch.tags;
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
        // The With Selected menu's Compare (2): the two checked documents side by side; its Export: the checked
        // documents in one ZIP (api/Articles/Bulk/Export), downloaded.
        $scope.openCompareSelected = function () {
            var two = $scope.multiCheck.selected();
            if (two.length === 2) $scope.compareManager.open(two[0].ArticleId, null, two[1].ArticleId);
        };
        $scope.bulkExport = function () {
            var ids = $scope.multiCheck.selected().map(function (article) { return article.ArticleId; });
            return $http.post(webClientBaseUrl + 'api/Articles/Bulk/Export', { Ids: ids }, { responseType: 'blob' }).then(function (response) {
                var name = /filename="?([^";]+)/.exec(response.headers('Content-Disposition') || '');
                var link = document.createElement('a');
                link.href = URL.createObjectURL(response.data);
                link.download = name ? name[1] : 'articles-export.zip';
                link.click();
            });
        };

        // A row's, or without one the checked documents' (the With Selected menu's Purge revisions).
        $scope.openPurgeRevisions = function (article) {
            $scope.purgeRevisions = { articles: article ? [article] : $scope.multiCheck.selected(), mode: 'all', keepNewest: 1 };
            $('#ArticlePurgeRevisionsModal').modal('show');
        };
        $scope.purgeRevisionsSubject = function () {
            var articles = $scope.purgeRevisions && $scope.purgeRevisions.articles;
            return articles && (articles.length === 1 ? articles[0].Title : articles.length + ' documents');
        };
        $scope.runPurgeRevisions = function () {
            var purge = $scope.purgeRevisions;
            var ids = purge.articles.map(function (article) { return article.ArticleId; });
            webApiService.post('api/Articles/Bulk/PurgeRevisions', { Ids: ids, KeepNewest: purge.mode === 'keep' ? purge.keepNewest : null }, $scope.apiCalls).then(function () {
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

        function ids(articles) { return articles.map(function (article) { return article.ArticleId; }); }
        function failed(message) {
            $scope.apiCalls.state = enumState.Error;
            $scope.apiCalls.message = message;
        }
        function regenerate(run) {
            $scope.bizTalkRegenerating = true;
            return run().then(function (result) {
                var refused = refreshes.refused(result);
                reload(); // first: the list's reload clears its message panel as it starts
                if (refused) failed('Not refreshed: ' + refused);
            }, failed).finally(function () { $scope.bizTalkRegenerating = false; });
        }
        $scope.isRegenerable = function (article) { return article.GenerationSource === 'BizTalk'; };
        $scope.countRegenerable = function () { return $scope.multiCheck.selected().filter($scope.isRegenerable).length; };
        $scope.confirmBulk = function (modalId) { $('#' + modalId).modal('show'); };
        $scope.runBulkRegenerate = function () {
            $('#ConfirmModalBulkRegenerate').modal('hide');
            var checked = ids($scope.multiCheck.selected().filter($scope.isRegenerable));
            regenerate(function () { return refreshes.refresh(checked, null, null, $scope.apiCalls); });
        };
        $scope.refreshFromBizTalk = function (article) { regenerate(function () { return refreshes.refresh([article.ArticleId], null, null, $scope.apiCalls); }); };
        // A generated Integration Article: its GenerationKey is gen:biztalk:<application>:integration:<key>.
        $scope.canEditBizTalkSelection = function (article) { return $scope.isRegenerable(article) && /^gen:biztalk:.*:integration:/.test(article.GenerationKey || ''); };
        $scope.editBizTalkSelection = function (article) {
            pickers.selection(article.ArticleId).then(function (selection) {
                return pickers.open({ logAgentValueId: selection.LogAgentValueId, target: selection });
            }).then(function (definition) {
                regenerate(function () { return pickers.updateSelection(definition.ArticleId, { RouteIds: definition.RouteIds, IntegrationKeyPattern: definition.IntegrationKeyPattern }); });
            }, function (message) { if (message !== 'cancelled') failed(message); });
        };

        $scope.bulkDocumentProfileManager = new ModalManager();
        $scope.openBulkDocumentProfile = function () {
            $scope.bulkDocumentProfileManager.open(ids($scope.multiCheck.selected().filter(function (article) { return !article.IsDeleted && !$scope.isShipped(article); })), reload);
        };
    }]);
