// c4MermaidHelpers: draws Mermaid markup into an element with the page's Mermaid (the layout's mermaid bundle), as a
// diagram's page draws its diagram; the promise fails when Mermaid cannot draw it (or the page has no Mermaid).
gallerelApp.factory('c4MermaidHelpers', ['$q', function ($q) {
    return {
        render: function (element, markup) {
            var target = angular.element(element).empty();
            if (!markup || typeof mermaid === 'undefined') return $q.reject('No Mermaid markup to draw');
            var node = angular.element('<pre class="mermaid"></pre>').text(markup);
            target.append(node);
            return $q.when(mermaid.run({ nodes: [node[0]] }));
        }
    };
}]);
