// n-indeterminate="expr": the check box shows as partly checked while the expression is true.
gallerelApp.directive('nIndeterminate', function () {
    return {
        link: function (scope, element, attrs) {
            scope.$watch(attrs.nIndeterminate, function (value) { element.prop('indeterminate', !!value); });
        }
    };
});
