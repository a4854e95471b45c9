// The Gallerel client application: the AngularJS module that every page script registers on. The layout's
// ng-app starts it once the bundles have loaded; the repository and administration bundles may add the modules
// they need to gallerelApp.requires before that.
var gallerelApp = angular.module('gallerelApp', ['ngSanitize', 'ngTable', 'valrito']);

gallerelApp.config(['$httpProvider', '$qProvider', function ($httpProvider, $qProvider) {
    // The API routes see a script's call, and a failed call is shown on the page rather than thrown.
    $httpProvider.defaults.headers.common['X-Requested-With'] = 'XMLHttpRequest';
    $qProvider.errorOnUnhandledRejections(false);
}]);

// What every view reads from its scope: the common helpers, the status and custom metadata helpers, the call states
// and the log's date formats.
gallerelApp.run(['$rootScope', '$templateCache', 'nCommon', function ($rootScope, $templateCache, nCommon) {
    $rootScope.nCommon = nCommon;
    $rootScope.StatusCodeHelper = $rootScope.statusCodeHelper = StatusCodeHelper;
    // the enumerations' names and icons (integrationManagerEnums.js, helpers/).
    $rootScope.directionHelper = DirectionHelper;
    $rootScope.ConfigItemTypeHelper = ConfigItemTypeHelper;
    $rootScope.eventDirectionHelper = EventDirectionHelper;
    $rootScope.processingStateHelper = ProcessingStateHelper;
    $rootScope.stylesheetTemplateTypeHelper = StylesheetTemplateTypeHelper;
    $rootScope.UserNotificationIconHelper = UserNotificationIconHelper;
    $rootScope.displayFieldTypeHelper = DisplayFieldTypeHelper;
    $rootScope.CustomMetaDataRepositoryTypeHelper = CustomMetaDataRepositoryTypeHelper;
    $rootScope.CustomMetaDataHelper = CustomMetaDataHelper;
    // IconHelper.getIcon: an icon of those classes (HTML for ng-bind-html).
    $rootScope.IconHelper = { getIcon: function (classes) { return '<i class="' + classes + '"></i>'; } };
    $rootScope.enumState = enumState;
    // A DateTimeOffset from the Web API in local time (nCommon's), with its own UTC offset, in UTC; an event date is
    // 'No Events' where none was counted.
    $rootScope.logDateTimeFormat = nCommon.fromOffsetToLocalFormatted;
    $rootScope.logDateTimeFormatWithUtcOffset = function (value) { return value ? moment.parseZone(value).format('YYYY-MM-DD HH:mm:ss Z') : ''; };
    $rootScope.logDateTimeFormatUtc = function (value) { return value ? moment.utc(value).format('YYYY-MM-DD HH:mm:ss') : ''; };
    $rootScope.formatEventDate = function (value, count) { return count ? nCommon.fromOffsetToLocalFormatted(value) : 'No Events'; };
    // The tables name their pager "custom-ng-table/pager.html": ng-table's own.
    $templateCache.put('custom-ng-table/pager.html', $templateCache.get('ng-table/pager.html'));
    // and the cards' tables "custom-ng-table/pager-card.html": the same.
    $templateCache.put('custom-ng-table/pager-card.html', $templateCache.get('ng-table/pager.html'));
    // The permission tables' column headers (the user and role pages, the role modal): 'permissions-table/col-X.html'.
    angular.forEach({
        'log-views-access': ['Access', 'May open the Log'], 'monitor-views-access': ['Access', 'May open the Monitor Views'],
        'repository-access': ['Access', 'May see the items'], 'repository-create': ['Create', 'May add items'], 'repository-modify': ['Modify', 'May change and delete items'],
        'log-view-access': ['Access', 'May search the Log View'], 'log-view-context': ['Context', 'May see the events\' context values'],
        'log-view-body': ['Body', 'May see the messages\' bodies'], 'log-view-transformed': ['Transformed', 'May see the bodies through their stylesheets'],
        'log-resend': ['Resend', 'May resend messages'], 'log-repair': ['Repair', 'May repair and resend messages'],
        'monitor-view-access': ['Access', 'May open the Monitor View'], 'monitor-execute-action': ['Actions', 'May run the resources\' remote actions'],
        'monitor-view-metrics': ['Metrics', 'May see the resources\' metrics'], 'monitor-view-history': ['History', 'May see the resources\' history'],
        'monitor-view-repository': ['Repository', 'May see the resources\' repository items'], 'monitor-view-articles': ['Articles', 'May see the resources\' articles']
    }, function (header, column) {
        $templateCache.put('permissions-table/col-' + column + '.html', '<span title="' + header[1] + '">' + header[0] + '</span>');
    });
}]);

// The pickers' choices: the item's text, HTML-escaped, with what was searched for marked.
gallerelApp.filter('highlightHtmlSafe', function () {
    return function (text, search) {
        var html = $('<div>').text(text == null ? '' : String(text)).html();
        if (!search) return html;
        var escaped = $('<div>').text(search).html().replace(/[.*+?^${}()|[\]\\]/g, '\\$&');
        return html.replace(new RegExp(escaped, 'gi'), '<span class="ui-select-highlight">$&</span>');
    };
});

// A size with its unit: value | formatUnit:{unit:'B', numberOfDecimals:1} gives 512 B, 1.5 kB, 2.0 MB (steps of 1024).
gallerelApp.filter('formatUnit', function () {
    return function (value, options) {
        if (value == null || value === '' || isNaN(value)) return '';
        options = options || {};
        var prefixes = ['', 'k', 'M', 'G', 'T', 'P'], size = Math.abs(+value), step = 0;
        while (size >= 1024 && step < prefixes.length - 1) { size /= 1024; step++; }
        return (value < 0 ? '-' : '') + (step ? size.toFixed(options.numberOfDecimals || 0) : size) + ' ' + prefixes[step] + (options.unit || '');
    };
});
