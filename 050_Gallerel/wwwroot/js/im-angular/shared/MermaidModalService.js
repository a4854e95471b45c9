// MermaidModalService: the page's Mermaid modal (Modals/MermaidModal, whose mermaidModalController hands itself over as
// the service's modal when it starts). openMermaidModal(mapType, id) on every scope draws a repository item with its
// relations (with { diagramType: 'sequence' }, a Dynamic C4 diagram's steps); openMermaidSource(markup, title) draws
// Mermaid markup as it is; MapTypeEnum (integrationManagerEnums.js) on every scope, as the views name the map types
// (MapTypeEnum.Service ...).
gallerelApp.factory('MermaidModalService', [function () {
    var service = {
        modal: null,
        open: function (mapType, id, options) { if (service.modal) service.modal.openItem(mapType, id, options); },
        openSource: function (source, title) { if (service.modal) service.modal.openSource(source, title); }
    };
    return service;
}]);

gallerelApp.run(['$rootScope', 'MermaidModalService', function ($rootScope, MermaidModalService) {
    $rootScope.MapTypeEnum = MapTypeEnum;
    $rootScope.openMermaidModal = MermaidModalService.open;
    $rootScope.openMermaidSource = MermaidModalService.openSource;
}]);
