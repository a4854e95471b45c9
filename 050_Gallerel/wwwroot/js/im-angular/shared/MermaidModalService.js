// MermaidModalService: the page's Mermaid modal (Modals/MermaidModal, whose mermaidModalController hands itself over as
// the service's modal when it starts). openMermaidModal(mapType, id) on every scope draws a repository item with its
// relations; openMermaidSource(markup, title) draws Mermaid markup as it is. MapTypeEnum: the Web API's MapType values,
// as the views name them (MapTypeEnum.Service ...).
var MapTypeEnum = {
    Integration: 1, System: 2, Service: 3, Contract: 4, TransportContract: 5, MessageType: 6, EndPoint: 7, BPM: 8, Domain: 9,
    CustomMetaData: 10, Article: 11, ArticleTag: 12, ComponentType: 13, C4DiagramSet: 14, C4Diagram: 15,
    Resource: 100, MonitorView: 101, MonitorAgent: 102, Application: 103, Category: 104, Alarm: 105,
    LogView: 200, LogAgent: 201, SearchField: 202, SearchFieldExpression: 203, LogStatusCode: 204, DisplayFieldConfiguration: 205, DisplayField: 206,
    Stylesheet: 300, Role: 301, UserNotification: 302, TimeIntervalConfiguration: 303, TimeInterval: 304
};

gallerelApp.factory('MermaidModalService', [function () {
    var service = {
        modal: null,
        open: function (mapType, id) { if (service.modal) service.modal.openItem(mapType, id); },
        openSource: function (source, title) { if (service.modal) service.modal.openSource(source, title); }
    };
    return service;
}]);

gallerelApp.run(['$rootScope', 'MermaidModalService', function ($rootScope, MermaidModalService) {
    $rootScope.MapTypeEnum = MapTypeEnum;
    $rootScope.openMermaidModal = MermaidModalService.open;
    $rootScope.openMermaidSource = MermaidModalService.openSource;
}]);
