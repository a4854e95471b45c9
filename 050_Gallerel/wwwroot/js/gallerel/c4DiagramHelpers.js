// The C4 pages' shared names: the addresses of the C4 pages (the Repository controller's actions) and the names and
// badges of a diagram's level (DiagramType, L0-L5) and state (C4DiagramState); and draw, with which a page has Mermaid
// draw a diagram's markup in an element, once it has drawn the one before (a page draws again after a change), saying
// on the page's connection (its API message) why markup Mermaid cannot read is not drawn, instead of leaving it uncaught.
// The C4 and component-type pages' filters are ui-select pickers.
if (gallerelApp.requires.indexOf('ui.select') < 0) gallerelApp.requires.push('ui.select');

gallerelApp.factory('c4DiagramHelpers', ['$rootScope', function ($rootScope) {
    var levels = ['System Landscape', 'Context', 'Container', 'Component', 'Dynamic', 'Deployment'];
    var states = { 1: ['Active', 'badge-success'], 2: ['Draft', 'badge-warning'], 3: ['Archived', 'badge-danger'] };
    var url = function (path) { return webClientBaseUrl + 'Repository/' + path; };
    var drawn = Promise.resolve();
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
        stateBadgeClass: function (state) { return (states[state] || [null, 'badge-secondary'])[1]; },
        // The level, state and mode pickers of the create-diagram modal and the import.
        levelOptions: levels.map(function (name, level) { return { Value: level, Name: name + ' (L' + level + ')' }; }),
        stateOptions: [1, 2].map(function (state) { return { Value: state, Name: states[state][0] }; }),
        modeOptions: [{ Value: 0, Name: 'Free Draw', Icon: 'fas fa-pen-nib' }, { Value: 1, Name: 'Layered', Icon: 'fas fa-layer-group' }],
        draw: function (element, source, conn) {
            drawn = drawn.then(function () {
                return mermaid.run({ nodes: element.removeAttr('data-processed').text(source).get() });
            })['catch'](function (error) {
                conn.state = enumState.Error;
                conn.message = 'The diagram could not be drawn: ' + ((error && error.message) || error);
                $rootScope.$applyAsync();
            });
            return drawn;
        }
    };
}]);
