// Enumerations the page scripts share, with the numbers the Web API sends.

// State of a call to the API (the views compare connection.state with enumState.Loading).
var enumState = { Idle: 0, Loading: 1, Done: 2, Error: 3 };

// MonitorStatusCode: the state of a resource or monitor view.
var StatusCodeHelper = {
    names: { '-1': 'Nothing to monitor', 0: 'OK', 1: 'Warning', 2: 'Error', 3: 'Unavailable', 4: 'Connection error', 5: 'Critical error' },
    icons: { '-1': 'fa-circle-minus text-black-50', 0: 'fa-circle-check text-success', 1: 'fa-triangle-exclamation text-warning', 2: 'fa-circle-xmark text-danger', 3: 'fa-circle-question text-secondary', 4: 'fa-plug-circle-xmark text-dark', 5: 'fa-skull text-danger' },
    getName: function (statusCode) {
        return StatusCodeHelper.names[statusCode] || '';
    },
    // HTML for ng-bind-html: the state's icon with its name as title; options.allowNothingToMonitor shows -1 too.
    getIcon: function (statusCode, title, options) {
        if (statusCode == null || (statusCode == -1 && !(options && options.allowNothingToMonitor))) return '';
        var name = title || StatusCodeHelper.getName(statusCode);
        return '<i class="fas fa-fw ' + StatusCodeHelper.icons[statusCode] + '" title="' + name + '"></i><span class="sr-only">' + name + '</span>';
    }
};

// CustomMetaDataRepositoryTypes (flags, one at a time): a type's name, its plural and its icon (the sidebar's; HTML for
// ng-bind-html), for the custom metadata pages and editor.
var CustomMetaDataRepositoryTypeHelper = {
    types: {
        0x1: ['Integration', 'Integrations', 'fa-puzzle-piece'], 0x2: ['Service', 'Services', 'fa-gear'], 0x4: ['Message Type', 'Message Types', 'fa-file'],
        0x8: ['End Point', 'End Points', 'fa-sign-in-alt'], 0x10: ['System', 'Systems', 'fa-cube'], 0x20: ['Contract', 'Contracts', 'fa-handshake'],
        0x40: ['Resource', 'Resources', 'fa-lightbulb-on'], 0x80: ['Article', 'Articles', 'fa-newspaper'], 0x100: ['BPM', 'BPMs', 'fa-arrow-progress'],
        0x200: ['Domain', 'Domains', 'fa-users-between-lines'], 0x400: ['Map', 'Maps', 'fa-chart-network'], 0x800: ['C4 Diagram', 'C4 Diagrams', 'fa-chart-diagram'],
        0x1000: ['Mapify', 'Mapify', 'fa-chart-network'], 0x2000: ['User', 'Users', 'fa-user'], 0x4000: ['C4 Diagram Set', 'C4 Diagram Sets', 'fa-diagram-nested'],
        0x8000: ['Environment', 'Environments', 'fa-globe']
    },
    getName: function (type) { return (CustomMetaDataRepositoryTypeHelper.types[type] || [''])[0]; },
    getNamePlural: function (type) { return (CustomMetaDataRepositoryTypeHelper.types[type] || ['', ''])[1]; },
    getIcon: function (type) {
        var t = CustomMetaDataRepositoryTypeHelper.types[type];
        return t ? '<i class="far fa-fw ' + t[2] + '" title="' + t[0] + '"></i>' : '';
    }
};

// CustomMetaDataType: the icon of a custom metadata's data type (HTML for ng-bind-html).
var CustomMetaDataHelper = {
    icons: {
        0: 'fa-font', 1: 'fa-align-left', 2: 'fa-link', 3: 'fa-square-caret-down', 4: 'fa-list-check', 5: 'fa-square-check', 6: 'fa-table',
        7: 'fa-paperclip', 8: 'fa-clock', 9: 'fa-calendar', 10: 'fa-file-lines', 11: 'fa-diagram-project', 12: 'fa-hashtag', 14: 'fa-image',
        15: 'fa-file', 16: 'fa-up-right-from-square'
    },
    getIcon: function (dataType) { return '<i class="far fa-fw ' + (CustomMetaDataHelper.icons[dataType] || 'fa-tag') + '"></i>'; }
};
