// articleCompositeService: an article's Document Profile on its editor's scope (the article edit page, the C4 article
// editor), for scope.article. attach($scope, modalIds) gives the Document Profile picker (the Document Profiles from
// api/Articles?documentType=3 as it opens; a change asks first, modalIds.profileChange), the profile-based article's sections
// (the composite workspace: api/Articles/N/Composite, or its preview under the newly chosen profile), the sections
// left without a place under it (danglingResolver: Delete asks first, modalIds.danglingDelete, or Move into a Content
// part; each takes effect on save), and save(articleId), which puts the sections' text, the profile change and those
// resolutions to api/Articles/N/Composite. A Markdown section's inserts put what the page's pickers pick at its cursor
// (splitEditorInserts).
gallerelApp.factory('articleCompositeService', ['webApiService', 'splitEditorInserts', function (webApiService, splitEditorInserts) {
    return {
        attach: function ($scope, modalIds) {
            var apiCalls = webApiService.connection(), change = null;
            $scope.documentProfile = { selectedProfileId: null, profiles: [] };
            $scope.compositeEditor = { parts: [], activeTab: 'editor' };
            $scope.danglingResolver = { items: [] };
            $scope.onDocumentProfileSelectToggled = function (isOpen) {
                if (!isOpen) return;
                webApiService.get('api/Articles', { documentType: 3, numberOfItems: 1000, page: 1 }, apiCalls).then(function (result) {
                    $scope.documentProfile.profiles = result.items.map(function (p) { return { id: p.ArticleId, title: p.Title }; });
                });
            };

            $scope.canUseDocumentProfiles = function () { return !!$scope.article && !$scope.article.DocumentType; };
            $scope.isProfileBasedArticle = function () { return !!$scope.article && !!$scope.article.DocumentProfileId; };
            $scope.getProfileTitle = function (profile) { return profile ? profile.title : 'No profile (free-form Article)'; };
            $scope.hasDanglingContentParts = function () { return $scope.danglingResolver.items.length > 0; };

            // The sections of the article under its profile, or under the one just chosen (preview); a new article's are
            // its profile's parts (api/Articles/P/Parts), without text.
            function load(profileId) {
                var id = $scope.article.ArticleId, query = profileId ? { preview: true, documentProfileId: profileId } : null;
                $scope.compositeEditor.loading = true;
                (id ? webApiService.get('api/Articles/' + id + '/Composite', query, apiCalls).then(function (result) { return result.items[0]; })
                    : webApiService.get('api/Articles/' + (profileId || $scope.article.DocumentProfileId) + '/Parts', null, apiCalls).then(function (result) { return { Parts: result.items, DanglingParts: [] }; })
                ).then(function (composite) {
                    $scope.compositeEditor.parts = composite.Parts.map(function (part) {
                        return { partId: part.DocumentProfilePartId, kind: part.Kind, name: part.Name, content: part.Content, readOnlyContent: part.Content, generatedBody: part.Content,
                            contentType: part.ContentType, isMasterContentPart: part.IsMasterContentPart, isRequired: part.IsRequired, snippetArticleId: part.SnippetArticleId };
                    });
                    $scope.danglingResolver.items = composite.DanglingParts.map(function (d) {
                        return { contentArticleId: d.ContentArticleId, partName: d.PartName, preview: d.Content };
                    });
                })['finally'](function () { $scope.compositeEditor.loading = false; });
            }
            $scope.loadComposite = function () {
                change = null;
                $scope.documentProfile.selectedProfileId = $scope.article.DocumentProfileId || null;
                if ($scope.isProfileBasedArticle()) { $scope.onDocumentProfileSelectToggled(true); load(); }
            };
            $scope.onCompositePartContentChanged = function () { $scope.pristine = false; };
            ['Image', 'File', 'ArticleLink', 'Snippet', 'Icon'].forEach(function (kind) {
                $scope['insertCompositePart' + kind] = function (block, $event) {
                    var at = $($event.currentTarget).closest('.btn-toolbar').siblings('textarea')[0].selectionStart;
                    splitEditorInserts($scope, kind, false, function (text) {
                        block.content = (block.content || '').slice(0, at) + text + (block.content || '').slice(at);
                        $scope.pristine = false;
                    });
                };
            });

            $scope.onDocumentProfileChanged = function () {
                $scope.documentProfileChangeConfirm = { message: 'Change the Document Profile of "' + $scope.article.Title + '"? Its sections follow the new profile when it is saved.' };
                $('#' + modalIds.profileChange).modal('show');
            };
            $scope.confirmDocumentProfileChange = function () {
                change = { profileId: $scope.documentProfile.selectedProfileId };
                $scope.article.DocumentProfileId = change.profileId;
                $scope.pristine = false;
                $('#' + modalIds.profileChange).modal('hide');
                load(change.profileId);
            };
            $scope.cancelDocumentProfileChange = function () { $scope.documentProfile.selectedProfileId = $scope.article.DocumentProfileId || null; };

            $scope.requestDeleteDanglingContentPart = function (item) {
                $scope.danglingResolver.pendingDelete = item;
                $('#' + modalIds.danglingDelete).modal('show');
            };
            $scope.confirmDeleteDanglingContentPart = function () {
                $scope.danglingResolver.pendingDelete.resolution = 'delete';
                $scope.danglingResolver.pendingDelete = null;
                $scope.pristine = false;
                $('#' + modalIds.danglingDelete).modal('hide');
            };
            $scope.cancelDeleteDanglingContentPart = function () { $scope.danglingResolver.pendingDelete = null; };
            $scope.undoDanglingResolution = function (item) { item.resolution = null; };
            $scope.danglingPlacementOptions = [{ key: 0, name: 'At the end' }, { key: 1, name: 'At the start' }];
            $scope.getDanglingMoveTargets = function () {
                return $scope.compositeEditor.parts.filter(function (p) { return p.kind === 0; }).map(function (p) { return { key: p.partId, name: p.name }; });
            };
            $scope.moveDanglingContentPart = function (item) { item.resolution = 'move'; $scope.pristine = false; };

            return {
                // Whether there is anything to put: a profile-based article's sections, or a profile change.
                save: function (articleId) {
                    if (!change && !$scope.isProfileBasedArticle()) return null;
                    return webApiService.put('api/Articles/' + articleId + '/Composite', {
                        ChangeDocumentProfile: !!change, DocumentProfileId: $scope.article.DocumentProfileId,
                        ContentParts: $scope.compositeEditor.parts.filter(function (p) { return p.kind === 0; })
                            .map(function (p) { return { PartId: p.partId, Content: p.content, ContentType: p.contentType }; }),
                        Resolutions: $scope.danglingResolver.items.filter(function (d) { return d.resolution; }).map(function (d) {
                            return d.resolution === 'move' ? { ContentArticleId: d.contentArticleId, Action: 1, TargetPartId: d.moveTarget.key, Placement: d.movePlacement ? d.movePlacement.key : 0 }
                                : { ContentArticleId: d.contentArticleId, Action: 0 };
                        })
                    }, apiCalls);
                }
            };
        }
    };
}]);
