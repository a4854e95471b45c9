// n-split-pane="{ ratioKey, horizontalKey, defaultRatio, defaultHorizontal, minRatio, maxRatio, minRest }": its
// element's `n-split-sized` children (one, or several with `panes: [{ ratioKey, defaultRatio, minRatio, maxRatio }]`)
// each take their ratio of it, side by side (or, horizontal, above each other), and its `n-split-rest` child the rest;
// a bar after each sized pane drags its ratio (kept within minRatio..maxRatio and leaving minRest to the rest). Ratios
// and orientation are kept in localStorage under their keys. n-split-api="x" puts its API on the scope
// (x.toggleOrientation()); n-split-collapsed="expr" (true) lets the sized panes take their own size
// without bars; n-split-resize="f(isFinal)" is called while a bar is dragged (isFinal false) and after each change,
// n-split-resize-start / n-split-resize-stop when a drag starts and stops.
gallerelApp.directive('nSplitPane', ['$parse', '$window', function ($parse, $window) {
    var BAR = 6;
    function stored(key, fallback) {
        var value = key && $window.localStorage.getItem(key);
        return value == null || value === '' ? fallback : JSON.parse(value);
    }
    function keep(key, value) { if (key) $window.localStorage.setItem(key, JSON.stringify(value)); }

    return {
        restrict: 'A',
        link: function (scope, element, attrs) {
            var options = scope.$eval(attrs.nSplitPane) || {};
            var panes = (options.panes || [options]).map(function (pane) {
                var p = { ratioKey: pane.ratioKey, min: pane.minRatio || 0.05, max: pane.maxRatio || 0.95 };
                p.ratio = Math.min(p.max, Math.max(p.min, stored(p.ratioKey, pane.defaultRatio || 0.5)));
                return p;
            });
            var minRest = options.minRest || 0;
            var horizontal = !!stored(options.horizontalKey, !!options.defaultHorizontal), collapsed = false;
            var container = element[0];
            var sized = [].filter.call(container.children, function (child) { return child.classList.contains('n-split-sized'); });
            var rest = [].filter.call(container.children, function (child) { return child.classList.contains('n-split-rest'); })[0];
            var bars = sized.map(function (pane, i) {
                var bar = angular.element('<div class="n-split-bar"></div>')[0];
                pane.parentNode.insertBefore(bar, pane.nextSibling);
                angular.element(bar).on('mousedown', function (e) { drag(e, i); });
                return bar;
            });
            var call = function (attr, locals) { if (attrs[attr]) scope.$evalAsync(function () { scope.$eval(attrs[attr], locals); }); };

            function layout() {
                angular.element(container).css({ display: 'flex', flexDirection: horizontal ? 'column' : 'row', minHeight: 0, minWidth: 0 })
                    .toggleClass('n-split-horizontal', horizontal).toggleClass('n-split-collapsed', collapsed);
                sized.forEach(function (pane, i) {
                    angular.element(pane).css({ flex: collapsed ? '0 0 auto' : '0 1 ' + (panes[i] || panes[0]).ratio * 100 + '%', minWidth: 0, minHeight: 0, overflow: 'auto' });
                });
                bars.forEach(function (bar) {
                    angular.element(bar).css({ display: collapsed ? 'none' : 'block', flex: '0 0 ' + BAR + 'px', cursor: horizontal ? 'row-resize' : 'col-resize', background: '#dee2e6' });
                });
                if (rest) angular.element(rest).css({ flex: '1 1 0', minWidth: 0, minHeight: 0, overflow: 'auto' });
            }

            function clamp(i, ratio) {
                var others = panes.reduce(function (sum, p, j) { return j === i ? sum : sum + p.ratio; }, 0);
                return Math.min(panes[i].max, 1 - minRest - others, Math.max(panes[i].min, ratio));
            }

            function drag(e, i) {
                e.preventDefault();
                var box = container.getBoundingClientRect(), start = sized[i].getBoundingClientRect();
                var size = horizontal ? box.height : box.width;
                call('nSplitResizeStart');
                var move = function (m) {
                    if (!size) return;
                    panes[i].ratio = clamp(i, ((horizontal ? m.clientY - start.top : m.clientX - start.left)) / size);
                    layout();
                    call('nSplitResize', { isFinal: false });
                };
                var up = function () {
                    angular.element($window.document).off('mousemove', move).off('mouseup', up);
                    keep(panes[i].ratioKey, panes[i].ratio);
                    call('nSplitResize', { isFinal: true });
                    call('nSplitResizeStop');
                };
                angular.element($window.document).on('mousemove', move).on('mouseup', up);
            }

            var api = {
                toggleOrientation: function () {
                    horizontal = !horizontal;
                    keep(options.horizontalKey, horizontal);
                    layout();
                    call('nSplitResize', { isFinal: true });
                }
            };
            if (attrs.nSplitApi) $parse(attrs.nSplitApi).assign(scope, api);
            if (attrs.nSplitCollapsed) scope.$watch(attrs.nSplitCollapsed, function (value) {
                collapsed = !!value;
                layout();
                call('nSplitResize', { isFinal: true });
            });
            layout();
        }
    };
}]);
