// n-hide-if-empty: the element is hidden while it shows nothing (no text and no image, frame or form field).
gallerelApp.directive('nHideIfEmpty', function () {
    return {
        link: function (scope, element) {
            scope.$watch(function () {
                var node = element[0];
                return !node.textContent.trim() && !node.querySelector('img, svg, iframe, input, select, textarea, canvas');
            }, function (empty) { element.toggleClass('d-none', empty); });
        }
    };
});
