// The Repair Message modal (Modals/RepairMessageModal): init(modalId, manager) hands repairMessageManager the modal;
// open({eventId, messageId, logViewId, logDatabaseId, messageWrapper}) loads the message into the raw message editor
// (ViewRawMessageEditorManager, its encoding resolved), fills each transport's form from the page's message wrapper
// (the event's destinations) and from api/Message/Destinations (the event's current destination, which it selects),
// and the predefined Webhooks from api/Message/GetResendWebhookSettings. Step 2 picks the transport (File, MSMQ,
// ActiveMQ, Webhook), Step 3 its fields (an ActiveMQ or Webhook context can be loaded from the event,
// api/Message/GetMessageContext), Step 4 the comment. "Send and close" checks the transport's required fields, then
// POSTs the edited message to api/Message/Repair and closes the modal once the Web API accepted it.
gallerelApp.controller('repairMessageModalController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.modal = new ModalHandle();
    $scope.ViewRawMessageEditorManager = { event: null };
    $scope.repairConnection = webApiService.connection();
    $scope.messageDestinationTypes = ['File', 'MSMQ', 'ActiveMQ', 'Webhook'].map(function (name, id) { return { id: id, data: { name: name } }; });
    $scope.sendEncoding = { value: null };
    $scope.webhookUriSelect = { model: null };
    $scope.$watch('ViewRawMessageEditorManager.loaded', function (loaded) { $scope.messageLoaded = !!loaded; });

    function contextOf(list) { return { contextValues: (list || []).map(function (c) { return { Key: c.Key, Value: c.Value }; }), selectCheckboxes: [], contextSelectAllMaster: false }; }

    // The forms of each transport from a destination (MessageDestination as the Web API and the message wrapper give it).
    function fill(destination) {
        if (destination.File) {
            $scope.file = { filename: destination.File.Filename || '', path: destination.File.Path || '', overwrite: !!destination.File.Overwrite };
            if (!$scope.fileOriginal) $scope.fileOriginal = { filename: $scope.file.filename, path: $scope.file.path, pathAlternative: '' };
            else if ($scope.file.path !== $scope.fileOriginal.path) $scope.fileOriginal.pathAlternative = $scope.file.path;
        }
        if (destination.Msmq) $scope.msmq = { label: destination.Msmq.Label || '', destination: destination.Msmq.Destination || '', transactional: !!destination.Msmq.Transactional };
        if (destination.ActiveMq) {
            $scope.activeMq = { destination: destination.ActiveMq.Destination || '', connectionString: destination.ActiveMq.ConnectionString || '', correlationId: destination.ActiveMq.CorrelationId || '', destinationType: destination.ActiveMq.DestinationType || 0 };
            $scope.context.activeMq = contextOf(destination.ActiveMq.Context);
        }
        if (destination.Webhook) {
            $scope.webhook = { uri: destination.Webhook.Uri || '' };
            $scope.context.webhook = contextOf(destination.Webhook.Context);
        }
    }

    $scope.init = function (modalId) {
        $scope.modal.setId(modalId);
        $scope.modal.open = function (data) {
            $scope.data = data;
            $scope.wrapper = data.messageWrapper || { AllowAnyDestination: true, Destinations: [] };
            $scope.file = { filename: '', path: '', overwrite: false };
            $scope.fileOriginal = null;
            $scope.msmq = { label: '', destination: '', transactional: false };
            $scope.activeMq = { destination: '', connectionString: '', correlationId: '', destinationType: 0 };
            $scope.webhook = { uri: '' };
            $scope.context = { activeMq: contextOf([]), webhook: contextOf([]) };
            $scope.webhookUriSelect.model = null;
            $scope.sendEncoding.value = null;
            $scope.comment = { saveComment: false, edit: false, editText: '', autoText: '', exampleText: '' };
            $scope.repairConnection = webApiService.connection();
            ($scope.wrapper.Destinations || []).forEach(fill);
            var type = $scope.wrapper.DefaultDestinationType;
            $scope.messageDestinationType = type != null && type >= 0 ? $scope.messageDestinationTypes[type] : null;
            $scope.ViewRawMessageEditorManager.event = { eventId: data.eventId, messageId: data.messageId, logViewId: data.logViewId, logDatabaseId: data.logDatabaseId };
            webApiService.post('api/Message/Destinations?logViewId=' + data.logViewId, [{ EventId: data.eventId, LogDatabaseId: data.logDatabaseId }], $scope.repairConnection).then(function (result) {
                var destination = result.items[0];
                if (!destination || destination.DestinationType < 0) return;
                fill(destination);
                $scope.messageDestinationType = $scope.messageDestinationTypes[destination.DestinationType];
            });
            webApiService.get('api/Message/GetResendWebhookSettings', null).then(function (result) { $scope.webhookSettings = result.items[0]; });
            ModalHandle.prototype.open.call($scope.modal);
        };
        return $scope.modal;
    };

    $scope.showDestinationType = function (id) {
        return $scope.wrapper && ($scope.wrapper.AllowAnyDestination || ($scope.wrapper.Destinations || []).some(function (d) { return d.DestinationType === id; }));
    };

    // The comment the event gets, generated from the transport and its target unless edited.
    $scope.$watch(function () { return $scope.messageDestinationType && [$scope.messageDestinationType.id, target()].join('|'); }, function () {
        if (!$scope.comment || !$scope.messageDestinationType) return;
        $scope.comment.autoText = 'Repaired and resubmitted to ' + $scope.messageDestinationType.data.name + (target() ? ' ' + target() : '');
        $scope.comment.exampleText = $scope.comment.autoText;
    });
    $scope.editComment = function (edit) {
        $scope.comment.edit = edit;
        if (edit && !$scope.comment.editText) $scope.comment.editText = $scope.comment.autoText;
    };

    function webhookUri() { return $scope.webhookUriSelect.model ? $scope.webhookUriSelect.model.URI : $scope.webhook.uri; }
    function target() {
        switch ($scope.messageDestinationType && $scope.messageDestinationType.id) {
            case 0: return $scope.file.path && $scope.file.filename ? $scope.file.path.replace(/[\\/]$/, '') + '/' + $scope.file.filename : '';
            case 1: return $scope.msmq.destination;
            case 2: return $scope.activeMq.destination;
            case 3: return webhookUri();
        }
        return '';
    }

    // The context tables of ActiveMQ and Webhook.
    $scope.contextAdd = function (context) { context.contextValues.push({ Key: '', Value: '' }); };
    $scope.contextRemove = function (context, index) { context.contextValues.splice(index, 1); context.selectCheckboxes.splice(index, 1); };
    $scope.contextRemoveAll = function (context) {
        var checked = context.selectCheckboxes.some(Boolean);
        context.contextValues = context.contextValues.filter(function (row, i) { return checked && !context.selectCheckboxes[i]; });
        context.selectCheckboxes = [];
        context.contextSelectAllMaster = false;
    };
    $scope.contextSelectAllMasterClick = function (context) {
        context.selectCheckboxes = context.contextValues.map(function () { return !!context.contextSelectAllMaster; });
    };
    $scope.contextLoad = function (context) {
        webApiService.get('api/Message/GetMessageContext', { logViewId: $scope.data.logViewId, messageId: $scope.data.messageId, logDatabaseId: $scope.data.logDatabaseId }, $scope.repairConnection).then(function (result) {
            result.items.forEach(function (item) {
                if (!context.contextValues.some(function (row) { return row.Key === item.Key; })) context.contextValues.push({ Key: item.Key, Value: item.Value });
            });
        });
    };

    // What the chosen transport misses before it can be sent, or null.
    function missing() {
        var type = $scope.messageDestinationType;
        if (!type) return 'Select a transport type';
        if (type.id === 0 && !$scope.file.filename) return 'Filename is required';
        if (type.id === 0 && !$scope.file.path) return 'Destination is required';
        if (type.id === 1 && !$scope.msmq.destination) return 'Destination is required';
        if (type.id === 2 && !$scope.activeMq.destination) return 'ActiveMQ Destination queue is required';
        if (type.id === 2 && !$scope.activeMq.connectionString) return 'ActiveMQ URI is required';
        if (type.id === 3 && !webhookUri()) return 'URI for the Webhook is required';
        var context = type.id === 2 ? $scope.context.activeMq : type.id === 3 ? $scope.context.webhook : null;
        if (context && context.contextValues.some(function (row) { return !row.Key; })) return 'Every context row needs a Key';
        return null;
    }

    $scope.repair = function () {
        var problem = missing();
        if (problem) {
            $scope.repairConnection.state = enumState.Error;
            $scope.repairConnection.message = problem;
            return;
        }
        var editor = $scope.ViewRawMessageEditorManager, type = $scope.messageDestinationType.id;
        var message = { BodyText: editor.getText(), Edited: editor.isEdited(), MessageEncoding: $scope.sendEncoding.value, SourceMessageEncoding: editor.encoding.type };
        var destination = { EventId: $scope.data.eventId, LogDatabaseId: $scope.data.logDatabaseId, DestinationType: type };
        var context = function (c) { return c.contextValues.map(function (row) { return { Key: row.Key, Value: row.Value }; }); };
        if (type === 0) destination.File = angular.extend(message, { Filename: $scope.file.filename, Path: $scope.file.path, Overwrite: $scope.file.overwrite });
        if (type === 1) destination.Msmq = angular.extend(message, { Label: $scope.msmq.label, Destination: $scope.msmq.destination, Transactional: $scope.msmq.transactional });
        if (type === 2) destination.ActiveMq = angular.extend(message, { Destination: $scope.activeMq.destination, ConnectionString: $scope.activeMq.connectionString, CorrelationId: $scope.activeMq.correlationId, DestinationType: $scope.activeMq.destinationType, Context: context($scope.context.activeMq) });
        if (type === 3) destination.Webhook = angular.extend(message, { Uri: webhookUri(), SecureWebhook: !!($scope.webhookUriSelect.model && $scope.webhookUriSelect.model.SecureWebhook), Context: context($scope.context.webhook) });
        if ($scope.comment.saveComment) destination.Comment = $scope.comment.edit ? $scope.comment.editText : $scope.comment.autoText;
        webApiService.post('api/Message/Repair?logViewId=' + $scope.data.logViewId, destination, $scope.repairConnection).then(function () {
            $scope.modal.close();
        });
    };
}]);
