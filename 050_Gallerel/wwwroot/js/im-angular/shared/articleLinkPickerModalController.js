// The article link picker modal (Modals/ArticleLinkPickerModal), which picks a document for its page: a link or a
// snippet to insert, a Template or Document Profile to start from, a document to compare. Its manager (a ModalManager)
// hands itself to init(modalId, manager) and gets the modal back; manager.open({ documentType, currentId, select })
// lists the documents of that type from api/Articles (filtered by text, an ng-table) and a row's Use, or Insert once
// one is selected, closes the modal and hands the document (and the display text typed in) to select.
gallerelApp.controller('articleLinkPickerModalController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.modal = new ModalHandle();
    $scope.filters = { filter: '', tags: [] };
    $scope.tableData = webApiService.connection();
    $scope.options = null;

    $scope.tableParams = new NgTableParams({ page: 1, count: 10 }, {
        getData: function (params) {
            if (!$scope.options) return [];
            var query = { documentType: $scope.options.documentType || 0, filter: $scope.filters.filter, page: params.page(), numberOfItems: params.count() };
            return webApiService.get('api/Articles', query, $scope.tableData).then(function (result) {
                params.total(result.pagination.TotalNumberOfItemsAvailable || result.items.length);
                $scope.pagination = result.pagination;
                $scope.tableDataLoaded = true;
                result.items.forEach(function (article) {
                    article.IsCurrent = article.ArticleId === $scope.options.currentId;
                    article.CanInsert = !article.IsCurrent;
                });
                return result.items;
            });
        }
    });
    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.setId(modalId);
        $scope.modal.open = function (options) {
            $scope.options = options || {};
            $scope.selectedArticle = null;
            $scope.displayTextOverride = '';
            $scope.tableParams.page(1);
            $scope.tableParams.reload();
            ModalHandle.prototype.open.call($scope.modal);
        };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };

    $scope.selectArticle = function (article) { if (article.CanInsert) $scope.selectedArticle = article; };
    $scope.useArticle = function (article, $event) {
        $event.stopPropagation();
        $scope.selectArticle(article);
        $scope.insertSelectedArticle();
    };
    $scope.insertSelectedArticle = function () {
        $scope.modal.close();
        $scope.options.select($scope.selectedArticle, $scope.displayTextOverride);
    };
}]);
