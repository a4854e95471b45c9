// The Article Compare modal (Modals/ArticleCompareModal, Parts/_ArticleCompareSide): its manager (a ModalManager,
// compareManager) hands itself to init(modalId, manager) and gets the modal back; open(articleId, revision) compares
// the document's current text (api/Articles/N, right) with that revision, or else its newest one, or else the current
// text again (left); each side steps to an older or newer revision (api/Articles/N/Revisions) or changes to another
// document of a kind (the picker inside the modal). The difference (articleCompareService) is shown inline, by lines,
// words or characters, whitespace ignored on request, Previous and Next change scroll to it, Swap swaps the sides; or
// side by side (n-merge-view: CodeMirror's merge add-on), drawn each time that view is shown (refreshToken).
gallerelApp.controller('articleCompareModalController', ['$scope', '$element', 'webApiService', 'articleCompareService', function ($scope, $element, webApiService, articleCompareService) {
    var reasons = ['Saved', 'Generator run', 'Document Profile change', 'Restore', 'Administrative edit'];
    var limits = { chars: 10240, words: 40960 }, changeIndex = -1;
    $scope.apiCalls = webApiService.connection();
    $scope.modal = new ModalHandle();
    $scope.picker = new ModalManager();
    $scope.compare = { left: {}, right: {}, view: 'inline', mode: 'lines', ignoreWhitespace: false, showInvisibles: false, diff: {}, targets: [], version: 0 };
    var compare = $scope.compare;

    function render() {
        var left = compare.left.text || '', right = compare.right.text || '';
        if (!compare.allows(compare.mode)) compare.mode = 'lines';
        compare.targets = [{ key: 'document', label: 'Document', before: left, after: right }];
        compare.target = compare.targets[0];
        compare.diff = articleCompareService.diff(left, right, compare.mode, compare.ignoreWhitespace);
        compare.ready = true;
        compare.stale = false;
        compare.version++;
        changeIndex = -1;
    }

    // One side: the document, its current text and revisions as options, the option chosen and its text.
    function loadSide(side, articleId, revisionId) {
        side.loading = true;
        return webApiService.get('api/Articles/' + articleId, null, $scope.apiCalls).then(function (result) {
            side.article = result.items[0];
            return webApiService.get('api/Articles/' + articleId + '/Revisions', null, $scope.apiCalls);
        }).then(function (result) {
            var revisions = result.items.sort(function (a, b) { return b.RevisionNumber - a.RevisionNumber; });
            side.options = [{ label: 'Current text', revision: null }].concat(revisions.map(function (r) { return { label: 'Revision ' + r.RevisionNumber, revision: r }; }));
            var wanted = side.options.filter(function (o) { return o.revision && o.revision.ArticleRevisionId === revisionId; })[0];
            return compare.choose(side, wanted || side.options[revisionId === 'newest' && side.options.length > 1 ? 1 : 0]);
        })['finally'](function () { side.loading = false; });
    }

    compare.choose = function (side, option) {
        var i = side.options.indexOf(option);
        side.choice = option;
        side.olderOption = side.options[i + 1];
        side.newerOption = i > 0 ? side.options[i - 1] : null;
        side.position = i;
        side.count = side.options.length - 1;
        if (!option.revision) { side.text = side.article.Content; render(); return null; }
        side.loading = true;
        return webApiService.get('api/Articles/' + side.article.ArticleId + '/Revisions/' + option.revision.ArticleRevisionId, null, $scope.apiCalls).then(function (result) {
            side.text = result.items[0].Revision.ComposedContent;
            render();
        })['finally'](function () { side.loading = false; });
    };
    compare.older = function (side) { return compare.choose(side, side.olderOption); };
    compare.newer = function (side) { return compare.choose(side, side.newerOption); };
    compare.select = function (target) { compare.target = target; };
    compare.setView = function (view) { compare.view = view; if (view === 'side-by-side') $scope.refreshToken = ($scope.refreshToken || 0) + 1; };
    compare.setMode = function (mode) { compare.mode = mode; render(); };
    compare.allows = function (mode) {
        return !limits[mode] || Math.max((compare.left.text || '').length, (compare.right.text || '').length) <= limits[mode];
    };
    compare.swap = function () { var left = compare.left; compare.left = compare.right; compare.right = left; render(); };
    compare.showReason = function (revision) { return !!revision && revision.Reason > 0; };
    compare.reasonLabel = function (reason) { return reasons[reason] || ''; };
    compare.textOf = function (side) { return (side && side.text) || ''; };
    compare.sizeLabel = function (text) { return text.length < 1024 ? text.length + ' B' : (text.length / 1024).toFixed(1) + ' kB'; };

    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.setId(modalId);
        // otherId: the right side another document (a list's two checked ones; both sides then their current text), else the same one now.
        $scope.modal.open = function (articleId, revision, otherId) {
            compare.left = {};
            compare.right = {};
            compare.ready = false;
            ModalHandle.prototype.open.call($scope.modal);
            loadSide(compare.right, otherId || articleId);
            return loadSide(compare.left, articleId, revision ? revision.ArticleRevisionId : otherId ? null : 'newest');
        };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };

    $scope.updateCompare = render;
    $scope.changeCount = function () { return compare.diff.changes || 0; };
    $scope.goToChange = function (step) {
        var changes = $element[0].querySelectorAll('.diff-change');
        if (!changes.length) return;
        changeIndex = (changeIndex + step + changes.length) % changes.length;
        if (changes[changeIndex].scrollIntoView) changes[changeIndex].scrollIntoView({ block: 'center' });
    };
    $scope.toggleIgnoreWhitespace = function () { compare.ignoreWhitespace = !compare.ignoreWhitespace; render(); };
    $scope.toggleInvisibles = function () { compare.showInvisibles = !compare.showInvisibles; };

    // A side's Change: another document of a kind, chosen in the picker.
    var kinds = [{ documentType: 0, name: 'Article', icon: 'far fa-fw fa-newspaper' }, { documentType: 1, name: 'Snippet', icon: 'fas fa-fw fa-puzzle-piece' },
        { documentType: 2, name: 'Template', icon: 'fas fa-fw fa-book' }, { documentType: 3, name: 'Document Profile', icon: 'far fa-fw fa-id-card' }];
    $scope.kindsFor = function () { return kinds; };
    $scope.changeDocument = function (side, documentType) {
        $scope.picker.open({ documentType: documentType, select: function (article) { loadSide(side, article.ArticleId); } });
    };
}]);

// The modal's revision dates: a UTC time in the user's local time, in the given moment format.
gallerelApp.filter('utcToLocal', function () {
    return function (value, format) { return value ? moment.utc(value).local().format(format) : ''; };
});
