// <n-sort n-sort-by="Field" ng-model="tableParams" [n-sort-badge]>: a sort badge over the ng-table its ng-model names;
// a click sorts the table by the field (ascending, then descending), and the badge shows the direction it sorts in.
gallerelApp.directive('nSort', function () {
    return {
        restrict: 'E',
        link: function (scope, element, attrs) {
            var by = attrs.nSortBy, icon = angular.element('<i class="fas fa-fw fa-sort"></i>');
            if ('nSortBadge' in attrs) element.addClass('text-nowrap small badge badge-secondary');
            element.attr('role', 'button').append(icon);
            function table() { return scope.$eval(attrs.ngModel); }
            scope.$watch(function () { var params = table(); return params && params.sorting()[by]; }, function (direction) {
                icon.attr('class', 'fas fa-fw ' + (direction === 'asc' ? 'fa-sort-up' : direction === 'desc' ? 'fa-sort-down' : 'fa-sort'));
            });
            element.on('click', function () {
                scope.$apply(function () {
                    var params = table(), sorting = {};
                    sorting[by] = params.isSortBy(by, 'asc') ? 'desc' : 'asc';
                    params.sorting(sorting);
                    params.reload();
                });
            });
        }
    };
});

// n-reset-field: a filter input gets a clear button, shown while it holds text, which empties it.
gallerelApp.directive('nResetField', function () {
    return {
        require: 'ngModel',
        link: function (scope, element, attrs, ngModel) {
            var clear = angular.element('<button type="button" class="close n-reset-field ng-hide" title="Clear" aria-label="Clear">&times;</button>');
            element.after(clear);
            scope.$watch(function () { return ngModel.$viewValue; }, function (value) { clear.toggleClass('ng-hide', value == null || value === ''); });
            clear.on('click', function () {
                scope.$apply(function () {
                    ngModel.$setViewValue('');
                    ngModel.$render();
                });
            });
        }
    };
});

// n-resize-class="{xs: 'a', sm: 'b', md: 'c', lg: 'd', xl: 'e'}": the element takes the class of the window's width
// (Bootstrap's breakpoints 576, 768, 992 and 1200 pixels), again as the window is resized.
gallerelApp.directive('nResizeClass', ['$window', function ($window) {
    var breakpoints = [['xl', 1200], ['lg', 992], ['md', 768], ['sm', 576], ['xs', 0]];
    return {
        link: function (scope, element, attrs) {
            var classes = scope.$eval(attrs.nResizeClass) || {};
            function apply() {
                var width = $window.innerWidth, size = breakpoints.filter(function (b) { return width >= b[1] && classes[b[0]] != null; })[0];
                angular.forEach(classes, function (name) { element.removeClass(name); });
                if (size) element.addClass(classes[size[0]]);
            }
            apply();
            angular.element($window).on('resize', apply);
            scope.$on('$destroy', function () { angular.element($window).off('resize', apply); });
        }
    };
}]);
