// EntityViewLinks: where Full Details leads: the item's page and its edit page (/Repository/{Type}/{id}/Edit, for a
// user who may edit), and a card per list of items it holds (a system's Services, a contract's Integrations ...), whose
// rows open in the modal.
gallerelApp.factory('EntityViewLinks', ['EntityViewRegistry', function (EntityViewRegistry) {
    return {
        pages: function (type, id, canEdit) {
            if (!type.page) return [];
            var url = webClientBaseUrl + type.page + '/' + id, links = [{ url: url, label: 'View', icon: '<i class="far fa-fw fa-eye"></i>' }];
            if (canEdit && type.page.indexOf('Repository/') === 0) links.push({ url: url + '/Edit', label: 'Edit', icon: '<i class="far fa-fw fa-pen-to-square"></i>', isEdit: true });
            return links;
        },
        cards: function (item) {
            return EntityViewRegistry.types.filter(function (type) { return angular.isArray(item[type.list]); }).map(function (type) {
                return {
                    title: type.list.replace(/([a-z])([A-Z])/g, '$1 $2'), iconHtml: type.iconHtml, state: 'ready', hideWhenEmpty: true,
                    items: item[type.list].map(function (linked) { return { mapType: type.mapType, id: linked[type.idKey], name: linked.Name, isDeleted: linked.IsDeleted, raw: linked }; })
                };
            });
        }
    };
}]);
