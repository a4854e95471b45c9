// n-number="{min, max}": the input takes a whole number within min..max (nNumber on its ngModel otherwise); the model
// gets it as a number. An empty value is left to `required`.
gallerelApp.directive('nNumber', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            var range = scope.$eval(attrs.nNumber) || {};
            ngModel.$parsers.push(function (value) { return /^\s*-?\d+\s*$/.test(value) ? parseInt(value, 10) : value; });
            ngModel.$validators.nNumber = function (value) {
                if (value == null || value === '') return true;
                return typeof value === 'number' && isFinite(value) && Math.floor(value) === value
                    && (range.min == null || value >= Number(range.min)) && (range.max == null || value <= Number(range.max));
            };
        }
    };
});
