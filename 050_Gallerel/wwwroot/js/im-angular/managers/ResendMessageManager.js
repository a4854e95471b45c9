// resendMessageManager: the Resend Message modal's state (ResendMessageModal, JSManager "resendMessageManager"). The log
// view's result rows and a message's page call openResendMessage({logViewId, events: [{EventId, LogDatabaseId}]});
// Resend posts the events to api/Message/Resend, and the modal lists each one's outcome.
gallerelApp.factory('resendMessageManager', ['webApiService', function (webApiService) {
    var manager = {
        apiCalls: webApiService.connection(),
        events: [],
        results: [],
        open: function (data) {
            manager.logViewId = data.logViewId;
            manager.events = data.events;
            manager.comment = '';
            manager.useOriginalFilenames = false;
            manager.results = [];
            manager.apiCalls = webApiService.connection();
            $('.modal[data-manager="resendMessageManager"]').modal('show');
        },
        resend: function () {
            var events = manager.events.map(function (e) { return { EventId: e.EventId, LogDatabaseId: e.LogDatabaseId, Comment: manager.comment }; });
            var url = 'api/Message/Resend?logViewId=' + manager.logViewId + '&useOriginalFilenames=' + !!manager.useOriginalFilenames;
            return webApiService.post(url, events, manager.apiCalls).then(function (result) {
                manager.results = result.items;
            });
        }
    };
    return manager;
}]);

gallerelApp.run(['$rootScope', 'resendMessageManager', function ($rootScope, resendMessageManager) {
    $rootScope.resendMessageManager = resendMessageManager;
    $rootScope.openResendMessage = resendMessageManager.open;
}]);
