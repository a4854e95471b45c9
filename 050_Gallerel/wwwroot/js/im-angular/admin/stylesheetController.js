// Stylesheet (/Admin/Stylesheet/{id}): one stylesheet's name, description, template and options, loaded from
// api/Stylesheets/{id}, or a new one from the page's blank model. Save (once something changed) puts it to
// api/Stylesheets/{id}, or posts a new one to api/Stylesheets; Delete and Restore once their confirm modal is answered.
// A shipped (system) stylesheet is read-only; its Clone to customize opens the duplicate modal. The template edit modal: below.
// Its Message Types cards' Edit pick the message types it serves (below).
gallerelApp.controller('stylesheetController', ['$scope', '$window', '$http', 'webApiService', 'DuplicateManager', function ($scope, $window, $http, webApiService, DuplicateManager) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    // The Message Types cards: the message types the stylesheet serves (its MessageTypes), those with an id
    // (messageTypesForCard, picked from api/MessageTypes) and those by name only (messageTypesByNameForCard, edited by
    // name); either card's Edit puts them back on the stylesheet, which Save sends.
    function cards(stylesheet) {
        var held = stylesheet.MessageTypes || [];
        $scope.messageTypesForCard = held.filter(function (m) { return m.MessageTypeId; }).map(function (m) { return { MessageTypeId: m.MessageTypeId, Name: m.MessageTypeName }; });
        $scope.messageTypesByNameForCard = held.filter(function (m) { return !m.MessageTypeId; }).map(function (m) { return { Name: m.MessageTypeName }; });
    }
    ['messageTypesForCard', 'messageTypesByNameForCard'].forEach(function (list) {
        var manager = $scope[list === 'messageTypesForCard' ? 'messageTypesManager' : 'messageTypesByNameManager'] = new ListManager($scope, list);
        manager.confirm = function (items) {
            $scope[list] = items;
            $scope.stylesheet.MessageTypes = $scope.messageTypesForCard.concat($scope.messageTypesByNameForCard).map(function (m) {
                return { StylesheetId: $scope.stylesheet.StylesheetId, MessageTypeId: m.MessageTypeId, MessageTypeName: m.Name };
            });
        };
    });

    // Its Type picker (Parts/Select2/StylesheetTemplateType) keeps the choice in
    // selectDirectorStylesheetTemplateTypes.value: the stylesheet's TemplateType, which Save sends.
    $scope.$watch('selectDirectorStylesheetTemplateTypes.value.direction', function (type) { if ($scope.stylesheet) $scope.stylesheet.TemplateType = type; });

    function show(stylesheet) {
        $scope.stylesheet = stylesheet;
        $scope.selectDirectorStylesheetTemplateTypes.value = { direction: stylesheet.TemplateType };
        cards(stylesheet);
        $scope.pristine = true;
        var loaded = angular.copy(stylesheet);
        var stop = $scope.$watch('stylesheet', function (value) {
            if (!angular.equals(value, loaded)) { $scope.pristine = false; stop(); }
        }, true);
    }

    $scope.init = function (id) {
        if (id == null) {
            show(angular.copy($window.stylesheetModel || {}));
            $scope.addStylesheet = true;
            return;
        }
        webApiService.get('api/Stylesheets/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.stylesheetAvailable = true;
        });
    };

    // A shipped stylesheet's "Clone to customize": the duplicate modal (DuplicateModal, its duplicateManager) on it. No
    // Duplicate route serves stylesheets: the clone is a new stylesheet (POST api/Stylesheets) with this one's settings
    // under the given name, whose page then opens.
    $scope.duplicateManager = new DuplicateManager('api/Stylesheets', function (copy) { $window.location.href = webClientBaseUrl + 'Admin/Stylesheet/' + copy.StylesheetId; });
    $scope.duplicateManager.duplicate = function () {
        var self = this, copy = angular.extend(angular.copy($scope.stylesheet), { StylesheetId: 0, Name: this.name, IsSystem: false });
        return webApiService.post('api/Stylesheets', copy, this.apiCalls).then(function (result) { self.close(); self.done(result.items[0]); });
    };
    $scope.openCloneModal = function () { $scope.duplicateManager.open($scope.stylesheet.StylesheetId); };

    $scope.isSystem = function () { return !!($scope.stylesheet && $scope.stylesheet.IsSystem); };

    $scope.save = function () {
        var saved = $scope.addStylesheet ? webApiService.post('api/Stylesheets', $scope.stylesheet, $scope.apiCalls)
            : webApiService.put('api/Stylesheets/' + $scope.stylesheet.StylesheetId, $scope.stylesheet, $scope.apiCalls);
        saved.then(function (result) {
            show(result.items[0] || $scope.stylesheet);
            $scope.addStylesheet = false;
            $scope.stylesheetAvailable = true;
        });
    };

    // The edit modal (EditStylesheetModal), which the template's split editor opens (its splitEditorManager): the template and a sample message in its two tabs, the sample as the
    // template renders it (Admin/StylesheetPreviewXslt or Liquid) in Preview, or its Invalid Input notice. Confirm puts the edited template into the
    // stylesheet (and with close shuts the modal); Undo goes back to the stylesheet's template. A preview is asked a
    // keystroke; only the answer to the latest is shown.
    var modal = '#EditStylesheetModal', previews = 0;
    $scope.splitEditorManager = { open: function () { $(modal).modal('show'); } };
    $scope.settingsPristine = true;
    function preview() {
        var liquid = $scope.stylesheet.TemplateType === 1, asked = ++previews;
        $http.post(webClientBaseUrl + 'Admin/StylesheetPreview' + (liquid ? 'Liquid' : 'Xslt'), [$('#previewStylesheet').val(), $('#previewInputData').val()],
            { params: { renderAsHTML: !!$scope.stylesheet.RenderAsHTML, contentIsJson: !!$scope.stylesheet.ContentIsJson } })
            .then(function (response) { if (asked !== previews) return; $('#previewOutputModal').html(response.data); $('#previewOutputXSLTErrorModal, #previewOutputLiquidErrorModal').addClass('d-none'); },
                function () { if (asked !== previews) return; $('#previewOutputModal').empty(); $(liquid ? '#previewOutputLiquidErrorModal' : '#previewOutputXSLTErrorModal').removeClass('d-none'); });
    }
    $(document).on('show.bs.modal', modal, function () { $scope.$applyAsync($scope.fnStylesheetUndoChangesModal); })
        .on('input', modal + ' textarea', function () { $scope.$applyAsync(function () { $scope.settingsPristine = false; }); preview(); });
    $scope.fnModalToggleTab = function (tab) {
        $('#preview-stylesheet-tab, #preview-input-data-tab').addClass('d-none').removeClass('show active');
        $('#' + tab).removeClass('d-none').addClass('show active');
    };
    $scope.fnSaveStylesheetModal = function (close) {
        $scope.stylesheet.Template = $('#previewStylesheet').val();
        $scope.settingsPristine = true;
        if (close) $(modal).modal('hide');
    };
    $scope.fnStylesheetUndoChangesModal = function () {
        $('#previewStylesheet').val($scope.stylesheet.Template || '');
        $scope.settingsPristine = true;
        preview();
    };

    $scope.deleteStylesheet = function () {
        webApiService.remove('api/Stylesheets/' + $scope.stylesheet.StylesheetId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.stylesheet.IsDeleted = true;
        });
    };

    $scope.restoreStylesheet = function () {
        webApiService.put('api/Stylesheets/' + $scope.stylesheet.StylesheetId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.stylesheet.IsDeleted = false;
        });
    };
}]);
