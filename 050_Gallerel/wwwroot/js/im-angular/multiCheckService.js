// multiCheck($scope, rows, key): the rows a list's With Selected menu acts on (Parts/Tables/_WithSelectedHeader,
// _WithSelectedRowCheckbox), kept by their id (key: the rows' id field) while the list shows them. rows() gives the rows
// shown; a row checked stays checked as its page is loaded again (it then stands for the row as loaded), a row no longer
// shown is unchecked. selected(): the checked rows; numChecked: how many.
gallerelApp.factory('multiCheck', [function () {
    return function ($scope, rows, key) {
        var check = { checked: {}, numChecked: 0 };
        // The rows shown that can be checked (a row without an id has no check box).
        function shown() { return (rows() || []).filter(function (row) { return row[key] != null; }); }
        function counted() { check.numChecked = Object.keys(check.checked).length; }

        check.isChecked = function (id) { return !!check.checked[id]; };
        check.toggle = function (row, id) {
            if (check.checked[id]) delete check.checked[id]; else check.checked[id] = row;
            counted();
        };
        check.allChecked = function () {
            var list = shown();
            return list.length > 0 && list.every(function (row) { return check.checked[row[key]]; });
        };
        check.checkAll = function (on) {
            shown().forEach(function (row) { if (on) check.checked[row[key]] = row; else delete check.checked[row[key]]; });
            counted();
        };
        check.selected = function () { return Object.keys(check.checked).map(function (id) { return check.checked[id]; }); };

        $scope.$watchCollection(shown, function (list) {
            var kept = {};
            list.forEach(function (row) { if (check.checked[row[key]]) kept[row[key]] = row; });
            check.checked = kept;
            counted();
        });
        return check;
    };
}]);
