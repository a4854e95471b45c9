// A BPM's diagram (Parts/BPMDiagram, in Full Details): init takes the diagram's manager, whether it is editable, the BPM,
// its height, monitoring and the user's rights, and gives the diagram its height; the status modal of its items
// (Modals/Repository/LandscapeStatusModal) hands itself to resourceStatusModalManager. The swimlanes, symbols and their
// items are Syncfusion EJ2's diagram, which no registry serves, so the diagram is not drawn and Full Details shows none.
gallerelApp.controller('bpmDiagramController', ['$scope', function ($scope) {
    $scope.resourceStatusModalManager = new ModalManager();
    $scope.init = function (manager, editable, bpmId, fixedHeight) {
        $scope.editable = editable;
        $scope.bpmId = bpmId;
        $scope.diagramStyle = $scope.diagramContainerStyle = fixedHeight ? { height: fixedHeight } : {};
    };
}]);
