// hardDeleteBatch(check, options): the hardDelete object of a list's With Selected menu (its Permanently Delete entry,
// and a row's Hard Delete where it goes through hardDelete.confirm([row])): the deleted rows among those checked (check:
// multiCheck), but those options.isProtected(row) keeps. countSelected() counts them, blocked(): only kept ones are
// checked. confirm(rows) takes those rows as its targets and hands them to options.open(targets) (a repository list's
// hard-delete modal, which reviews the impact), or shows the confirm options.modalId, whose Yes, run(), sends them
// (options.send(targets)) and hands the answer to options.done.
gallerelApp.factory('hardDeleteBatch', [function () {
    return function (check, options) {
        var hardDelete = { targets: [], running: false };
        function free(row) { return !(options.isProtected && options.isProtected(row)); }
        function deleted(rows) { return (rows || []).filter(function (row) { return row.IsDeleted; }); }

        hardDelete.countSelected = function () { return deleted(check.selected()).filter(free).length; };
        hardDelete.blocked = function () { var rows = deleted(check.selected()); return rows.length > 0 && !rows.some(free); };
        hardDelete.confirm = function (rows) {
            hardDelete.targets = deleted(rows).filter(free);
            if (!hardDelete.targets.length) return;
            if (options.open) options.open(hardDelete.targets); else $('#' + options.modalId).modal('show');
        };
        hardDelete.run = function () {
            hardDelete.running = true;
            return options.send(hardDelete.targets).then(function (result) {
                $('#' + options.modalId).modal('hide');
                options.done(result);
            }).finally(function () { hardDelete.running = false; });
        };
        return hardDelete;
    };
}]);
