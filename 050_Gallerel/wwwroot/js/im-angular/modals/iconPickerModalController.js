// The icon picker modal (Modals/IconPickerModal): the custom SVG icons of api/icons/custom, grouped by category, searched
// by name, uploaded, renamed and deleted; and the Font Awesome and Mermaid sets, from the catalogues copy-libs.js writes
// (lib/icons/fontawesome.json, lib/icons/mermaid.json), by category. Its manager, a ModalManager on the page (ng-init="xManager.setModal(init('Id',
// xManager))"), opens it with xManager.open(current, onUse, staged): current is the icon in use ({iconSource,
// iconReference}), onUse(icon) gets the icon chosen with Use ({iconSource, iconReference, IconSource, IconReference,
// displayName}: 'custom', its id and 3, with imageUrl; 'fontawesome', its classes ('fas fa-user') and 1, with faClass;
// 'mermaid', icons/mermaid/<category>/<name>.svg and 4, with imageUrl), staged the SVGs an import offers to upload ([{Name, SvgContent}]). A page
// that renders the picker without opening it (no manager of its own) gets the ModalManager its ng-init names from here.
gallerelApp.controller('iconPickerModalController', ['$scope', '$attrs', '$q', '$http', 'webApiService', function ($scope, $attrs, $q, $http, webApiService) {
    var route = 'api/icons/custom', icons = [], sets = [], seen = {}, onUse = null, manager = ($attrs.ngInit || '').split('.')[0];
    if (manager && !$scope[manager]) $scope.$parent[manager] = new ModalManager();
    $scope.apiCalls = webApiService.connection();
    $scope.modal = { isMaximized: false };
    $scope.categoryGroups = [{ type: 'custom', groupName: 'Custom', icon: 'fas fa-upload', expanded: true, categories: [] },
        { type: 'fontawesome', groupName: 'Font Awesome', icon: 'fab fa-font-awesome', categories: [] }, { type: 'mermaid', groupName: 'Mermaid', icon: 'fas fa-diagram-project', categories: [] }];
    $scope.filteredIcons = [];
    $scope.stagedIcons = [];
    $scope.uploadPanel = { visible: false };

    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function (current, use, staged) {
            $scope.currentSelectedIcon = current && current.iconReference ? current : null;
            onUse = use;
            $scope.stagedIcons = staged || [];
            $scope.pickedIcon = $scope.deletingIcon = $scope.editingIcon = $scope.editingCategory = null;
            $scope.uploadPanel = { visible: false };
            load();
            $('#' + modalId).modal('show');
        };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };

    function toIcon(asset) {
        var id = String(asset.IconAssetId);
        return { iconSource: 'custom', iconReference: id, IconSource: 3, IconReference: id, displayName: asset.Name, category: asset.Category || 'Uncategorized',
            imageUrl: webClientBaseUrl + route + '/' + id };
    }

    // The Font Awesome and Mermaid sets: a set's catalogue is read once a page, when its group is opened or a search asks
    // for it; its categories, each with its icons, in the set's group of the sidebar.
    var catalogues = {
        fontawesome: function (data, cat) {
            return cat.icons.map(function (name) {
                var reference = data.icons[name][1] + ' fa-' + name;
                return { iconSource: 'fontawesome', iconReference: reference, IconSource: 1, IconReference: reference, faClass: reference, displayName: data.icons[name][0], category: cat.label };
            });
        },
        mermaid: function (data, cat) {
            return cat.icons.map(function (icon) {
                var reference = 'icons/mermaid/' + cat.slug + '/' + icon.name + '.svg';
                return { iconSource: 'mermaid', iconReference: reference, IconSource: 4, IconReference: reference, displayName: icon.name, category: cat.label,
                    imageUrl: $scope.getStagedPreviewDataUri(icon.svg) };
            });
        }
    };
    function loadSet(group) {
        if (!catalogues[group.type]) return $q.when();
        group.loading = group.loading || $http.get(webClientBaseUrl + 'lib/icons/' + group.type + '.json').then(function (response) {
            group.categories = response.data.categories.map(function (cat) {
                var list = catalogues[group.type](response.data, cat);
                list.forEach(function (icon) { if (!seen[icon.iconReference]) sets.push(seen[icon.iconReference] = icon); });
                return { type: group.type, slug: cat.slug, displayName: cat.label, icon: 'far fa-folder', count: list.length, icons: list };
            });
        }, function () { group.loading = null; }); // no catalogue (copy-libs.js not run): the group stays empty
        return group.loading;
    }

    function load(select) {
        $scope.isLoading = true;
        return webApiService.get(route, null, $scope.apiCalls).then(function (result) {
            icons = result.items.map(toIcon);
            var counts = {};
            icons.forEach(function (icon) { counts[icon.category] = (counts[icon.category] || 0) + 1; });
            $scope.categoryGroups[0].categories = Object.keys(counts).sort().map(function (name) {
                return { type: 'custom', slug: name, displayName: name, icon: 'far fa-folder', count: counts[name] };
            });
            $scope.uploadCategoryOptions = Object.keys(counts).sort().map(function (name) { return { value: name, label: name }; })
                .concat({ value: '__new__', label: '(new category)' });
            if (select) $scope.pickedIcon = icons.filter(function (icon) { return icon.iconReference === String(select); })[0];
            filter();
        })['finally'](function () { $scope.isLoading = false; });
    }

    function filter() {
        var query = ($scope.searchQuery || '').toLowerCase(), category = $scope.selectedCategory;
        $scope.isSearchActive = !!query;
        $scope.filteredIcons = query ? icons.concat(sets).filter(function (icon) { return (icon.displayName + ' ' + icon.iconReference).toLowerCase().indexOf(query) >= 0; })
            : category ? category.icons || icons.filter(function (icon) { return icon.category === category.slug; }) : [];
    }

    $scope.toggleCategoryGroup = function (group) { group.expanded = !group.expanded; loadSet(group); };
    $scope.getGroupTotalCount = function (group) { return group.categories.reduce(function (n, cat) { return n + cat.count; }, 0); };
    $scope.selectCategory = function (cat) { $scope.selectedCategory = cat; $scope.searchQuery = ''; filter(); };
    $scope.onSearchChange = function () {
        filter();
        if ($scope.searchQuery) $q.all($scope.categoryGroups.map(loadSet)).then(filter);
    };
    $scope.canonicalIconKey = function (icon) { return icon.iconSource + ':' + icon.iconReference; };
    $scope.isSelected = function (icon) { return !!$scope.pickedIcon && $scope.canonicalIconKey($scope.pickedIcon) === $scope.canonicalIconKey(icon); };
    $scope.selectIcon = function (icon) { $scope.pickedIcon = icon; };
    $scope.getIconTooltip = function (icon) { return icon.displayName + ' (' + icon.category + ')'; };
    $scope.isCurrentIconFontAwesome = function () { return $scope.currentSelectedIcon.iconSource === 'fontawesome'; };
    $scope.getCurrentSelectedFaClass = function () { return $scope.currentSelectedIcon.iconReference; };

    // Use: hands the chosen icon to the page and closes.
    $scope.useSelectedIcon = function () {
        if (!$scope.pickedIcon) return;
        if (onUse) onUse($scope.pickedIcon);
        $scope.modal.close();
    };

    // Upload: an SVG file (or one of the import's staged SVGs) with a name and a category, posted to api/icons/custom.
    $scope.hasStagedUploadChoices = function () { return $scope.stagedIcons.length > 0; };
    $scope.showUploadPanel = function () {
        $scope.uploadPanel = { visible: true, mode: $scope.hasStagedUploadChoices() ? 'staged' : 'file', name: '',
            categorySelection: $scope.selectedCategory ? $scope.selectedCategory.slug : null };
    };
    $scope.hideUploadPanel = function () { $scope.uploadPanel = { visible: false }; };
    $scope.selectStagedUploadIcon = function (index) {
        var icon = $scope.stagedIcons[index];
        angular.extend($scope.uploadPanel, { selectedStagedIndex: index, svg: icon.SvgContent, fileName: null, name: $scope.uploadPanel.name || icon.Name || '' });
    };
    $scope.getStagedPreviewDataUri = function (svg) { return 'data:image/svg+xml;base64,' + btoa(unescape(encodeURIComponent(svg || ''))); };
    $scope.onFileSelected = function (input) {
        var file = input.files && input.files[0];
        if (!file) return;
        var reader = new FileReader();
        reader.onload = function () {
            $scope.$apply(function () {
                angular.extend($scope.uploadPanel, { svg: reader.result, fileName: file.name, name: $scope.uploadPanel.name || file.name.replace(/\.svg$/i, ''), error: null });
            });
        };
        reader.readAsText(file);
    };
    $scope.canSubmitUpload = function () { return !$scope.uploadPanel.isUploading && !!$scope.uploadPanel.svg && !!($scope.uploadPanel.name || '').trim(); };
    $scope.doUpload = function () {
        var panel = $scope.uploadPanel;
        var category = panel.categorySelection === '__new__' ? panel.newCategoryName : panel.categorySelection;
        panel.isUploading = true;
        webApiService.post(route, { Name: panel.name.trim(), Category: category || null, FileName: panel.fileName, SvgContent: panel.svg }, $scope.apiCalls).then(function (result) {
            $scope.hideUploadPanel();
            return load(result.items[0] && result.items[0].IconAssetId);
        }, function (message) {
            panel.error = message;
            panel.isUploading = false;
        });
    };

    // Delete: the banner's Delete removes the icon from the library.
    $scope.confirmDeleteIcon = function (icon, $event) { $event.stopPropagation(); $scope.deletingIcon = icon; };
    $scope.cancelDeleteIcon = function ($event) { $event.stopPropagation(); $scope.deletingIcon = null; };
    $scope.executeDeleteIcon = function ($event) {
        $event.stopPropagation();
        webApiService.remove(route + '/' + $scope.deletingIcon.iconReference, $scope.apiCalls).then(function () {
            if ($scope.isSelected($scope.deletingIcon)) $scope.pickedIcon = null;
            $scope.deletingIcon = null;
            return load();
        });
    };

    // Rename an icon, or a category (each of its icons moved to the new name), through PUT api/icons/custom/N.
    function rename(list, name, category) {
        return $q.all(list.map(function (icon) {
            return webApiService.put(route + '/' + icon.iconReference, { Name: name || icon.displayName, Category: category === 'Uncategorized' ? null : category }, $scope.apiCalls);
        })).then(function () { $scope.editingIcon = $scope.editingCategory = null; return load(); });
    }
    $scope.startRenameIcon = function (icon, $event) { $event.stopPropagation(); $scope.editingIcon = { iconReference: icon.iconReference, newName: icon.displayName, icon: icon }; };
    $scope.cancelRenameIcon = function ($event) { $event.stopPropagation(); $scope.editingIcon = null; };
    $scope.saveRenameIcon = function ($event) { $event.stopPropagation(); rename([$scope.editingIcon.icon], $scope.editingIcon.newName, $scope.editingIcon.icon.category); };
    $scope.startRenameCategory = function (cat, $event) {
        $event.stopPropagation();
        $scope.editingCategory = { originalSlug: cat.slug, newName: cat.displayName, iconCount: cat.count };
    };
    $scope.cancelRenameCategory = function ($event) { $event.stopPropagation(); $scope.editingCategory = null; };
    $scope.saveRenameCategory = function ($event) {
        $event.stopPropagation();
        var slug = $scope.editingCategory.originalSlug;
        $scope.isCategoryRenameInFlight = true;
        rename(icons.filter(function (icon) { return icon.category === slug; }), null, $scope.editingCategory.newName.trim())['finally'](function () {
            $scope.isCategoryRenameInFlight = false;
            $scope.selectedCategory = null;
        });
    };
}]);
