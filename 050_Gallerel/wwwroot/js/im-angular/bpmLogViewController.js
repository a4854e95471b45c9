// The BPM log view (Parts/BPMLogView, in the BPM search page's result pane): the BPM (bpmSearch.bpm) drawn by
// bpmDiagramController (bpmDiagramManager), and, for the search shown (bpmSearch.shown: the Log View, its searchJson and
// the BPM's services), each service's events from api/Search/FlowSearch?getServicesByTransportContracts=true: their
// number on the service's symbol, and the services' table (Parts/BPMLogViewTable, `rows`): a service's main event, its
// events a page at a time when expanded, an event's details, the status modal of its resources (monitoring), the
// resend and view-formatted modals, as the Log View permits (bpmSearch.logViewDetails, api/LogViews/{id}'s).
gallerelApp.controller('bpmLogViewController', ['$scope', '$http', function ($scope, $http) {
    var GET_MESSAGE = 639, RESEND_MESSAGE = 640, VIEW_TRANSFORMED_BODY = 1104; // PermissionObjectTypes
    var shown;
    $scope.bpmDiagramManager = {};
    $scope.rows = [];
    $scope.expandedServices = {};
    $scope.previouslyPressed = {};

    $scope.$watch('bpmSearch.bpm', function (bpm) { if (bpm && bpm.BPMId) $scope.bpmDiagramManager.draw($scope.bpm = bpm); });
    $scope.$watch('bpmSearch.shown', function (value) { if (value) show(value); });
    $scope.$watch('bpmSearch.logViewDetails', function (logView) {
        var permitted = function (type) { return ((logView || {}).UserPermissions || []).some(function (p) { return p.ObjectType === type && p.Permitted; }); };
        $scope.permissions = { viewBody: permitted(GET_MESSAGE), viewTransformedBody: permitted(VIEW_TRANSFORMED_BODY), resend: permitted(RESEND_MESSAGE) };
    });

    function search(params, searchJson) {
        return $http.get(webClientBaseUrl + 'api/Search/FlowSearch', { params: angular.extend({ logViewId: shown.logViewId, searchJson: searchJson, getServicesByTransportContracts: true }, params) })
            .then(function (response) { return ((response.data && response.data.Collection && response.data.Collection.Items) || []).map(function (item) { return item.Data; }); });
    }

    function show(value) {
        shown = value;
        $scope.logViewId = value.logViewId;
        $scope.searchJsonStr = encodeURIComponent(value.searchJson);
        $scope.expandedServices = {};
        $scope.bpmSearch.loadingResult = true;
        return search({ serviceIds: value.serviceIds }, value.searchJson).then(function (rows) {
            var counts = {};
            rows.forEach(function (row) {
                row.MainEvent = row.Event;
                row.Service = row.Service || {};
                counts[row.Service.ServiceId] = (counts[row.Service.ServiceId] || 0) + (row.TotalNumberOfEvents || 0);
            });
            $scope.rows = rows;
            $scope.bpmDiagramManager.showEventCounts(counts);
        }, function (response) {
            $scope.bpmSearch.groupSearch.notice = 'The search failed (' + response.status + ')';
        })['finally'](function () { $scope.bpmSearch.loadingResult = false; });
    }

    $scope.serviceInDiagram = function (serviceId) { return (($scope.bpmSearch.serviceIds) || []).indexOf(serviceId) >= 0; };
    $scope.hasServiceResourceStatus = function (serviceId) { return $scope.bpmDiagramManager.status && $scope.bpmDiagramManager.status(serviceId) != null; };
    $scope.serviceResourceStatusClasses = function (serviceId) { return { 0: 'btn-success', 1: 'btn-warning', 2: 'btn-danger' }[$scope.bpmDiagramManager.status(serviceId)] || 'btn-secondary'; };
    $scope.openResourceStatusModal = function (serviceId, $event) {
        if ($event) $event.stopPropagation();
        $scope.bpmDiagramManager.openStatus(serviceId);
    };
    $scope.hasStoredBody = function (event) { return !!(event && event.NumberOfMessageBodies > 0); };
    $scope.range = function (from, to) {
        if (to == null) { to = from; from = 0; } else to++;
        var list = [];
        for (var i = from; i < to; i++) list.push(i);
        return list;
    };

    // A service's events, a page at a time.
    $scope.expandService = function (row, $event) {
        if ($event && $($event.target).closest('.dropdown, button, a').length) return;
        var id = row.Service.ServiceId;
        if ($scope.expandedServices[id]) { delete $scope.expandedServices[id]; return; }
        $scope.expandedServices[id] = { page: 1, itemsPerPage: 25, TotalNumberOfEvents: row.TotalNumberOfEvents };
        load(row);
    };
    $scope.paginate = function (row, page) {
        var expanded = $scope.expandedServices[row.Service.ServiceId];
        if (page < 1 || page > expanded.paginator.totalNumberOfPages || page === expanded.page) return;
        expanded.page = page;
        load(row);
    };
    $scope.setNumberOfItemsPerPage = function (row, n) {
        var expanded = $scope.expandedServices[row.Service.ServiceId];
        expanded.itemsPerPage = n;
        expanded.page = 1;
        load(row);
    };
    function paging(row) {
        var expanded = $scope.expandedServices[row.Service.ServiceId], pages = Math.max(1, Math.ceil((row.TotalNumberOfEvents || 0) / expanded.itemsPerPage));
        expanded.paginator = { totalNumberOfPages: pages, start: Math.max(1, expanded.page - 2), stop: Math.min(pages, expanded.page + 2) };
    }
    function load(row) {
        var expanded = $scope.expandedServices[row.Service.ServiceId];
        var json = angular.extend(JSON.parse(shown.searchJson), { Page: expanded.page, NumberOfItems: expanded.itemsPerPage });
        expanded.loadingEvents = true;
        paging(row);
        return search({ serviceIds: String(row.Service.ServiceId) }, JSON.stringify(json)).then(function (rows) {
            row.Events = (rows[0] || {}).Events || [];
        })['finally'](function () { expanded.loadingEvents = false; });
    }

    // An event's details, in a row under its own.
    $scope.showAdditionalInfoBPM = function (event, selector) {
        $scope.previouslyPressed[event.EventId] = true;
        $scope.mostRecentlyPressed = event.EventId;
        event.additionalInfoShown = !event.additionalInfoShown;
        var row = $(selector).first(), next = row.next('.bpm-event-details');
        if (!event.additionalInfoShown) { next.remove(); return; }
        var details = $('<tr class="bpm-event-details"><td colspan="5"><dl class="row small m-0"></dl></td></tr>');
        [['Log Date Time', event.LogDateTime], ['Message Type', (event.MessageType || {}).Name], ['Log Text', event.LogText], ['End Point', event.EndpointName]]
            .concat((event.SearchFieldValues || []).map(function (v) { return [v.Name, v.Value]; }))
            .forEach(function (pair) { if (pair[1] != null) details.find('dl').append($('<dt class="col-3">').text(pair[0]), $('<dd class="col-9">').text(pair[1])); });
        row.after(details);
    };
}]);
