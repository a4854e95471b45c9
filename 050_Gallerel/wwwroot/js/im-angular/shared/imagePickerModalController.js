// sharedAssets: the Web API's shared images and files (api/SharedAssets, answered as plain JSON: a list's total in
// X-Total-Count), for the Images and Files pages, the Repository overview's cards and the image picker. A call keeps
// its state and error message on a connection, as webApiService's do.
gallerelApp.factory('sharedAssets', ['$http', '$q', 'webApiService', function ($http, $q, webApiService) {
    var route = 'api/SharedAssets';
    var icons = { pdf: 'fa-file-pdf', word: 'fa-file-word', excel: 'fa-file-excel', sheet: 'fa-file-excel', zip: 'fa-file-zipper', image: 'fa-file-image', text: 'fa-file-lines' };

    function call(request, conn) {
        conn = conn || webApiService.connection();
        conn.state = enumState.Loading;
        conn.message = null;
        request.url = webClientBaseUrl + request.url;
        return $http(request).then(function (response) {
            conn.state = enumState.Done;
            return response;
        }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            conn.state = enumState.Error;
            conn.message = error && error.Message ? error.Message : 'The call failed (' + response.status + ')';
            return $q.reject(conn.message);
        });
    }

    // A file and form fields as multipart/form-data (the browser sets the boundary).
    function form(url, fields, conn) {
        var data = new FormData();
        angular.forEach(fields, function (value, key) { if (value !== undefined && value !== null && value !== '') data.append(key, value); });
        return call({ method: 'POST', url: url, data: data, transformRequest: angular.identity, headers: { 'Content-Type': undefined } }, conn)
            .then(function (response) { return response.data; });
    }

    return {
        list: function (params, conn) {
            return call({ method: 'GET', url: route, params: params }, conn).then(function (response) {
                return { items: response.data || [], total: parseInt(response.headers('X-Total-Count'), 10) || 0 };
            });
        },
        upload: function (fields, conn) { return form(route, fields, conn); },
        update: function (asset, conn) { return call({ method: 'PUT', url: route + '/' + asset.SharedAssetId, data: asset }, conn).then(function (r) { return r.data; }); },
        replaceFile: function (id, file, conn) { return form(route + '/' + id + '/File', { file: file }, conn); },
        archive: function (id, conn) { return call({ method: 'DELETE', url: route + '/' + id }, conn); },
        restore: function (id, conn) { return call({ method: 'PUT', url: route + '/' + id + '/Restore' }, conn); },
        hardDelete: function (id, conn) { return call({ method: 'DELETE', url: route + '/' + id + '/HardDelete' }, conn); },
        // An image's thumbnail, at most size pixels on its longer side.
        thumbnailUrl: function (asset, size) { return webClientBaseUrl + route + '/' + asset.SharedAssetId + '/Thumbnail' + (size ? '?size=' + size : ''); },
        // What an article writes to show it: {ndi}/name for an image, {ndf}/name for a file.
        reference: function (kind, name) { return (kind === 'file' ? '{ndf}/' : '{ndi}/') + name; },
        // A slug: lowercase letters, numbers and hyphens.
        slugError: function (name) { return /^[a-z0-9-]*$/.test(name || '') ? null : 'Use lowercase letters, numbers and hyphens only.'; },
        // A picked file that the Web API would refuse: an image of another type, or one over 10 MB.
        fileError: function (kind, file) {
            if (kind === 'image' && !/^image\/(png|jpeg|gif|webp|svg\+xml)$/.test(file.type)) return 'Only PNG, JPEG, GIF, WebP and SVG images can be uploaded.';
            return file.size > 10485760 ? 'The file is larger than 10 MB.' : null;
        },
        fileSize: function (bytes) {
            if (bytes == null) return '';
            var units = ['B', 'KB', 'MB', 'GB'], i = 0;
            while (bytes >= 1024 && i < units.length - 1) { bytes /= 1024; i++; }
            return (i ? bytes.toFixed(1) : bytes) + ' ' + units[i];
        },
        fileIcon: function (contentType, fileName) {
            var key = Object.keys(icons).filter(function (k) { return (contentType || '').indexOf(k) >= 0 || (k === 'zip' && /\.zip$/i.test(fileName || '')); })[0];
            return icons[key] || 'fa-file';
        }
    };
}]);

// The image picker modal (Modals/ImagePickerModal): its manager, a ModalManager the page puts on its scope, hands itself
// to init(modalId, manager) and gets the modal back. manager.open({ mode: 'image' | 'file', uploadOnly: true, sizes: [...],
// select: function (asset, choice) {...} }) opens it on the library of that kind (images by default), or with uploadOnly
// on its upload form alone; select is called with the asset chosen by Insert (Select), and choice { altText,
// displayText, size } (the insert form's), or with the asset just uploaded on the upload form alone.
gallerelApp.controller('imagePickerModalController', ['$scope', 'sharedAssets', 'webApiService', function ($scope, sharedAssets, webApiService) {
    var pageSize = 30, modalId, select;
    $scope.modal = { isMaximized: false };
    $scope.apiCalls = webApiService.connection();
    $scope.images = [];
    $scope.totalImages = 0;
    $scope.selectedImage = null;
    $scope.filters = { search: '', selectedTags: [], page: 1 };
    $scope.insertForm = {};
    $scope.upload = { visible: false };
    $scope.formatFileSize = sharedAssets.fileSize;
    $scope.getFileTypeIcon = sharedAssets.fileIcon;
    $scope.getFileTypeLabel = function (type) { return type ? type.replace(/^.*\//, '').toUpperCase() : ''; };
    $scope.getImageUrl = sharedAssets.thumbnailUrl;

    function setKind(kind) {
        $scope.assetKind = kind === 'file' ? 'file' : 'image';
        $scope.isImageMode = $scope.assetKind === 'image';
        $scope.isFileMode = !$scope.isImageMode;
    }
    setKind('image');

    $scope.init = function (id, manager) {
        modalId = id;
        $scope.manager = manager;
        $scope.modal.open = function (options) {
            options = options || {};
            setKind(options.mode);
            select = options.select || angular.noop;
            $scope.uploadOnly = !!options.uploadOnly;
            $scope.sizeOptions = options.sizes || [];
            $scope.showSizeSelector = $scope.sizeOptions.length > 0;
            $scope.insertForm = { selectedSize: $scope.sizeOptions[0] };
            $scope.selectedImage = null;
            $scope.filters.page = 1;
            $scope.upload = { visible: false };
            if ($scope.uploadOnly) $scope.showUploadForm(); else load();
            $('#' + modalId).modal('show');
        };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };

    function load() {
        $scope.isLoading = true;
        var tagIds = $scope.filters.selectedTags.map(function (tag) { return tag.TagId; }).join(',');
        return sharedAssets.list({ kind: $scope.assetKind, search: $scope.filters.search, tagIds: tagIds || undefined, page: $scope.filters.page, pageSize: pageSize }, $scope.apiCalls)
            .then(function (result) {
                $scope.images = result.items;
                $scope.totalImages = result.total;
            }).finally(function () { $scope.isLoading = false; });
    }

    $scope.onSearchChange = function () { $scope.filters.page = 1; load(); };
    $scope.onTagFilterChanged = $scope.onSearchChange;
    $scope.pageCount = function () { return Math.ceil($scope.totalImages / pageSize); };
    $scope.hasNextPage = function () { return $scope.filters.page < $scope.pageCount(); };
    $scope.goToPage = function (page) { $scope.filters.page = page; load(); };

    // The tag filter's choices, once it is opened: the tags whose name has what was typed.
    $scope.selectDirectorArticleTags = {
        values: [],
        load: function ($select) {
            if (!$select.open) return;
            return webApiService.get('api/Tags/Search', { filter: $select.search, numberOfItems: 50, page: 1 }).then(function (result) {
                $scope.selectDirectorArticleTags.values = result.items;
            });
        },
        loadMore: angular.noop
    };

    $scope.isSelected = function (image) { return !!$scope.selectedImage && $scope.selectedImage.SharedAssetId === image.SharedAssetId; };
    $scope.selectImage = function (image) {
        $scope.selectedImage = image;
        $scope.insertForm.altTextOverride = '';
        $scope.insertForm.displayTextOverride = image.Title || image.Name;
    };

    $scope.insertImage = function () {
        var image = $scope.selectedImage;
        if (!image) return;
        $scope.modal.close();
        select(image, {
            altText: $scope.insertForm.altTextOverride || image.AltText || image.Title || image.Name,
            displayText: $scope.insertForm.displayTextOverride || image.Title || image.Name,
            size: $scope.insertForm.selectedSize
        });
    };
    $scope.cancelModal = function () { $scope.modal.close(); };

    // The upload form.
    $scope.showUploadForm = function () {
        $scope.upload = { visible: true, title: '', name: '', altText: '', description: '', copyrightText: '', copyrightUrl: '', tags: [] };
    };
    // Cancel: an upload-only modal closes, else the gallery shows again.
    $scope.cancelUpload = function () {
        if ($scope.uploadOnly) $scope.modal.close(); else $scope.upload = { visible: false };
    };
    $scope.$watch('upload.name', function (name) { if ($scope.upload) $scope.upload.nameError = sharedAssets.slugError(name); });

    function pick(file) {
        var upload = $scope.upload;
        upload.dropZoneError = sharedAssets.fileError($scope.assetKind, file);
        if (upload.dropZoneError) return;
        upload.file = file;
        upload.detectedSize = file.size;
        upload.detectedType = file.type;
        upload.detectedWidth = upload.detectedHeight = null;
        upload.previewUrl = $scope.isImageMode && window.URL && URL.createObjectURL ? URL.createObjectURL(file) : null;
        if (upload.previewUrl) {
            var img = new Image();
            img.onload = function () { $scope.$apply(function () { upload.detectedWidth = img.naturalWidth; upload.detectedHeight = img.naturalHeight; }); };
            img.src = upload.previewUrl;
        }
    }

    // The file input and the drop zone call these from outside Angular's digest.
    $scope.triggerUploadFileInput = function () { document.getElementById(modalId + 'UploadFileInput').click(); };
    $scope.onUploadDropZoneKeydown = function (event) {
        if (event.key === 'Enter' || event.key === ' ') { event.preventDefault(); $scope.triggerUploadFileInput(); }
    };
    $scope.onUploadFileSelected = function (input) {
        if (input.files && input.files[0]) $scope.$apply(function () { pick(input.files[0]); });
        input.value = '';
    };
    $scope.onUploadDragOver = function (event) {
        event.preventDefault();
        if (!$scope.upload.isDragOver) $scope.$apply(function () { $scope.upload.isDragOver = true; });
    };
    $scope.onUploadDragLeave = function () { $scope.$apply(function () { $scope.upload.isDragOver = false; }); };
    $scope.onUploadDrop = function (event) {
        event.preventDefault();
        var files = event.dataTransfer && event.dataTransfer.files;
        $scope.$apply(function () {
            $scope.upload.isDragOver = false;
            if (files && files[0]) pick(files[0]);
        });
    };

    // Upload: the Title is required; the new asset is then picked (or, on the upload form alone, handed back).
    $scope.submitUpload = function () {
        var upload = $scope.upload;
        if (!upload.file || upload.nameError) return;
        if (!(upload.title || '').trim()) { upload.dropZoneError = 'A Title is required.'; return; }
        upload.isSubmitting = true;
        sharedAssets.upload({
            file: upload.file, kind: $scope.assetKind, title: upload.title, name: upload.name, altText: $scope.isImageMode ? upload.altText : null,
            description: upload.description, copyrightText: upload.copyrightText, copyrightUrl: upload.copyrightUrl,
            tagIds: upload.tags.map(function (tag) { return tag.TagId; }).join(',')
        }, $scope.apiCalls).then(function (asset) {
            if ($scope.uploadOnly) { $scope.modal.close(); select(asset); return; }
            $scope.upload = { visible: false };
            $scope.filters.page = 1;
            load().then(function () { $scope.selectImage(asset); });
        }, function (message) {
            upload.dropZoneError = message;
        }).finally(function () { upload.isSubmitting = false; });
    };
}]);
