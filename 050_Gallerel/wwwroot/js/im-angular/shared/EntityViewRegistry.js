// EntityViewRegistry: the repository item types Full Details shows, by MapType: the name, the Web API route, the id
// property, the icon, the list property that holds such items in another item, and the type's own page (where it has
// one). ofItem tells a list row's type by its id property.
gallerelApp.factory('EntityViewRegistry', [function () {
    var types = [
        ['Contract', 'Contracts', 'far fa-handshake', 'Repository/Contract'], ['TransportContract', 'TransportContracts', 'far fa-handshake'],
        ['Service', 'Services', 'fas fa-gear', 'Repository/Service'], ['EndPoint', 'EndPoints', 'fas fa-sign-in-alt', 'Repository/EndPoint'],
        ['Integration', 'Integrations', 'fas fa-puzzle-piece', 'Repository/Integration'], ['System', 'Systems', 'fas fa-cube', 'Repository/System'],
        ['MessageType', 'MessageTypes', 'far fa-file', 'Repository/MessageType'], ['BPM', 'BPMs', 'fas fa-bars-progress', 'Repository/BPM'],
        ['Domain', 'Domains', 'fas fa-users-between-lines', 'Repository/Domain'], ['Resource', 'Resources', 'far fa-lightbulb', 'Admin/Resource']
    ].map(function (t) {
        return { mapType: MapTypeEnum[t[0]], name: t[0], list: t[1], route: 'api/' + t[1], idKey: t[0] + 'Id', iconHtml: '<i class="fa-fw ' + t[2] + '"></i>', page: t[3] };
    });
    return {
        types: types,
        get: function (mapType) { return types.filter(function (type) { return type.mapType === mapType; })[0]; },
        ofItem: function (item) { return types.filter(function (type) { return item && item[type.idKey] != null; })[0]; }
    };
}]);
