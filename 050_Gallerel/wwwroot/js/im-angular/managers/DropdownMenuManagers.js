// The row menus' dropdown managers. openLandscapeDropdownMenuManager (Parts/OpenLandscapeDropdownMenuPart, "Show
// Landscape" of a contract, service or system): its submenu opens on click and lists the integrations the row's item is
// part of (a contract's from api/Contracts/{id}, a service's from api/Services/{id}/Integrations, a system's from
// api/Systems/{id}/Integrations), each leading to its landscape with the item to find there (search=<type>:<id>).
gallerelApp.factory('openLandscapeDropdownMenuManager', ['webApiService', function (webApiService) {
    var kinds = [['ContractId', 'contract', 'api/Contracts/{id}'], ['ServiceId', 'service', 'api/Services/{id}/Integrations'], ['SystemId', 'system', 'api/Systems/{id}/Integrations']];
    var manager = {
        opened: false, integrationsList: null, integrationsListLoading: false, searchParam: {},
        integrationsListToggled: function ($event, item) {
            $event.stopPropagation();
            manager.opened = !manager.opened;
            $($event.currentTarget).next('.dropdown-submenu').toggleClass('show', manager.opened);
            var kind = kinds.filter(function (k) { return item[k[0]] != null; })[0];
            if (!manager.opened || !kind) return;
            manager.searchParam = { key: kind[1], id: item[kind[0]] };
            manager.integrationsList = null;
            manager.integrationsListLoading = true;
            webApiService.get(kind[2].replace('{id}', item[kind[0]]), kind[1] === 'contract' ? null : { numberOfItems: 100 }).then(function (result) {
                manager.integrationsList = kind[1] === 'contract' ? result.items[0].Integrations || [] : result.items;
            }, function () { manager.integrationsList = []; })['finally'](function () { manager.integrationsListLoading = false; });
        }
    };
    return manager;
}]);

gallerelApp.run(['$rootScope', 'openLandscapeDropdownMenuManager', function ($rootScope, openLandscapeDropdownMenuManager) {
    $rootScope.openLandscapeDropdownMenuManager = openLandscapeDropdownMenuManager;
}]);
