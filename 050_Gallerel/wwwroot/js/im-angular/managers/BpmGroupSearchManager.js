// BpmGroupSearchManager: the BPM search's group list (Parts/BPMSearchGroupList, bpmSearch.groupSearch): the Log View's
// grouped flow search (api/Search/FlowSearch with the Log View's group-by fields, narrowed to the BPM's services), a
// page of groups at a time (goToPage), each with its values, number of events, first and last log time and status.
// select(group) hands the search of that group's events (the group's `events` link) to onSelect, the first group's at
// once; a Log View without group-by fields has no groups, and its search goes to onSelect as it is.
gallerelApp.factory('BpmGroupSearchManager', ['$http', '$q', function ($http, $q) {
    var PAGE_SIZE = 10, results = { none: 0, groups: 1 };
    var statusClasses = { 2: 'table-success', 3: 'table-warning', 4: 'table-danger', 5: 'table-warning', 6: 'table-danger', 7: 'table-warning' }; // LogStatusCodeType
    var idOf = { 1: 'EventDetail.EventDetailId', 3: 'SearchField.SearchFieldId', 4: 'EventComment.EventCommentId' }; // DisplayFieldType = FilterType

    return function BpmGroupSearchManager(onSelect) {
        var self = { results: results, groups: [], pageNumber: 1, numberOfPages: 0, totalGroups: 0 };
        var query, fields = [];

        self.search = function (logView, form, serviceIds) {
            angular.extend(self, { result: undefined, groups: [], selected: null, notice: null, bpmHasNoServices: !serviceIds.length, numberOfPages: 0 });
            if (self.bpmHasNoServices) { self.result = results.none; return $q.when(); }
            fields = (logView.GroupByFields || []).filter(function (field) { return idOf[field.DisplayFieldType]; });
            query = { logViewId: logView.LogViewId, form: form, serviceIds: serviceIds.join(',') };
            if (!fields.length) return $q.when(onSelect({ logViewId: query.logViewId, searchJson: JSON.stringify(form), serviceIds: query.serviceIds }));
            return self.goToPage(1).then(function () { if (self.groups.length) return self.select(self.groups[0]); });
        };

        self.goToPage = function (page) {
            if (!query || page < 1 || (self.numberOfPages && page > self.numberOfPages)) return $q.when();
            var groupBy = fields.map(function (field) { return { Id: idOf[field.DisplayFieldType].split('.').reduce(function (o, k) { return o && o[k]; }, field), Type: field.DisplayFieldType }; });
            var form = angular.extend({}, query.form, { Page: page, NumberOfItems: PAGE_SIZE, GroupBy: groupBy });
            self.loading = true;
            return $http.get(webClientBaseUrl + 'api/Search/FlowSearch', { params: { logViewId: query.logViewId, searchJson: JSON.stringify(form), serviceIds: query.serviceIds } }).then(function (response) {
                var collection = (response.data && response.data.Collection) || {};
                self.groups = (collection.Items || []).map(function (item) {
                    var group = item.Data;
                    return { values: group.Values, numberOfEvents: group.NumberOfEvents, firstLogDateTime: group.FirstLogDateTime, lastLogDateTime: group.LastLogDateTime, status: group.LogStatusCodeType, searchJson: eventsSearch(item, form, group) };
                });
                self.totalGroups = (collection.Pagination || {}).TotalNumberOfItemsAvailable || self.groups.length;
                self.pageNumber = page;
                self.numberOfPages = Math.ceil(self.totalGroups / PAGE_SIZE);
                self.result = self.groups.length ? results.groups : results.none;
            }, function (response) {
                self.notice = 'The search failed (' + response.status + ')';
            })['finally'](function () { self.loading = false; });
        };

        // The Web API's link to the group's events, or the search narrowed to the group's time.
        function eventsSearch(item, form, group) {
            var link = (item.Links || []).filter(function (l) { return l.Rel === 'events'; })[0];
            var json = link && /[?&]searchJson=([^&]*)/.exec(link.Href);
            if (json) return decodeURIComponent(json[1].replace(/\+/g, ' '));
            return JSON.stringify(angular.extend({}, form, { GroupBy: null, IsPartOfGroup: true, From: group.FirstLogDateTime, To: group.LastLogDateTime, Page: 1, NumberOfItems: 50 }));
        }

        self.select = function (group) {
            self.selected = group;
            return $q.when(onSelect({ logViewId: query.logViewId, searchJson: group.searchJson, serviceIds: query.serviceIds }));
        };
        self.isSelected = function (group) { return self.selected === group; };
        self.fieldName = function (i) {
            var field = fields[i] || {};
            return field.ArtifactRenaming || field.Name || (field.SearchField || field.EventComment || {}).Name || (field.EventDetail || {}).DisplayName || '';
        };
        self.rowClasses = function (group) { return statusClasses[group.status] || ''; };
        return self;
    };
}]);
