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
