// ConfigItemTypes (018's Config.Types, the kinds of item a tag is used on, /Admin/Tags): a kind's name, its icon (HTML for
// ng-bind-html) and the page of one item, an Article's by its ArticleDocumentType (Snippet 1, Template 2, Document
// Profile 3). The views read it as ConfigItemTypeHelper (gallerelApp.js).
var ConfigItemTypeHelper = {
    // name, icon, page (under Repository/, or under the admin address given where it starts with Admin)
    types: {
        4: ['Article', 'far fa-newspaper', 'Article'], 7: ['Contract', 'far fa-handshake', 'Contract'], 10: ['Custom Metadata', 'fas fa-tags', 'CustomMetaData'],
        14: ['End Point', 'fas fa-sign-in-alt', 'EndPoint'], 19: ['Integration', 'fas fa-puzzle-piece', 'Integration'], 23: ['Log View', 'fas fa-list', 'Admin/LogView'],
        24: ['Message Type', 'far fa-file', 'MessageType'], 25: ['Monitor View', 'fas fa-desktop', 'Admin/MonitorView'], 28: ['Resource', 'far fa-lightbulb', 'Admin/Resource'],
        33: ['Search Field', 'fas fa-magnifying-glass', 'Admin/SearchField'], 34: ['Service', 'fas fa-gear', 'Service'], 36: ['Monitoring Agent', 'fas fa-user-secret', 'Admin/MonitorAgent'],
        39: ['System', 'fas fa-cube', 'System'], 57: ['BPM', 'fas fa-bars-progress', 'BPM'], 58: ['Domain', 'fas fa-users-between-lines', 'Domain'],
        65: ['Map', 'fas fa-circle-nodes', 'Map'], 66: ['C4 Diagram', 'fas fa-chart-diagram', 'C4DiagramView'], 68: ['C4 Diagram Set', 'fas fa-sitemap', 'C4DiagramSetDetail'],
        69: ['Image', 'far fa-image', 'Images'], 70: ['File', 'far fa-file-lines', 'Files'], 74: ['Log Agent', 'fas fa-archive', 'Admin/LogAgent']
    },
    documentTypes: { 1: 'Snippet', 2: 'Template', 3: 'Document Profile' },
    get: function (itemType) { return ConfigItemTypeHelper.types[itemType] || ['Item', 'far fa-circle', null]; },
    getDisplayName: function (itemType, documentType) {
        return (itemType == 4 && ConfigItemTypeHelper.documentTypes[documentType]) || ConfigItemTypeHelper.get(itemType)[0];
    },
    getIcon: function (itemType, documentType) {
        return '<i class="fa-fw ' + ConfigItemTypeHelper.get(itemType)[1] + '" title="' + ConfigItemTypeHelper.getDisplayName(itemType, documentType) + '"></i>';
    },
    // The item's page: adminUrl the administration's address (/Admin), the repository's beside it; images and files their list.
    getEditUrl: function (itemType, id, adminUrl) {
        var page = ConfigItemTypeHelper.get(itemType)[2];
        if (!page) return '';
        var url = /^Admin\//.test(page) ? adminUrl + page.slice(5) : adminUrl.replace(/Admin\/?$/, 'Repository/') + page;
        return itemType == 69 || itemType == 70 ? url : url + '/' + id;
    }
};
