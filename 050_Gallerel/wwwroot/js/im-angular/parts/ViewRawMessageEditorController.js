// The raw message editor (Parts/ViewRawMessageEditor, in the View Raw Message and Repair Message modals):
// init(manager, resolveEncoding) takes the modal's editor manager, on which the modal sets `event` ({eventId,
// messageId, logViewId, logDatabaseId, bodyId}) to show; the body comes as text from Message/View (raw), decoded in the
// encoding picked in the controls (`encoding.type`), or first, with resolveEncoding, in the one the Web API resolves
// for the message (api/LogEvents/Encoding). CodeMirror edits it (read-only where the manager says so); the cursor's
// line and column and the selection go to `editorSettings`. The manager gets getText() and isEdited() for its modal.
// While the body loads, or when it could not be read, the view shows `messageLoading` (its apiState, the view's
// enumState) instead of the editor. The second event's pane (manager.event2, a comparison) stays hidden: nothing sets it.
gallerelApp.controller('viewRawMessageEditorController', ['$scope', '$element', '$http', '$timeout', 'webApiService', function ($scope, $element, $http, $timeout, webApiService) {
    var states = { None: 0, Loading: 1, Error: 2 };
    $scope.messageLoading = { apiState: states.None, enumState: states, message: null };
    $scope.encoding = { type: null, resolved: null };
    $scope.editorSettings = { lineWrapping: false, selectionX: 1, selectionY: 1, selectionLength: 0, selectionLines: 0 };
    $scope.diffSettings = { lineWrapping: false, diffType: 'diffLines' };
    var editor, original = '', textarea = $element.find('textarea')[0];

    function editorOf() {
        if (editor) return editor;
        editor = CodeMirror.fromTextArea(textarea, { lineNumbers: true, readOnly: !!$scope.manager.readOnly, lineWrapping: $scope.editorSettings.lineWrapping });
        editor.on('cursorActivity', function () {
            var cursor = editor.getCursor(), selection = editor.getSelection();
            $scope.editorSettings.selectionY = cursor.line + 1;
            $scope.editorSettings.selectionX = cursor.ch + 1;
            $scope.editorSettings.selectionLength = selection.length;
            $scope.editorSettings.selectionLines = selection ? selection.split('\n').length : 0;
            $timeout(angular.noop);
        });
        return editor;
    }

    function load() {
        var event = $scope.manager.event;
        if (!event) return;
        var params = { logViewId: event.logViewId, messageId: event.messageId, logDatabaseId: event.logDatabaseId, eventId: event.eventId, bodyId: event.bodyId || 0, raw: true };
        if ($scope.encoding.type != null) params.messageEncodingType = $scope.encoding.type;
        $scope.messageLoading.apiState = states.Loading;
        $scope.messageLoading.message = null;
        return $http.get(webClientBaseUrl + 'Message/View', { params: params, responseType: 'text', transformResponse: [function (data) { return data; }] }).then(function (response) {
            $scope.messageLoading.apiState = states.None;
            original = response.data == null ? '' : String(response.data);
            editorOf().setValue(original);
            $scope.manager.loaded = true;
            $timeout(function () { editor.refresh(); });
        }, function (response) {
            $scope.messageLoading.apiState = states.Error;
            $scope.messageLoading.message = 'The message body could not be read (' + response.status + ')';
            $scope.canReloadWithOriginalSettings = $scope.encoding.type != null;
        });
    }

    $scope.init = function (manager, resolveEncoding) {
        $scope.manager = manager;
        manager.getText = function () { return editorOf().getValue(); };
        manager.isEdited = function () { return editorOf().getValue() !== original; };
        manager.encoding = $scope.encoding;
        $scope.$watch('manager.event', function (event) {
            if (!event) return;
            $scope.manager.loaded = false;
            $scope.encoding.type = $scope.encoding.resolved = null;
            $scope.canReloadWithOriginalSettings = false;
            if (!resolveEncoding) return load();
            $scope.messageLoading.apiState = states.Loading;
            webApiService.get('api/LogEvents/Encoding', { logViewId: event.logViewId, messageId: event.messageId, logDatabaseId: event.logDatabaseId }).then(function (result) {
                var resolution = result.items[0];
                if (resolution && resolution.MessageEncodingType != null) $scope.encoding.type = $scope.encoding.resolved = resolution.MessageEncodingType;
            }).finally(load);
        });
    };

    $scope.changeEncoding = function () { load(); };
    $scope.reloadWithOriginalSettings = function () { $scope.encoding.type = null; load(); };
    // CodeMirror measures its text once the modal it is in has been shown, and once its pane shows the body (load).
    $element.closest('.modal').on('shown.bs.modal', function () { if (editor) editor.refresh(); });
    $scope.$watch('editorSettings.lineWrapping', function (value) { if (editor) editor.setOption('lineWrapping', value); });
}]);
