// Log View search (/Log/LogView/{id}): the search form's filters (ng-init from the server) go as searchJson to
// /Log/FlowSearch, whose result (events or groups) is shown below the form and bound to this scope: paging and the
// buttons of the result call back here (the checked rows' bulk delete and comment, the result's export to CSV too).
gallerelApp.controller('logViewController', ['$scope', '$http', '$compile', '$element', 'webApiService', function ($scope, $http, $compile, $element, webApiService) {
    $scope.searchParameters = { filterGroups: [] };
    $scope.postGroupSearchParameters = { filterGroups: [] };
    $scope.searchConnection = webApiService.connection();
    $scope.page = 1;
    $scope.numberOfItems = 50;
    $scope.showSecondButtons = false;

    // Filters with a value, in the shape FlowSearchJson takes (a field's Type is its DisplayFieldType).
    function filterGroups(groups) {
        return (groups || []).map(function (group, g) {
            return {
                Order: g,
                Operator: group.LogicalOperator ? group.LogicalOperator.LogicalOperatorId : 1,
                FilterGroups: filterGroups(group.FilterGroups),
                Filters: (group.Filters || []).filter(function (filter) { return filter.Value !== '' && filter.Value != null && filter.Field; }).map(function (filter, f) {
                    var field = filter.Field;
                    var id = field.SearchField ? field.SearchField.SearchFieldId : field.EventDetail ? field.EventDetail.EventDetailId : field.EventComment ? field.EventComment.EventCommentId : 0;
                    return {
                        Order: f, Id: id, Type: field.DisplayFieldType,
                        Operator: filter.LogicalOperator ? filter.LogicalOperator.LogicalOperatorId : 1,
                        MathematicalOperatorId: filter.MathematicalOperator ? +filter.MathematicalOperator.MathematicalOperatorId : 0,
                        Value: String(filter.Value)
                    };
                })
            };
        }).filter(function (group) { return group.Filters.length || group.FilterGroups.length; });
    }

    $scope.searchJson = function () {
        var form = JSON.parse($element.find('input[name=searchJson]').val() || '{}');
        var p = $scope.searchParameters;
        form.Page = $scope.page;
        form.NumberOfItems = $scope.numberOfItems;
        form.From = p.From ? moment(p.From).format() : null;
        form.To = p.To ? moment(p.To).format() : null;
        if (p.logDatabaseId) form.LogDatabaseId = +p.logDatabaseId;
        form.FilterGroups = filterGroups(p.filterGroups);
        form.PostGroupFilterGroups = filterGroups($scope.postGroupSearchParameters.filterGroups);
        return JSON.stringify(form);
    };

    $scope.search = function () {
        var logViewId = $element.find('input[name=logViewId]').val();
        var searchJson = $scope.searchJson();
        // An event's link takes the search with it (back to the same result).
        $scope.lastSearchJson = encodeURIComponent(searchJson);
        $scope.searchConnection.state = enumState.Loading;
        $scope.searchConnection.message = null;
        return $http.get(webClientBaseUrl + 'Log/FlowSearch', { params: { logViewId: logViewId, searchJson: searchJson } }).then(function (response) {
            $scope.searchConnection.state = enumState.Done;
            var result = angular.element($element[0].querySelector('#FlowSearchResult')).html(response.data);
            $compile(result.contents())($scope);
        }, function (response) {
            $scope.searchConnection.state = enumState.Error;
            $scope.searchConnection.message = 'The search failed (' + response.status + ')';
        });
    };

    $scope.searchFormSubmit = function ($event) {
        if ($event) $event.preventDefault();
        $scope.page = 1;
        return $scope.search();
    };

    $scope.searchFormReset = function () {
        $scope.searchParameters.From = $scope.searchParameters.To = null;
        angular.forEach($scope.searchParameters.filterGroups, function (group) {
            angular.forEach(group.Filters, function (filter) { filter.Value = ''; });
        });
        return $scope.searchFormSubmit();
    };

    // Called by the result: the total found and the rows on this page (events, or groups).
    $scope.initResult = function (total, count) {
        $scope.total = total;
        $scope.showSecondButtons = count > 0;
    };

    // A row's additional information, shown and hidden.
    $scope.toggled = {};
    $scope.showAdditionalInfo = function (id) {
        $scope.toggled[id] = !$scope.toggled[id];
    };

    $scope.setPage = function (page) {
        $scope.page = page;
        return $scope.search();
    };

    // The result rows checked (tableControl, or a group's tableControlGroupBy).
    function checkedRows() {
        var rows = [], controls = [$scope.tableControl];
        angular.forEach($scope.tableControlGroupBy, function (control) { controls.push(control); });
        angular.forEach(controls, function (control) {
            angular.forEach(control && control.items, function (item) { if (item && item.checked) rows.push({ EventId: item.data.eventId, LogDatabaseId: item.data.logDatabaseId }); });
        });
        return rows;
    }

    // Bulk delete of the result rows checked (the result toolbar's Delete): asks first with their count
    // (ConfirmModalBulkDelete), and its Yes, bulkDelete(true), removes them (api/Message/Remove) and searches again.
    $scope.bulkDelete = function (confirmed) {
        var rows = checkedRows();
        $scope.amountToBulkDelete = rows.length;
        if (!confirmed) return $('#ConfirmModalBulkDelete').modal('show');
        if (!rows.length) return;
        var logViewId = $element.find('input[name=logViewId]').val();
        return webApiService.post('api/Message/Remove?logViewId=' + logViewId, rows, $scope.searchConnection).then(function () {
            $('#ConfirmModalBulkDelete').modal('hide');
            return $scope.search();
        });
    };

    // The result toolbar's Comment: one text for the rows checked (BulkCommentModal), posted by log database to
    // api/Comments/BulkInsert, then the search again.
    $scope.bulkCommentModalManager = {
        call: webApiService.connection(),
        open: function () {
            this.rows = checkedRows();
            this.text = '';
            $('#BulkCommentModal').modal('show');
        },
        save: function () {
            var databases = {};
            angular.forEach(this.rows, function (row) {
                (databases[row.LogDatabaseId] = databases[row.LogDatabaseId] || { LogDatabaseId: row.LogDatabaseId, EventIds: [] }).EventIds.push(row.EventId);
            });
            var logViewId = $element.find('input[name=logViewId]').val();
            return webApiService.post('api/Comments/BulkInsert?logViewId=' + logViewId, { DatabaseEventIds: Object.values(databases), Text: this.text }, this.call).then(function () {
                $('#BulkCommentModal').modal('hide');
                return $scope.search();
            });
        }
    };

    // The result toolbar's Export to CSV (PrintSettingsModal, which a BPM's search does not render): the search from the
    // page shown up to the page given (-1: every page), split by the delimiter given, downloaded from Log/FlowSearch's csv;
    // no link for a page number the search does not export (other than -1 or 1 and up).
    $scope.printSettingsManager = {
        exportable: $element.find('#PrintSettingsModal').length > 0,
        pages: -1,
        delimiter: ';',
        open: function () { $('#PrintSettingsModal').modal('show'); },
        close: function () { $('#PrintSettingsModal').modal('hide'); },
        url: function () {
            if (!(this.pages === -1 || this.pages >= 1)) return '';
            var logViewId = $element.find('input[name=logViewId]').val();
            return webClientBaseUrl + 'Log/FlowSearch?' + $.param({ logViewId: logViewId, searchJson: $scope.searchJson(), csv: this.pages, csvDelimeter: this.delimiter });
        }
    };

    $scope.scrollTo = function (id) {
        var target = document.getElementById(id) || $element[0];
        if (target.scrollIntoView) target.scrollIntoView();
    };
}]);
