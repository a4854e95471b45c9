// valrito-read-more: shows the first valrito-limit characters (250 by default) of valrito-text, or of the element's
// own text, with a link that shows the rest.
angular.module('valrito', []).directive('valritoReadMore', function () {
    return {
        restrict: 'A',
        link: function (scope, element, attrs) {
            var limit = parseInt(attrs.valritoLimit, 10) || 250;
            function show(text) {
                text = text || '';
                element.empty();
                if (text.length <= limit) { element.text(text); return; }
                var more = angular.element('<a href="" class="valrito-read-more-link"> Read more</a>');
                element.append(document.createTextNode(text.substring(0, limit) + '\u2026')).append(more);
                more.on('click', function (e) { e.preventDefault(); element.text(text); });
            }
            if ('valritoText' in attrs) attrs.$observe('valritoText', show);
            else show(element.text());
        }
    };
});
