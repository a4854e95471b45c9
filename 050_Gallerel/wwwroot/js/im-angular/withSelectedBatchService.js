// withSelectedBatch($scope, check, options): the batch object of a list's With Selected menu (Parts/Tables/_WithSelectedHeader:
// Restore, Delete or Archive, Manage Tags) over the rows check (multiCheck) has checked, its confirms in
// Parts/Tables/_WithSelectedModals (options.name, "batch": batchConfirmDelete, batchConfirmRestore). count(restore): the
// checked rows a Restore (the deleted ones) or a Delete (the others) acts on, but those isProtected(row) keeps (the
// default End Point, a shipped Article); blocked(restore): only such rows are checked. confirm(restore) asks about them
// (targets: id and name), run() sends them: options.send(action, ids, body) with action Delete, Restore or Tags, by
// default POST <route>/<action>/Batch {Ids, ...} (069's batch routes); then options.done() (the list reloads). An id the
// Web API did not change (a Fail, Refused or Protected status) is named in the list's message panel ($scope.apiCalls).
// tags: the Manage Tags modal's manager (Modals/_ManageTagsModal) over the checked rows. withSelectedBatch.attach puts a
// list's multiCheck and batch on its scope.
gallerelApp.factory('withSelectedBatch', ['webApiService', 'multiCheck', function (webApiService, multiCheck) {
    function name(row) { return row.Name || row.Title || ''; }
    function tagIds(tags) { return tags.map(function (tag) { return tag.TagId; }); }
    // The tags of a that b has not.
    function without(a, b) { var ids = tagIds(b); return a.filter(function (tag) { return ids.indexOf(tag.TagId) < 0; }); }
    function refused(results, targets) {
        return targets.filter(function (target, i) {
            var status = results[i] && (results[i].Status || results[i]);
            return /^(Fail|Failed|Refused|Protected|NotFound)$/.test(status);
        }).map(function (target) { return target.name; });
    }

    function tags(check, key, send, done) {
        var m = { items: [], consolidate: { rows: [] }, grouped: [], individual: [] };
        m.setModal = function (modal) { m.modal = modal; };

        function consolidate() {
            var found = {}, n = m.items.length;
            m.items.forEach(function (item) {
                item.tags.forEach(function (tag) { (found[tag.TagId] = found[tag.TagId] || { tag: tag, count: 0 }).count++; });
            });
            m.consolidate = { picked: null, rows: Object.keys(found).map(function (id) {
                var row = found[id];
                row.mixed = row.count < n;
                row.choice = row.mixed ? 'keep' : 'all';
                return row;
            }) };
        }
        // What a save sends: the tags to add to every item, the ids of those to take off.
        function change() {
            var n = m.items.length, rows = m.consolidate.rows;
            return {
                add: rows.filter(function (row) { return row.choice === 'all' && row.count < n; }).map(function (row) { return row.tag; }),
                remove: tagIds(rows.filter(function (row) { return row.choice === 'none' && row.count > 0; }).map(function (row) { return row.tag; }))
            };
        }
        function sectionChange(section) { return { add: without(section.tags, section.original), remove: tagIds(without(section.original, section.tags)) }; }
        function pristine(change) { return !change.add.length && !change.remove.length; }
        // Sends a change of the items' tags (status: 1 saving, 2 saved, 3 failed) and, once sent, keeps it on them.
        function save(status, items, change) {
            status.status = 1;
            return send('Tags', items.map(function (item) { return item.id; }), { AddTagIds: tagIds(change.add), RemoveTagIds: change.remove }).then(function () {
                items.forEach(function (item) {
                    item.tags = item.tags.filter(function (tag) { return change.remove.indexOf(tag.TagId) < 0; }).concat(without(change.add, item.tags));
                });
                done();
                return 2;
            }, function () { return 3; }).then(function (result) { status.status = result; });
        }

        m.open = function () {
            var rows = check.selected();
            if (!rows.length) return;
            m.items = rows.map(function (row) { return { id: row[key], name: name(row), tags: (row.Tags || []).slice() }; });
            consolidate();
            var groups = {};
            m.items.forEach(function (item) {
                var id = tagIds(item.tags).sort().join(',');
                (groups[id] = groups[id] || { key: id, original: item.tags, tags: item.tags.slice(), items: [] }).items.push(item);
            });
            m.grouped = Object.keys(groups).map(function (id) { return groups[id]; });
            m.individual = m.items.map(function (item) { return { item: item, original: item.tags, tags: item.tags.slice() }; });
            m.modal.open();
        };
        m.addToAll = function (tag) {
            var row = m.consolidate.rows.filter(function (r) { return r.tag.TagId === tag.TagId; })[0];
            if (row) row.choice = 'all'; else m.consolidate.rows.push({ tag: tag, count: 0, mixed: true, choice: 'all' });
            m.consolidate.picked = null;
        };
        m.consolidatePristine = function () { return pristine(change()); };
        m.saveConsolidate = function () {
            var saved = save(m.consolidate, m.items, change());
            return saved.then(function () { var status = m.consolidate.status; if (status === 2) { consolidate(); m.consolidate.status = status; } });
        };
        m.sectionPristine = function (section) { return pristine(sectionChange(section)); };
        m.saveSection = function (section) {
            return save(section, section.items || [section.item], sectionChange(section)).then(function () {
                if (section.status === 2) { section.original = section.tags.slice(); consolidate(); }
            });
        };
        return m;
    }

    function batch($scope, check, options) {
        var b = { targets: [], restoring: false, running: false, isProtected: function () { return false; } };
        var send = options.send || function (action, ids, body) {
            return webApiService.post(options.route + '/' + action + '/Batch', angular.extend({ Ids: ids }, body), $scope.apiCalls);
        };
        function rows(restore) { return check.selected().filter(function (row) { return !!row.IsDeleted === restore; }); }
        function modalId() { return options.name + (b.restoring ? 'ConfirmRestore' : 'ConfirmDelete'); }
        function free(row) { return !b.isProtected(row); }

        b.count = function (restore) { return rows(restore).filter(free).length; };
        b.blocked = function (restore) { var found = rows(restore); return found.length > 0 && !found.some(free); };
        b.confirm = function (restore) {
            b.restoring = restore;
            b.targets = rows(restore).filter(free).map(function (row) { return { id: row[options.key], name: name(row) }; });
            if (b.targets.length) $('#' + modalId()).modal('show');
        };
        b.run = function () {
            var targets = b.targets;
            b.running = true;
            return send(b.restoring ? 'Restore' : 'Delete', targets.map(function (target) { return target.id; })).then(function (result) {
                $('#' + modalId()).modal('hide');
                var names = refused(result.items || [], targets);
                options.done(); // first: the list's reload clears its message panel as it starts
                if (names.length && $scope.apiCalls) {
                    $scope.apiCalls.state = enumState.Error;
                    $scope.apiCalls.message = 'Not ' + (b.restoring ? 'restored' : 'changed') + ': ' + names.join(', ');
                }
            }).finally(function () { b.running = false; });
        };
        b.tags = tags(check, options.key, send, options.done);
        return b;
    }
    // A list's With Selected menu over its ng-table's rows (tableParams) of api/<Types> (route), their id field key: the
    // scope's multiCheck, batch and the Manage Tags pickers' choices (selectDirectorTags, selectDirectorArticleTags).
    batch.attach = function ($scope, route, key) {
        $scope.multiCheck = multiCheck($scope, function () { return $scope.tableParams && $scope.tableParams.data; }, key);
        $scope.batch = batch($scope, $scope.multiCheck, { name: 'batch', route: route, key: key, done: function () { $scope.tableParams.reload(); } });
        batch.tagChoices($scope.selectDirectorTags = $scope.selectDirectorTags || {});
        batch.tagChoices($scope.selectDirectorArticleTags = $scope.selectDirectorArticleTags || {});
        return $scope.batch;
    };
    // The choices of the Manage Tags modal's pickers (its SelectDirector) where the page's director has none: the tags
    // whose name has what was typed.
    batch.tagChoices = function (director) {
        if (director.load) return director;
        return angular.extend(director, {
            values: [],
            load: function ($select) {
                return webApiService.get('api/Tags/Search', { filter: $select.search, numberOfItems: 50, page: 1 }).then(function (result) { director.values = result.items; });
            },
            loadMore: angular.noop
        });
    };
    return batch;
}]);
