// assistantStore: the assistant conversation of this browser tab, its id (a Guid, as the hub takes it) and its
// turns, kept in sessionStorage so they outlive a page change.
gallerelApp.factory('assistantStore', ['$window', function ($window) {
    var key = 'gallerel.assistant';
    var saved = JSON.parse($window.sessionStorage.getItem(key) || 'null');
    var store = saved || { conversationId: null, turns: [] };

    function newId() {
        return 'xxxxxxxxxxxx4xxxyxxxxxxxxxxxxxxx'.replace(/[xy]/g, function (c) {
            var r = Math.random() * 16 | 0;
            return (c === 'x' ? r : (r & 3 | 8)).toString(16);
        });
    }

    store.conversationId = store.conversationId || newId();
    store.save = function () {
        $window.sessionStorage.setItem(key, JSON.stringify({ conversationId: store.conversationId, turns: store.turns }));
    };
    store.add = function (role, text) {
        var turn = { role: role, text: text };
        store.turns.push(turn);
        store.save();
        return turn;
    };
    // A new conversation: a new id, no turns.
    store.clear = function () {
        store.conversationId = newId();
        store.turns = [];
        store.save();
    };
    return store;
}]);
