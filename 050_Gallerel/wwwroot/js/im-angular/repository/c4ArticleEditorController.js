// The C4 article editor modal (Admin/Repository/_C4ArticleEditorModal): init(modalId) gives the modal, whose
// open(article, saved) edits that article, or a new one (Create From Template: a Template's content from
// api/Articles/N, its {{ variables }} filled in by Apply Variables), in two steps: the metadata (Title, with the slug
// following it while new (articleNamingService), Slug, content type, Document Profile: articleCompositeService), then
// Continue to editor, the content (Back returns). Save posts a new article to api/Articles or puts it to
// api/Articles/N (and its profile's sections), closes the modal and hands the saved article to saved(article).
// Nothing on the built C4 pages opens it (the diagram's nodes and their articles are edited in the designer).
gallerelApp.controller('c4ArticleEditorController', ['$scope', 'webApiService', 'articleNamingService', 'articleCompositeService', 'articleTemplateVariablesService',
    function ($scope, webApiService, articleNamingService, articleCompositeService, articleTemplateVariablesService) {
        var saved;
        $scope.modal = new ModalHandle();
        $scope.apiCalls = webApiService.connection();
        $scope.editorForms = {};
        $scope.contentTypeValues = [0, 1];
        ['imagePickerManager', 'articleLinkPickerManager', 'snippetPickerManager', 'iconPickerManager', 'templatePickerManager'].forEach(function (name) { $scope[name] = new ModalManager(); });
        articleNamingService.follow($scope, function () { return $scope.editorMode === 'create'; });
        var composite = articleCompositeService.attach($scope, { profileChange: 'C4ArticleEditorConfirmProfileChange', danglingDelete: 'C4ArticleEditorConfirmDanglingDelete' });

        $scope.init = function (modalId) {
            $scope.modal.setId(modalId);
            $scope.modal.open = function (article, onSaved) {
                saved = onSaved;
                $scope.article = angular.copy(article) || { Title: '', Slug: '', Content: '', ContentType: 1, DocumentType: 0, Tags: [] };
                $scope.editorMode = $scope.article.ArticleId ? 'edit' : 'create';
                $scope.editorStep = 'metadata';
                $scope.editorError = null;
                $scope.templateUnresolvedVariables = [];
                $scope.loadComposite();
                ModalHandle.prototype.open.call($scope.modal);
            };
            return $scope.modal;
        };

        $scope.canContinue = function () { return !!($scope.article && $scope.article.Title && $scope.article.Slug); };
        $scope.goToContent = function () { if ($scope.canContinue()) $scope.editorStep = 'content'; };
        $scope.goToMetadata = function () { $scope.editorStep = 'metadata'; };
        $scope.canSave = function () { return $scope.canContinue() && !$scope.editorBusy; };
        $scope.save = function () {
            var article = $scope.article;
            $scope.editorBusy = true;
            $scope.editorError = null;
            var request = article.ArticleId ? webApiService.put('api/Articles/' + article.ArticleId, article, $scope.apiCalls) : webApiService.post('api/Articles', article, $scope.apiCalls);
            return request.then(function (result) {
                var done = result.items[0] || article, parts = composite.save(done.ArticleId);
                return parts ? parts.then(function () { return done; }) : done;
            }).then(function (done) {
                $scope.modal.close();
                if (saved) saved(done);
            }, function (message) { $scope.editorError = message; })['finally'](function () { $scope.editorBusy = false; });
        };

        // Create From Template: the Template's content, with the {{ variables }} it holds to fill in.
        $scope.openTemplatePicker = function () {
            $scope.templatePickerManager.open({
                documentType: 2, select: function (template) {
                    webApiService.get('api/Articles/' + template.ArticleId, null, $scope.apiCalls).then(function (result) {
                        $scope.templateSelection = result.items[0];
                        $scope.article.Content = $scope.templateSelection.Content;
                        $scope.article.ContentType = $scope.templateSelection.ContentType;
                        $scope.templateVariableValues = {};
                        $scope.templateUnresolvedVariables = articleTemplateVariablesService.names($scope.article.Content);
                    });
                }
            });
        };
        $scope.applyTemplateVariableValues = function () {
            $scope.article.Content = articleTemplateVariablesService.apply($scope.article.Content, $scope.templateVariableValues);
            $scope.templateUnresolvedVariables = articleTemplateVariablesService.names($scope.article.Content);
        };
    }]);
