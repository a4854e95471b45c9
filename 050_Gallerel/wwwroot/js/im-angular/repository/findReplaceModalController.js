// The find and replace modal (Modals/Repository/_FindReplaceModal, opened by the page's Find and replace button): the
// text to find (as typed or a regular expression; match case, whole word) and its replacement in the kinds of documents
// picked (Settings). Preview (contentReplaceService: api/ContentSearch/Replace/Preview) lists every occurrence, all
// selected; Replace writes the selected ones of the preview shown (api/ContentSearch/Replace) and shows the outcome;
// Preview again starts over.
gallerelApp.controller('findReplaceModalController', ['$scope', 'contentReplaceService', function ($scope, contentReplaceService) {
    $scope.modal = { isMaximized: false };
    $scope.search = { text: '', settings: { regex: false, matchCase: false, wholeWord: false, showPanel: false } };
    $scope.replace = { active: true, text: '', selected: {} };
    $scope.state = {};
    var previewed;
    $scope.init = function (modalId) {
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };

    // The kinds of documents replaced in (ContentReplaceManager.ReplaceableTypes), all at first.
    var picker = $scope.kindPicker = {
        kinds: ['Articles', 'Snippets', 'Templates'].map(function (name, type) { return { Key: String(type), Name: name, Group: 'Documents', type: type }; }),
        searched: { 0: true, 1: true, 2: true },
        isSearched: function (kind) { return !!picker.searched[kind.type]; },
        toggle: function (kind) {
            picker.searched[kind.type] = !picker.searched[kind.type];
            picker.model = picker.kinds.filter(picker.isSearched);
            $scope.onSettingsChanged();
        },
        summary: function () { return picker.model.map(function (kind) { return kind.Name; }).join(', ') || 'No kinds of documents'; }
    };
    picker.model = picker.kinds.slice();

    function request() {
        var settings = $scope.search.settings;
        return { Q: $scope.search.text, Mode: settings.regex ? 'Regex' : 'Phrase', MatchCase: settings.matchCase, WholeWord: settings.wholeWord, Replacement: $scope.replace.text, DocumentTypes: picker.model.map(function (kind) { return kind.type; }) };
    }
    $scope.togglePanel = function () { $scope.search.settings.showPanel = !$scope.search.settings.showPanel; };
    $scope.onSettingsChanged = function () { $scope.state.warning = $scope.state.error = null; };
    $scope.isPreviewCurrent = function () { return previewed === angular.toJson(request()); };

    $scope.preview = function () {
        var replace = $scope.replace;
        $scope.onSettingsChanged();
        if (!$scope.search.text) { $scope.state.warning = 'Enter something to search for.'; return; }
        replace.loading = true;
        replace.preview = replace.result = null;
        var asked = request();
        contentReplaceService.preview(asked).then(function (preview) {
            replace.preview = preview;
            previewed = angular.toJson(asked);
            $scope.selectAllOccurrences(true);
        }, function (message) { $scope.state.error = message; }).finally(function () { replace.loading = false; });
    };
    $scope.previewAgain = $scope.preview;

    // The occurrences picked: replace.selected[occurrence key].
    function keys() { return [].concat.apply([], ($scope.replace.preview ? $scope.replace.preview.Documents : []).map(function (doc) { return doc.keys; })); }
    $scope.selectAllOccurrences = function (on) {
        $scope.replace.selected = {};
        keys().forEach(function (key) { $scope.replace.selected[key] = on; });
    };
    $scope.selectedOccurrenceCount = function () { return keys().filter(function (key) { return $scope.replace.selected[key]; }).length; };
    $scope.documentSelection = function (doc) {
        var picked = doc.keys.filter(function (key) { return $scope.replace.selected[key]; }).length;
        return picked === 0 ? 'none' : picked === doc.keys.length ? 'all' : 'some';
    };
    $scope.toggleDocument = function (doc) {
        var on = $scope.documentSelection(doc) !== 'all';
        doc.keys.forEach(function (key) { $scope.replace.selected[key] = on; });
    };
    $scope.onOccurrenceToggled = function () { $scope.onSettingsChanged(); };

    $scope.run = function () {
        var replace = $scope.replace;
        if (!replace.preview || !$scope.isPreviewCurrent()) { $scope.state.warning = 'Preview first: the search or the replacement changed.'; return; }
        var selections = replace.preview.Documents.map(function (doc) {
            var ids = [];
            doc.Fields.forEach(function (field) {
                field.Occurrences.forEach(function (occurrence) { if (replace.selected[occurrence.key]) ids.push(occurrence.Id); });
            });
            return { ArticleId: doc.ArticleId, Stamp: doc.Stamp, OccurrenceIds: ids };
        }).filter(function (selection) { return selection.OccurrenceIds.length > 0; });
        if (!selections.length) { $scope.state.warning = 'Choose at least one occurrence to replace.'; return; }
        replace.applying = true;
        contentReplaceService.apply(angular.extend(request(), { Selections: selections })).then(function (result) {
            replace.result = result;
            replace.preview = null;
        }, function (message) { $scope.state.error = message; }).finally(function () { replace.applying = false; });
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);
