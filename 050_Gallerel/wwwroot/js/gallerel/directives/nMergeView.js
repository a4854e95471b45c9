// n-merge-view (Modals/ArticleCompareModal's side by side panes): the texts left and right in CodeMirror's merge add-on
// (the codemirror.js bundle: the editor, diff_match_patch and the add-on), read only, the changes marked in both panes
// and joined across the gap; the newer text is the editor's pane (right, or left with newer-on-left). Drawn once
// refresh-token is set (the panes shown), again each time it changes and when version, ignore-whitespace,
// show-invisibles or collapse-identical (unchanged stretches folded) change; api gets the MergeView.
gallerelApp.directive('nMergeView', ['$timeout', function ($timeout) {
    return {
        restrict: 'A',
        scope: { left: '<', right: '<', newerOnLeft: '<', version: '<', collapseIdentical: '<', ignoreWhitespace: '<', showInvisibles: '<', refreshToken: '<', api: '=?' },
        link: function (scope, element) {
            function draw() {
                if (!scope.refreshToken || !(scope.version > 0)) return;
                var newerLeft = !!scope.newerOnLeft, options = {
                    value: (newerLeft ? scope.left : scope.right) || '', readOnly: true, lineNumbers: true, lineWrapping: true, revertButtons: false,
                    collapseIdentical: !!scope.collapseIdentical, ignoreWhitespace: !!scope.ignoreWhitespace, showInvisibles: !!scope.showInvisibles
                };
                options[newerLeft ? 'origRight' : 'origLeft'] = (newerLeft ? scope.right : scope.left) || '';
                element.empty();
                scope.api = CodeMirror.MergeView(element[0], options);
            }
            scope.$watchGroup(['version', 'ignoreWhitespace', 'showInvisibles', 'collapseIdentical', 'newerOnLeft'], draw);
            // Drawn once the panes are on screen, where CodeMirror can measure them.
            scope.$watch('refreshToken', function (token) { if (token) $timeout(draw); });
        }
    };
}]);
