// assistantService: the assistant drawer's state and its one job, sending a message through the hub and showing
// the reply as it streams in. The layout's drawer binds it as "assistant".
gallerelApp.factory('assistantService', ['$rootScope', 'assistantStore', 'assistantHub', function ($rootScope, assistantStore, assistantHub) {
    var service = {
        store: assistantStore,
        isOpen: false,
        busy: false,
        error: null,
        draft: '',
        toggle: function () { service.isOpen = !service.isOpen; },
        send: function (message) {
            service.error = null;
            service.busy = true;
            assistantStore.add('user', message);
            var reply = assistantStore.add('assistant', '');
            service.draft = '';
            return assistantHub.chat(assistantStore.conversationId, message, function (text) {
                $rootScope.$applyAsync(function () { reply.text += text; });
            }).then(function () {
                assistantStore.save();
            }, function (error) {
                service.error = 'The assistant could not answer: ' + ((error && error.message) || error);
            }).finally(function () {
                service.busy = false;
            });
        }
    };
    return service;
}]);

gallerelApp.run(['$rootScope', 'assistantService', function ($rootScope, assistantService) {
    $rootScope.assistant = assistantService;
}]);
