// The Steps toolbox of a Dynamic diagram's page (Admin/Repository/_C4StepsToolbox): the diagram's numbered steps from
// api/C4Diagrams/{id}/Sequence (C4SequenceBuilder: each step's number, label, technology and the participants it goes
// between), lowest number first; a step clicked is highlighted. The panel opens while the mouse is over it, and stays
// open when pinned. attach(scope) gives a page's scope its calls.
gallerelApp.factory('c4StepsToolbox', ['webApiService', function (webApiService) {
    return { attach: function ($scope) {
        var st = $scope._st = { expanded: false, pinned: false, isDesigner: false, highlightedConnectorId: null };
        $scope.stepsConnectors = [];

        $scope.loadSteps = function () {
            return webApiService.get('api/C4Diagrams/' + $scope.diagramId + '/Sequence', null, $scope.apiCalls).then(function (result) {
                var sequence = result.items[0] || {}, names = {};
                (sequence.Participants || []).forEach(function (p) { names[p.Id] = p.Name; });
                $scope.stepsConnectors = (sequence.Steps || []).map(function (step, i) {
                    return { ConnectorId: i + 1, RelOrder: step.Number, Label: step.Label, Technology: step.Technology, _sourceName: names[step.FromId], _targetName: names[step.ToId] };
                });
            });
        };

        $scope.stToggle = function () { st.expanded = !st.expanded; };
        $scope.stSetExpanded = function (expanded) { st.expanded = expanded; st.pinned = st.pinned && expanded; };
        $scope.stTogglePin = function ($event) { $event.stopPropagation(); st.pinned = !st.pinned; st.expanded = true; };
        $scope.stMouseEnter = function () { st.expanded = true; };
        $scope.stMouseLeave = function () { st.expanded = st.pinned; };
        $scope.highlightStep = function (connectorId) { st.highlightedConnectorId = st.highlightedConnectorId === connectorId ? null : connectorId; };
        $scope.onStepRowKeydown = function ($event, index) {
            if ($event.key === 'Enter') $scope.highlightStep($scope.stepsConnectors[index].ConnectorId);
        };
    } };
}]);
