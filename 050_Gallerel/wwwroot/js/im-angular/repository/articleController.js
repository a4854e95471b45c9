// Article editor (/Admin/Article/{id}, also Snippets, Templates and Document Profiles): one article's title, slug and
// content type, loaded from api/Articles/{id}, or a new one from the page's blank model (the documentsUrl of the
// form's data-article-context). Save (once something changed and the Title is given) puts it to api/Articles/{id}, or
// posts a new one to api/Articles; Save and close then goes back to the list. The related-item cards list the
// article's applications, categories and resources (an Article's also its systems, services, integrations, contracts,
// message types, end points and domains), and their Edit picks them in their modals (applicationsManager ...:
// the chosen ones are put on the article, which Save sends); the Refresh from BizTalk options modal gets its manager. The custom metadata card edits the article's CustomMetaDatas, which Save sends.
// A BizTalk-generated one's Refresh from BizTalk regenerates it (bizTalkArticleRefreshService) and loads it again, or
// shows why the Web API refused to (its message panel); a generated Integration Article's Edit selection does so on the
// routes picked (bizTalkRoutePickerService).
// A new article's slug follows its title (articleNamingService); a slug that breaks its pattern or that another article
// has (api/Articles/{id}/IsSlugAvailable) is refused; Clone (and Copy as Template) asks the copy's name and opens the copy
// (DuplicateManager); the Delete and Restore confirms delete (api/Articles/N) or restore (.../Restore) it; the History
// card and the revision modal are the article's history (articleHistoryService); its Document Profile and sections
// are articleCompositeService's. A Document Profile's structure (its parts: snippets, content and generated sections)
// is loaded from and, on Save, put to api/Articles/N/Parts; a Snippet part's preview shows the snippet's page in the
// blank modal. Create From Template opens a new article on the Template picked, whose variables left open Apply
// Variables fills in. The pickers of the page's editors get their managers; the content's split editor opens its modal
// (splitEditorManager). A Snippet part's New Snippet posts a Snippet of the name typed in (NewSnippetModal) to
// api/Articles and selects it in the part.
gallerelApp.controller('articleController', ['$scope', '$element', '$window', 'webApiService', 'CustomMetaDataManager', 'bizTalkArticleRefreshService',
    'articleNamingService', 'DuplicateManager', 'articleHistoryService', 'articleCompositeService', 'articleTemplateVariablesService', 'nameInUse', 'bizTalkRoutePickerService',
    function ($scope, $element, $window, webApiService, CustomMetaDataManager, bizTalkArticleRefreshService, articleNamingService, DuplicateManager, articleHistoryService,
        articleCompositeService, articleTemplateVariablesService, nameInUse, pickers) {
        $scope.apiCalls = webApiService.connection();
        $scope.bizTalkCalls = webApiService.connection();
        $scope.pristine = true;
        var stop, kinds = ['Article', 'Snippet', 'Template', 'DocumentProfile'];

        $scope.applicationsManager = new ListManager($scope, 'article.Applications');
        $scope.categoriesManager = new ListManager($scope, 'article.Categories');
        $scope.resourcesManager = new ListManager($scope, 'article.Resources');
        ['Systems', 'Services', 'Integrations', 'Contracts', 'MessageTypes', 'EndPoints', 'Domains'].forEach(function (list) {
            $scope[list.charAt(0).toLowerCase() + list.slice(1) + 'Manager'] = new ListManager($scope, 'article.' + list);
        });
        $scope.bizTalkRefreshOptionsManager = new ModalManager();
        $scope.customMetaDataManager = new CustomMetaDataManager('api/Articles', 0x80); // CustomMetaDataRepositoryTypes.Articles
        ['articleLinkPickerManager', 'snippetPickerManager', 'templatePickerManager', 'iconPickerManager', 'imagePickerManager', 'compareManager'].forEach(function (name) { $scope[name] = new ModalManager(); });
        $scope.splitEditorManager = new SplitEditorManager($scope, 'article.Title');
        $scope.profileCompositeWorkspaceModal = new ModalHandle();
        $scope.profileCompositeWorkspaceModal.setId('ProfileCompositeWorkspaceModal');
        $scope.openCompositeWorkspaceFullscreen = function () { $scope.profileCompositeWorkspaceModal.open(); };
        articleNamingService.follow($scope, function () { return $scope.addArticle; });
        $scope.nSlugInUse = nameInUse('api/Articles', function () { return ($scope.article || {}).ArticleId; }, 'slug');
        var composite = articleCompositeService.attach($scope, { profileChange: 'ConfirmModalDocumentProfileChange', danglingDelete: 'ConfirmModalDanglingContentPartDelete' });

        function show(article) {
            if (stop) stop();
            $scope.article = $scope.customMetaDataManager.repositoryItem = article;
            $scope.articleId = article.ArticleId;
            $scope.pristine = true;
            var loaded = angular.copy(article);
            stop = $scope.$watch('article', function (value) { $scope.pristine = angular.equals(value, loaded); }, true);
            if (!$scope.history || $scope.history.articleId !== article.ArticleId) {
                $scope.history = articleHistoryService.create(article.ArticleId, function () { $scope.init(article.ArticleId); }, $scope.compareManager);
            }
            $scope.loadComposite();
            if (article.ArticleId && $scope.articleContext.documentType === 3) loadDesigner(article.ArticleId);
        }

        $scope.init = function (id) {
            var context = angular.fromJson($element[0].querySelector('[data-article-context]').getAttribute('data-article-context'));
            $scope.articleContext = context;
            if (id == null) {
                var blank = angular.copy(context.documentsUrl || {});
                if (blank.DocumentType == null) blank.DocumentType = context.documentType;
                show(blank);
                $scope.addArticle = true;
                $scope.templateVariables = { unresolved: context.unresolvedVariables || [], values: {} };
                return;
            }
            webApiService.get('api/Articles/' + id, null, $scope.apiCalls).then(function (result) {
                show(result.items[0]);
                $scope.articleAvailable = true;
            });
        };

        $scope.isBizTalkGenerated = function () { return !!($scope.article && $scope.article.GenerationSource === 'BizTalk'); };
        function refreshed(result) {
            var refused = bizTalkArticleRefreshService.refused(result);
            if (refused) $scope.bizTalkCalls.message = 'Not refreshed: ' + refused;
            else $scope.init($scope.article.ArticleId);
        }
        $scope.refreshFromBizTalk = function () {
            bizTalkArticleRefreshService.refresh([$scope.article.ArticleId], null, null, $scope.bizTalkCalls).then(refreshed);
        };
        // A generated Integration Article (GenerationKey gen:biztalk:<application>:integration:<key>, as the Articles list
        // tells): Edit selection opens the route picker on its routes and saves those ticked, which regenerates it.
        $scope.isBizTalkIntegrationArticle = function () { return $scope.isBizTalkGenerated() && /^gen:biztalk:.*:integration:/.test($scope.article.GenerationKey || ''); };
        $scope.editBizTalkSelection = function () {
            pickers.selection($scope.article.ArticleId).then(function (selection) {
                return pickers.open({ logAgentValueId: selection.LogAgentValueId, target: selection });
            }).then(function (definition) {
                return pickers.updateSelection(definition.ArticleId, { RouteIds: definition.RouteIds, IntegrationKeyPattern: definition.IntegrationKeyPattern }).then(refreshed);
            }).catch(function (message) { if (message !== 'cancelled') $scope.bizTalkCalls.message = message; });
        };

        $scope.isShipped = function () { return !!($scope.article && $scope.article.IsShipped); };

        $scope.save = function (close) {
            if ($scope.pristine || !$scope.article.Title || !$scope.article.Slug) return;
            var saved = $scope.addArticle ? webApiService.post('api/Articles', $scope.article, $scope.apiCalls)
                : webApiService.put('api/Articles/' + $scope.article.ArticleId, $scope.article, $scope.apiCalls);
            saved.then(function (result) {
                var article = result.items[0] || $scope.article, parts = saveDesigner(article.ArticleId) || composite.save(article.ArticleId);
                return parts ? parts.then(function () { return article; }) : article;
            }).then(function (article) {
                if (close) { $window.location.href = $element[0].querySelector('.footer a').getAttribute('href'); return; }
                show(article);
                $scope.addArticle = false;
                $scope.articleAvailable = true;
            });
        };
        $scope.saveAndClose = function () { $scope.save(true); };

        $scope.deleteArticle = function () {
            webApiService.remove('api/Articles/' + $scope.article.ArticleId, $scope.apiCalls).then(function () {
                $('#ConfirmModalDelete').modal('hide');
                $scope.init($scope.article.ArticleId);
            });
        };
        $scope.restoreArticle = function () {
            webApiService.put('api/Articles/' + $scope.article.ArticleId + '/Restore', null, $scope.apiCalls).then(function () {
                $('#ConfirmModalRestore').modal('hide');
                $scope.init($scope.article.ArticleId);
            });
        };

        function openCopy(copy) { $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=' + kinds[copy.DocumentType] + '&id=' + copy.ArticleId; }
        $scope.duplicateManager = new DuplicateManager('api/Articles', openCopy);
        $scope.copyAsTemplateManager = new DuplicateManager('api/Articles', openCopy, { targetDocumentType: 2 });
        $scope.openCloneModal = function () { $scope.duplicateManager.open($scope.article.ArticleId); };
        $scope.openCopyAsTemplateModal = function () { $scope.copyAsTemplateManager.open($scope.article.ArticleId); };

        // A new article from a Template (Repository/ItemEdit?item=Article&templateId=N), whose {{ variables }} the server
        // could not fill in are typed in and applied to its content.
        $scope.openTemplatePicker = function () {
            $scope.templatePickerManager.open({
                documentType: 2, select: function (template) { $window.location.href = webClientBaseUrl + 'Repository/ItemEdit?item=Article&templateId=' + template.ArticleId; }
            });
        };
        $scope.templateVariablePlaceholder = function (name) { return '{{ ' + name + ' }}'; };
        $scope.applyTemplateVariableValues = function () {
            $scope.article.Content = articleTemplateVariablesService.apply($scope.article.Content, $scope.templateVariables.values);
            $scope.templateVariables.unresolved = articleTemplateVariablesService.names($scope.article.Content);
        };

        // A Document Profile's structure.
        var designer = $scope.documentProfileDesigner = { parts: [], snippetOptions: [], generatedSections: [] };
        function loadDesigner(id) {
            webApiService.get('api/Articles/' + id + '/Parts', null, $scope.apiCalls).then(function (result) {
                designer.parts = result.items.map(function (p) {
                    return { id: p.DocumentProfilePartId, kind: p.Kind, name: p.Name, snippetArticleId: p.SnippetArticleId, sectionKey: p.SectionKey, isMasterContentPart: p.IsMasterContentPart, isRequired: p.IsRequired };
                });
            });
            $scope.onDesignerSnippetSelectToggled(true);
            webApiService.get('api/Articles/GeneratedSections').then(function (result) {
                designer.generatedSections = result.items.map(function (s) { return { key: s.Key, title: s.Title, description: s.Description, profileKind: s.ProfileKind }; });
            });
        }
        function saveDesigner(id) {
            if ($scope.articleContext.documentType !== 3) return null;
            return webApiService.put('api/Articles/' + id + '/Parts', {
                Parts: designer.parts.map(function (p, i) {
                    return { DocumentProfilePartId: p.id, Kind: p.kind, Name: p.name, SnippetArticleId: p.snippetArticleId, SectionKey: p.sectionKey, SortOrder: i, IsMasterContentPart: !!p.isMasterContentPart, IsRequired: !!p.isRequired };
                })
            }, $scope.apiCalls);
        }
        function addPart(kind) {
            designer.parts.push({ kind: kind, name: '', isMasterContentPart: kind === 0 && !designer.parts.some(function (p) { return p.isMasterContentPart; }) });
            $scope.pristine = false;
        }
        $scope.addSnippetPart = function () { addPart(1); };
        $scope.addContentPart = function () { addPart(0); };
        $scope.addGeneratedPart = function () { addPart(2); };
        $scope.removeDesignerPart = function (index) { designer.parts.splice(index, 1); $scope.pristine = false; };
        $scope.setMasterContentPart = function (part) {
            designer.parts.forEach(function (p) { p.isMasterContentPart = p === part; });
            $scope.pristine = false;
        };
        // A Snippet part's picker: the Snippets, loaded again as it opens, each shown by its name.
        $scope.onDesignerSnippetSelectToggled = function (isOpen) {
            if (!isOpen) return;
            webApiService.get('api/Articles', { documentType: 1, numberOfItems: 1000, page: 1 }).then(function (result) {
                designer.snippetOptions = result.items.map(function (s) { return { id: s.ArticleId, name: s.Title }; });
            });
        };
        $scope.getSnippetOptionName = function (option) { return option && option.name; };
        $scope.getSnippetEditHref = function (part) { return part.snippetArticleId ? webClientBaseUrl + 'Repository/ItemEdit?item=Snippet&id=' + part.snippetArticleId : null; };
        var newSnippet = $scope.newSnippetManager = new ModalHandle();
        newSnippet.apiCalls = webApiService.connection();
        $scope.createSnippetForPart = function (part) { angular.extend(newSnippet, { part: part, name: '' }).open(); };
        newSnippet.create = function () {
            webApiService.post('api/Articles', { Title: newSnippet.name, Slug: articleNamingService.slug(newSnippet.name), DocumentType: 1, ContentType: 1 }, newSnippet.apiCalls).then(function (result) {
                var snippet = result.items[0];
                designer.snippetOptions.push({ id: snippet.ArticleId, name: snippet.Title });
                newSnippet.part.snippetArticleId = snippet.ArticleId;
                $scope.pristine = false;
                newSnippet.close();
            });
        };
        $scope.snippetPartPreviewManager = {};
        $scope.openDocumentProfileSnippetPreview = function (part) {
            $scope.snippetPartPreviewManager.url = webClientBaseUrl + 'Repository/Article/' + part.snippetArticleId;
            $('#DocumentProfileSnippetPreviewModal').modal('show');
        };
        $scope.onGeneratedSectionChanged = function (part) {
            var section = designer.generatedSections.filter(function (s) { return s.key === part.sectionKey; })[0];
            if (section && !part.name) part.name = section.title;
            $scope.pristine = false;
        };
    }]);
