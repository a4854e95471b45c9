// n-web-site-href="expr": the link goes to the web site the expression gives (shown only when there is one).
// n-href-not-empty="{href: expr}": the element's content links to that address (a new tab) when it is not empty.
gallerelApp.directive('nWebSiteHref', function () {
    return {
        link: function (scope, element, attrs) {
            scope.$watch(attrs.nWebSiteHref, function (site) {
                if (site) element.attr('href', site); else element.removeAttr('href');
                element.toggleClass('ng-hide', !site);
            });
        }
    };
});

gallerelApp.directive('nHrefNotEmpty', function () {
    return {
        link: function (scope, element, attrs) {
            var link = angular.element('<a target="_blank" rel="noopener"></a>');
            scope.$watch(function () { return (scope.$eval(attrs.nHrefNotEmpty) || {}).href; }, function (href) {
                if (href) {
                    if (!link.parent().length) link.append(element.contents()).appendTo(element);
                    link.attr('href', href);
                } else if (link.parent().length) {
                    element.append(link.contents());
                    link.remove();
                }
            });
        }
    };
});
