// assistantHub: the assistant's chat channel, SignalR's hub at hubs/mcpchat. chat() streams one turn's reply: each
// piece of text goes to onText as it comes; the promise ends with the turn.
gallerelApp.factory('assistantHub', ['$q', function ($q) {
    var connection = null;

    function connect() {
        if (!connection) {
            connection = new signalR.HubConnectionBuilder().withUrl(webClientBaseUrl + 'hubs/mcpchat').withAutomaticReconnect().build();
            connection.started = connection.start();
        }
        return connection.started;
    }

    return {
        chat: function (conversationId, message, onText) {
            return $q(function (resolve, reject) {
                connect().then(function () {
                    connection.stream('Chat', conversationId, message).subscribe({ next: onText, complete: resolve, error: reject });
                }, function (error) {
                    connection = null;
                    reject(error);
                });
            });
        }
    };
}]);
