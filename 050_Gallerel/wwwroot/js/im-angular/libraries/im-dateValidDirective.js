// im-date-valid="'range'": the input holds "From - To", two local times (YYYY-MM-DD HH:mm:ss, as the pages' date range
// pickers write them) with From not after To; imDateValid on its ngModel otherwise. An empty value is valid (no range).
gallerelApp.directive('imDateValid', function () {
    var format = 'YYYY-MM-DD HH:mm:ss';
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            ngModel.$validators.imDateValid = function (value) {
                if (value == null || value === '') return true;
                var parts = String(value).split(' - ');
                if (parts.length !== 2) return false;
                var dates = parts.map(function (part) { return moment(part.trim(), format, true); });
                return dates.every(function (date) { return date.isValid(); }) && !dates[0].isAfter(dates[1]);
            };
        }
    };
});
