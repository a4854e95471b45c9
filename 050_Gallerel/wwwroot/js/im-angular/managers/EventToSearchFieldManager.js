// eventToSearchFieldManager: the Search Field Wizard's manager on an event's page and the log search's rows
// (Modals/EventToSearchFieldModal, JSManager "eventToSearchFieldManager"). setEvent keeps the event the wizard starts
// from (its ids, log view, log database and message body); show opens the wizard's modal where the page renders it.
// The wizard's steps are not written: the tree holds no view of that modal (a placeholder) and no script of them.
gallerelApp.factory('eventToSearchFieldManager', [function () {
    var manager = {
        setEvent: function (event) { manager.event = event; },
        show: function () { $('#EventToSearchFieldModal').modal('show'); }
    };
    return manager;
}]);

gallerelApp.run(['$rootScope', 'eventToSearchFieldManager', function ($rootScope, eventToSearchFieldManager) {
    $rootScope.eventToSearchFieldManager = eventToSearchFieldManager;
}]);
