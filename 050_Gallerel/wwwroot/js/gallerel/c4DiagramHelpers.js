// The C4 pages' shared names: the addresses of the C4 pages (the Repository controller's actions) and the names and
// badges of a diagram's level (DiagramType, L0-L5) and state (C4DiagramState).
// The C4 and component-type pages' filters are ui-select pickers.
if (gallerelApp.requires.indexOf('ui.select') < 0) gallerelApp.requires.push('ui.select');

gallerelApp.factory('c4DiagramHelpers', [function () {
    var levels = ['System Landscape', 'Context', 'Container', 'Component', 'Dynamic', 'Deployment'];
    var states = { 1: ['Active', 'badge-success'], 2: ['Draft', 'badge-warning'], 3: ['Archived', 'badge-danger'] };
    var url = function (path) { return webClientBaseUrl + 'Repository/' + path; };
    return {
        routes: {
            root: function () { return url(''); },
            rootLabel: function () { return 'Repository'; },
            diagramSets: function () { return url('C4DiagramSets'); },
            diagramSet: function (setId) { return url('C4DiagramSetDetail/' + setId); },
            diagramDetail: function (setId, id) { return url('C4DiagramDetail?setId=' + setId + '&id=' + id); },
            diagramDesign: function (setId, id) { return url('C4DiagramDesign?setId=' + setId + '&id=' + id); }
        },
        levelName: function (level) { return levels[level] != null ? levels[level] + ' (L' + level + ')' : ''; },
        stateName: function (state) { return (states[state] || [''])[0]; },
        stateBadgeClass: function (state) { return (states[state] || [null, 'badge-secondary'])[1]; }
    };
}]);
