// The Related Diagrams toolbox of a diagram in a set (Admin/Repository/_C4RelatedDiagramsToolbox): the diagrams the
// diagram's links (api/C4Diagrams/{id}/links) lead to, one entry a target diagram, each opening that diagram's page;
// Remove, confirmed, deletes every link of the diagram to that target (api/C4Diagrams/{id}/links/{linkId}). The
// panel opens while the mouse is over it, and stays open when pinned. attach(scope) gives a page's scope its calls.
gallerelApp.factory('c4RelatedDiagramsToolbox', ['$q', '$http', 'webApiService', function ($q, $http, webApiService) {
    // C4DiagramLinkType
    var linkTypes = { 1: ['Zoom in', 'fa-magnifying-glass-plus'], 2: ['Zoom out', 'fa-magnifying-glass-minus'], 3: ['Related view', 'fa-arrows-left-right'], 4: ['Alternate view', 'fa-clone'] };
    return { attach: function ($scope) {
        var rt = $scope._rt = { expanded: false, pinned: false, hasGroupedLinks: false, flatLinks: [], openInNewTab: false };
        var links = [];

        $scope.loadRelatedDiagrams = function () {
            return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/links').then(function (response) {
                links = response.data || [];
                var seen = {};
                rt.flatLinks = links.filter(function (link) { return !seen[link.TargetDiagramId] && (seen[link.TargetDiagramId] = true); });
            });
        };

        $scope.rtHasLinks = function () { return rt.flatLinks.length > 0; };
        $scope.rtBadgeCount = function () { return rt.flatLinks.length; };
        $scope.rtBadgeTooltip = function () { return rt.flatLinks.length + ' related diagram(s)'; };
        $scope.rtTabTooltip = function () { return (rt.expanded ? 'Hide' : 'Show') + ' the related diagrams'; };
        $scope.rtToggle = function () { rt.expanded = !rt.expanded; };
        $scope.rtSetExpanded = function (expanded) { rt.expanded = expanded; rt.pinned = rt.pinned && expanded; };
        $scope.rtTogglePin = function ($event) { $event.stopPropagation(); rt.pinned = !rt.pinned; rt.expanded = true; };
        $scope.rtMouseEnter = function () { rt.expanded = true; };
        $scope.rtMouseLeave = function () { rt.expanded = rt.pinned; };
        $scope.rtGetLinkTypeName = function (type) { return (linkTypes[type] || ['Link'])[0]; };
        $scope.rtGetLinkTypeIcon = function (type) { return (linkTypes[type] || [null, 'fa-link'])[1]; };
        $scope.rtGetLinkOriginLabel = function (link) { return link.IsAutoCreated ? 'Automatic' : 'Manual'; };
        $scope.rtGetLinkOriginIcon = function (link) { return link.IsAutoCreated ? 'fa-wand-magic-sparkles' : 'fa-hand-pointer'; };
        $scope.rtGetLinkOriginTooltip = function (link) { return link.IsAutoCreated ? 'Created by a generation or a sync' : 'Added by a user'; };
        $scope.rtGetSourceShapeName = function (link) { return link.SourceNodeName || link.SourceBoundaryName || 'the diagram'; };
        $scope.rtGetLandingShapeName = function () { return null; };
        $scope.rtGetLinkSourceSummary = function (link) { return $scope.rtGetSourceShapeName(link) + ' → ' + (link.TargetDiagramName || 'Diagram #' + link.TargetDiagramId); };

        // Remove: every link of this diagram to the entry's target diagram, once confirmed.
        $scope.rtOpenRemoveTargetConfirm = function (link, $event) {
            $event.preventDefault();
            $event.stopPropagation();
            rt.removeError = null;
            rt.removeTarget = angular.extend({}, link, { MatchCount: links.filter(function (l) { return l.TargetDiagramId === link.TargetDiagramId; }).length });
            $('#ConfirmModalRemoveRelatedDiagramTarget').modal('show');
        };
        $scope.rtCancelRemoveTarget = function () { rt.removeTarget = null; $('#ConfirmModalRemoveRelatedDiagramTarget').modal('hide'); };
        $scope.rtExecuteRemoveTarget = function () {
            var target = rt.removeTarget;
            rt.removeLoading = true;
            return $q.all(links.filter(function (l) { return l.TargetDiagramId === target.TargetDiagramId; }).map(function (l) {
                return webApiService.remove('api/C4Diagrams/' + $scope.diagramId + '/links/' + l.LinkId);
            })).then(function (removed) {
                rt.removeResult = { count: removed.length, name: target.TargetDiagramName };
            }, function (message) {
                rt.removeError = message;
            })['finally'](function () {
                rt.removeLoading = false;
                $scope.rtCancelRemoveTarget();
                $scope.loadRelatedDiagrams();
            });
        };
        $scope._rtGetRemoveResultText = function (result) { return result.count + ' link(s) to ' + result.name + ' removed.'; };
        $scope.rtDismissRemoveResult = function ($event) { $event.stopPropagation(); rt.removeResult = null; };
    } };
}]);
