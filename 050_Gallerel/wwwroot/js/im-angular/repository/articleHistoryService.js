// articleHistoryService: a document's history on its edit page (the History card, Modals/ArticleRevisionModal and its
// confirms): create(articleId, reload, compareManager) gives the page's history. load() lists the revisions from
// api/Articles/N/Revisions, newest first; open(revision) shows one in the revision modal against the current text
// (api/Articles/N/Revisions/R), the whole document or one of its parts (targets), with Older and Newer; Compare side
// by side opens the Article Compare modal on it; Restore (the whole document or a Content part) posts
// .../Restore and Delete deletes the revision, each once confirmed, then the history (and after a restore the
// document, reload()) is loaded again.
gallerelApp.factory('articleHistoryService', ['webApiService', 'articleCompareService', function (webApiService, articleCompareService) {
    var reasons = ['Saved', 'Generator run', 'Document Profile change', 'Restore', 'Administrative edit'];

    function ArticleHistory(articleId, reload, compareManager) {
        this.articleId = articleId;
        this.route = 'api/Articles/' + articleId + '/Revisions';
        this.reload = reload;
        this.compareManager = compareManager;
        this.apiCalls = webApiService.connection();
        this.revisions = [];
    }
    var history = ArticleHistory.prototype;

    history.load = function () {
        var self = this;
        return webApiService.get(this.route, null, this.apiCalls).then(function (result) {
            self.revisions = result.items.sort(function (a, b) { return b.RevisionNumber - a.RevisionNumber; });
        });
    };
    history.open = function (revision) {
        var self = this;
        return webApiService.get(this.route + '/' + revision.ArticleRevisionId, null, this.apiCalls).then(function (result) {
            var detail = result.items[0], current = detail.Current.Parts || [];
            self.selected = detail.Revision;
            self.targets = [{ key: 'document', label: 'Whole document', before: detail.Revision.ComposedContent, after: detail.Current.ComposedContent }]
                .concat((detail.Revision.Parts || []).map(function (part) {
                    var now = current.filter(function (p) { return p.PartId === part.PartId; })[0] || {};
                    return { key: 'part-' + part.PartId, label: part.Name, part: part, restorable: part.Kind === 0, before: part.Content, after: now.Content };
                }));
            self.select(self.targets[0]);
            $('#ArticleRevisionModal').modal('show');
        });
    };
    history.select = function (target) {
        this.target = target;
        this.diff = articleCompareService.diff(target.before, target.after, 'lines');
        this.diffHtml = this.diff.html;
    };
    history.isIdentical = function () { return !!this.diff && this.diff.identical; };
    history.position = function () { return this.revisions.indexOf(this.find(this.selected)) + 1; };
    history.find = function (revision) { return this.revisions.filter(function (r) { return revision && r.ArticleRevisionId === revision.ArticleRevisionId; })[0]; };
    history.older = function () { var i = this.position(); return i > 0 ? this.revisions[i] : null; };
    history.newer = function () { var i = this.position(); return i > 1 ? this.revisions[i - 2] : null; };
    history.openOlder = function () { return this.open(this.older()); };
    history.openNewer = function () { return this.open(this.newer()); };
    history.showReason = function (revision) { return !!revision && revision.Reason > 0; };
    history.reasonLabel = function (reason) { return reasons[reason] || ''; };
    history.canRestore = function () { return !!this.selected; };
    history.openCompare = function (revision) {
        $('#ArticleRevisionModal').modal('hide');
        this.compareManager.open(revision.ArticleId, revision);
    };

    history.askRestore = function (target) {
        var label = 'Revision ' + this.selected.RevisionNumber;
        this.restoreRequest = { partId: target ? target.part.PartId : null, label: target ? target.label + ' of ' + label : label };
        $('#ConfirmModalRestoreRevision').modal('show');
    };
    history.confirmRestore = function () {
        var self = this;
        return webApiService.post(this.route + '/' + this.selected.ArticleRevisionId + '/Restore', { PartId: this.restoreRequest.partId }, this.apiCalls).then(function () {
            $('#ConfirmModalRestoreRevision, #ArticleRevisionModal').modal('hide');
            self.reload();
            return self.load();
        });
    };
    history.askDelete = function () { $('#ConfirmModalDeleteRevision').modal('show'); };
    history.confirmDelete = function () {
        var self = this;
        return webApiService.remove(this.route + '/' + this.selected.ArticleRevisionId, this.apiCalls).then(function () {
            $('#ConfirmModalDeleteRevision, #ArticleRevisionModal').modal('hide');
            return self.load();
        });
    };

    return { create: function (articleId, reload, compareManager) { return new ArticleHistory(articleId, reload, compareManager); } };
}]);
