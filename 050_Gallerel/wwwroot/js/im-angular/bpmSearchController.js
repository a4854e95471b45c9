// A BPM's log search (/Log/BPMSearch/{id}): the Log Views the BPM is searched in (api/BPMs/{id}/LogViews, those the
// user may see; a picker when there are several), the chosen one's search form (Log/FlowSearchForm/{logViewId}
// ?bpmId={id}, the server's Log/BPMSearchForm) in the form pane, and its search: the form's filters on the Log View's
// grouped search (BpmGroupSearchManager: the group list, its pages), narrowed to the services of the BPM's lanes; the
// group chosen (or, without groups, the search itself) is shown in the BPM log view pane (bpmLogViewController, over
// bpmSearch.bpm and bpmSearch.shown). The panes are n-split-pane's (bpmSearch.split). The log view picker is ui-select's.
if (gallerelApp.requires.indexOf('ui.select') < 0) gallerelApp.requires.push('ui.select');
gallerelApp.controller('bpmSearchController', ['$scope', '$http', '$compile', '$element', '$window', 'webApiService', 'BpmGroupSearchManager', function ($scope, $http, $compile, $element, $window, webApiService, BpmGroupSearchManager) {
    var states = { loading: 0, noLogViews: 1, selectLogView: 2, search: 3, error: 4 };
    var bpmSearch = $scope.bpmSearch = {
        states: states, state: states.loading, initializing: true, collapsed: false, picked: {}, logViews: [],
        searchParameters: {}, apiCalls: webApiService.connection()
    };
    var lastSearch = null;
    // The group (or search) shown in the BPM; without groups the form pane gives way to it.
    bpmSearch.groupSearch = BpmGroupSearchManager(function (shown) {
        bpmSearch.shown = shown;
        if (bpmSearch.groupSearch.result === undefined) bpmSearch.collapsed = true;
    });

    $scope.init = function (bpmId) {
        bpmSearch.bpmId = bpmId;
        webApiService.get('api/BPMs/' + bpmId, null, bpmSearch.apiCalls).then(function (result) {
            var bpm = bpmSearch.bpm = result.items[0] || {};
            bpmSearch.hasLinkedLogViews = (bpm.LogViews || []).length > 0;
            bpmSearch.serviceIds = [];
            (bpm.Lanes || []).forEach(function (lane) {
                (lane.Services || []).forEach(function (service) { if (bpmSearch.serviceIds.indexOf(service.ServiceId) < 0) bpmSearch.serviceIds.push(service.ServiceId); });
            });
            return webApiService.get('api/BPMs/' + bpmId + '/LogViews', null, bpmSearch.apiCalls);
        }).then(function (result) {
            bpmSearch.logViews = result.items;
            if (!result.items.length) bpmSearch.state = states.noLogViews;
            else if (result.items.length === 1) bpmSearch.selectLogView(result.items[0]);
            else bpmSearch.state = states.selectLogView;
        }, function () {
            bpmSearch.state = states.error;
        })['finally'](function () {
            bpmSearch.initializing = false;
        });
    };

    bpmSearch.selectLogView = function (logView) {
        bpmSearch.logView = bpmSearch.picked.logView = logView;
        bpmSearch.loadingForm = true;
        webApiService.get('api/LogViews/' + logView.LogViewId, null, bpmSearch.apiCalls).then(function (result) { bpmSearch.logViewDetails = result.items[0]; });
        return $http.get(webClientBaseUrl + 'Log/FlowSearchForm/' + logView.LogViewId, { params: { bpmId: bpmSearch.bpmId } }).then(function (response) {
            var host = angular.element($element[0].querySelector('.bpm-search-form-host')).html(response.data);
            $compile(host.contents())($scope);
            bpmSearch.state = states.search;
        }, function () {
            bpmSearch.state = states.error;
        })['finally'](function () {
            bpmSearch.loadingForm = false;
        });
    };

    bpmSearch.searching = function () { return !!(bpmSearch.groupSearch.loading || bpmSearch.loadingResult); };
    bpmSearch.expand = function () { bpmSearch.collapsed = false; };
    bpmSearch.research = function () { return lastSearch && run(lastSearch); };
    // The diagram takes the pane's new size as it takes the window's.
    bpmSearch.onSplitResize = function (isFinal) { if (isFinal) $window.dispatchEvent(new $window.Event('resize')); };

    // The form's Search: its hidden searchJson base with the From and To picked.
    bpmSearch.search = function ($event) {
        if ($event) $event.preventDefault();
        var form = JSON.parse($element.find('.bpm-search-form-host input[name=searchJson]').val() || '{}');
        var p = bpmSearch.searchParameters;
        form.Page = 1;
        form.From = p.From ? moment(p.From).format() : null;
        form.To = p.To ? moment(p.To).format() : null;
        return run(form);
    };

    function run(form) {
        lastSearch = form;
        return bpmSearch.groupSearch.search(bpmSearch.logViewDetails || bpmSearch.logView, form, bpmSearch.serviceIds);
    }
}]);
