// The Images and Files pages (/Repository/Images, /Repository/Files and /Admin/...: Views/Admin/Images): the shared
// assets of the page's kind from api/SharedAssets (sharedAssets, imagePickerModalController.js), a page at a time,
// found by text and shown in three layouts; a card's View (with Previous and Next), Copy Reference and Edit (metadata,
// tags and the file replaced; a changed slug is confirmed first); Archive, Restore and Hard Delete through their
// confirm modals; Upload New opens the image picker (UploadAssetModal, uploadAssetPickerManager) on its upload form.
// The With Selected menu's Archive, Restore, Manage Tags and Permanently Delete of the checked assets (multiCheck, batch,
// hardDelete): 069 has no batch routes for them, so each asset is archived, restored, saved with its tags or erased.
gallerelApp.controller('imageManagerController', ['$scope', '$q', 'NgTableParams', 'sharedAssets', 'webApiService', 'multiCheck', 'withSelectedBatch', 'hardDeleteBatch',
    function ($scope, $q, NgTableParams, sharedAssets, webApiService, multiCheck, withSelectedBatch, hardDeleteBatch) {
    $scope.apiCalls = webApiService.connection();
    $scope.tableData = $scope.images = [];
    $scope.totalImages = 0;
    $scope.filters = { search: '', tags: [], includeDeleted: false };
    $scope.viewModes = [{ key: 'grid', label: 'Grid', icon: 'fas fa-table-cells-large' }, { key: 'compact', label: 'Compact', icon: 'fas fa-grip' }, { key: 'list', label: 'List', icon: 'fas fa-list' }];
    $scope.viewMode = 'grid';
    $scope.imageViewModal = new ModalHandle();
    $scope.imageViewModal.setId('viewImageModal');
    $scope.imageEditModal = new ModalHandle();
    $scope.imageEditModal.setId('editImageModal');
    $scope.uploadAssetPickerManager = new ModalManager();
    $scope.formatFileSize = sharedAssets.fileSize;
    $scope.getFileTypeIcon = function (contentType, fileName) { return 'far ' + sharedAssets.fileIcon(contentType, fileName); };

    $scope.initAssetKind = function (kind) {
        $scope.assetKind = kind;
        $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
            getData: function (params) {
                var query = { kind: kind, search: $scope.filters.search, includeArchived: $scope.filters.includeDeleted, page: params.page(), pageSize: params.count() };
                if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
                return sharedAssets.list(query, $scope.apiCalls).then(function (result) {
                    // The cards' thumbnail address changes with the asset (ng-src waits for every value it names).
                    result.items.forEach(function (image) { image._cacheBuster = Date.parse(image.Changed) || 0; });
                    params.total(result.total);
                    $scope.tableData = $scope.images = result.items;
                    $scope.totalImages = result.total;
                    return result.items;
                }, function (message) {
                    $scope.tableData = $scope.images = [];
                    $scope.tableData.message = message;
                    return [];
                });
            }
        });
        $scope.loadImages();
    };

    // A search from the first page; the pager's page and count reload the page they name.
    $scope.loadImages = function () { $scope.tableParams.page(1); $scope.tableParams.reload(); };
    $scope.$watch('tableParams.isDataReloadRequired()', function (required) { if (required) $scope.tableParams.reload(); });
    $scope.$watch('[filters.tags, filters.includeDeleted]', function (value, old) { if (value !== old) $scope.loadImages(); }, true);

    $scope.setViewMode = function (key) { $scope.viewMode = key; };
    $scope.getImageColumnClasses = function () {
        return { grid: 'col-6 col-md-4 col-lg-3 col-xl-2 mb-3', compact: 'col-4 col-md-3 col-lg-2 mb-2', list: 'col-12 mb-2' }[$scope.viewMode];
    };
    $scope.getCompactModeTooltip = function (image) { return (image.Title || image.Name) + ' (' + image.Name + ', ' + sharedAssets.fileSize(image.FileSize) + ')'; };
    $scope.assetLocalTime = function (value) { return value ? moment.utc(value).local().format('YYYY-MM-DD HH:mm') : ''; };
    $scope.assetDateTitle = function (label, value, by) { return label + ' ' + $scope.assetLocalTime(value) + (by ? ' by ' + by : ''); };

    function toast(message) {
        $scope.toastMessage = message;
        $('#imageToast').toast('show');
    }
    function copy(name) {
        var reference = sharedAssets.reference($scope.assetKind, name);
        if (navigator.clipboard) navigator.clipboard.writeText(reference);
        toast('Copied ' + reference);
    }
    $scope.copyReference = function (image) { copy(image.Name); };

    // View, and the previous and next of the page.
    $scope.viewImage = function (image) { $scope.viewingImage = image; $scope.imageViewModal.open(); };
    function viewing() { return $scope.images.indexOf($scope.viewingImage); }
    $scope.hasPreviousViewingImage = function () { return viewing() > 0; };
    $scope.hasNextViewingImage = function () { var i = viewing(); return i >= 0 && i < $scope.images.length - 1; };
    $scope.viewPreviousImage = function () { if ($scope.hasPreviousViewingImage()) $scope.viewingImage = $scope.images[viewing() - 1]; };
    $scope.viewNextImage = function () { if ($scope.hasNextViewingImage()) $scope.viewingImage = $scope.images[viewing() + 1]; };

    // Upload New: the picker on its upload form alone; the new asset is then listed.
    $scope.openUploadForm = function () {
        $scope.uploadAssetPickerManager.open({ mode: $scope.assetKind, uploadOnly: true, select: function (asset) {
            toast('Uploaded ' + asset.Name);
            $scope.loadImages();
        } });
    };

    // Edit: the metadata and tags, saved with PUT; a changed slug (which breaks its references) is confirmed first.
    $scope.editImage = function (image) {
        $scope.edit = { image: image, originalName: image.Name, name: image.Name, title: image.Title, altText: image.AltText, description: image.Description,
            copyrightText: image.CopyrightText, copyrightUrl: image.CopyrightUrl, uiSelectTags: (image.Tags || []).slice() };
        $scope.imageEditModal.open();
    };
    $scope.$watch('edit.name', function (name) {
        if (!$scope.edit) return;
        $scope.edit.nameError = name ? sharedAssets.slugError(name) : 'A Slug is required.';
        $scope.edit.nameChanged = name !== $scope.edit.originalName;
    });
    $scope.hideEditForm = function () { $scope.imageEditModal.close(); };
    $scope.copyEditReference = function () { copy($scope.edit.name); };
    $scope.submitEdit = function () {
        if ($scope.edit.nameError) return;
        if ($scope.edit.nameChanged) $('#ConfirmModalRenameImage').modal('show'); else save();
    };
    $scope.confirmRename = function () { $('#ConfirmModalRenameImage').modal('hide'); save(); };
    $scope.cancelRename = function () { $scope.edit.name = $scope.edit.originalName; };

    function save() {
        var edit = $scope.edit;
        edit.isSubmitting = true;
        sharedAssets.update(angular.extend({}, edit.image, { Name: edit.name, Title: edit.title, AltText: edit.altText, Description: edit.description,
            CopyrightText: edit.copyrightText, CopyrightUrl: edit.copyrightUrl, Tags: edit.uiSelectTags }), $scope.apiCalls).then(function () {
            $scope.imageEditModal.close();
            toast('Saved ' + edit.name);
            $scope.tableParams.reload();
        }).finally(function () { edit.isSubmitting = false; });
    }

    // Replace the file (the input calls this from outside Angular's digest).
    $scope.onEditReplaceFileSelected = function (input) {
        var file = input.files && input.files[0];
        if (!file) return;
        $scope.$apply(function () {
            var edit = $scope.edit;
            edit.replaceError = sharedAssets.fileError($scope.assetKind, file);
            edit.replaceFile = edit.replaceError ? null : file;
            edit.replacePreviewUrl = edit.replaceFile && window.URL && URL.createObjectURL ? URL.createObjectURL(file) : null;
        });
    };
    $scope.clearReplaceFile = function () {
        $scope.edit.replaceFile = $scope.edit.replacePreviewUrl = null;
        $('#editReplaceFileInput').val('');
    };
    $scope.submitReplaceFile = function () {
        var edit = $scope.edit;
        edit.isReplacing = true;
        sharedAssets.replaceFile(edit.image.SharedAssetId, edit.replaceFile, $scope.apiCalls).then(function (asset) {
            edit.image = angular.extend(asset, { _cacheBuster: Date.now() });
            $scope.clearReplaceFile();
            $scope.tableParams.reload();
        }, function (message) { edit.replaceError = message; }).finally(function () { edit.isReplacing = false; });
    };

    // A card's Archive, Restore and Hard Delete: the card picked (setSelectedImage) and its confirm's Yes.
    $scope.setSelectedImage = function (image) { $scope.selectedImage = image; };
    function act(request, modalId) {
        request($scope.selectedImage.SharedAssetId, $scope.apiCalls).then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }
    $scope.archiveImage = function () { act(sharedAssets.archive, 'ConfirmModalDeleteImage'); };
    $scope.restoreImage = function () { act(sharedAssets.restore, 'ConfirmModalRestoreImage'); };
    $scope.hardDeleteImage = function () { act(sharedAssets.hardDelete, 'ConfirmModalHardDeleteImage'); };

    // Each asset's call, its status as a batch route gives it.
    function each(ids, request) {
        return $q.all(ids.map(function (id) {
            return request(id).then(function () { return 'Done'; }, function () { return 'Fail'; });
        })).then(function (statuses) { return { items: statuses }; });
    }
    function reload() { $scope.tableParams.reload(); }
    $scope.multiCheck = multiCheck($scope, function () { return $scope.images; }, 'SharedAssetId');
    $scope.batch = withSelectedBatch($scope, $scope.multiCheck, { name: 'batch', key: 'SharedAssetId', done: reload, send: function (action, ids, body) {
        if (action === 'Tags') {
            var assets = {};
            $scope.multiCheck.selected().forEach(function (image) { assets[image.SharedAssetId] = image; });
            return each(ids, function (id) {
                var tags = (assets[id].Tags || []).filter(function (tag) { return body.RemoveTagIds.indexOf(tag.TagId) < 0; });
                body.AddTagIds.forEach(function (tagId) { if (!tags.some(function (tag) { return tag.TagId === tagId; })) tags.push({ TagId: tagId }); });
                return sharedAssets.update(angular.extend({}, assets[id], { Tags: tags }), $scope.apiCalls);
            });
        }
        return each(ids, function (id) { return (action === 'Delete' ? sharedAssets.archive : sharedAssets.restore)(id, $scope.apiCalls); });
    } });
    $scope.hardDelete = hardDeleteBatch($scope.multiCheck, { modalId: 'ConfirmModalBatchHardDeleteImage', done: reload, send: function (images) {
        return each(images.map(function (image) { return image.SharedAssetId; }), function (id) { return sharedAssets.hardDelete(id, $scope.apiCalls); });
    } });
    withSelectedBatch.tagChoices($scope.selectDirectorArticleTags = {});
}]);
