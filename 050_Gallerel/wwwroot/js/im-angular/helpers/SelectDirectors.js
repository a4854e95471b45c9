// A list's filters by one kind of item (Parts/Filters/<Kind>, drawn by Parts/Filters/_SelectDirector, ui-select's picker
// on every page): each names its choices on the scope, selectDirector<Kinds> ({ values: [{ Value, Name }], load(): an
// enumeration's, or the items of a Web API route, loaded once as the picker first opens), and keeps the one chosen in
// the list's filters under the kind's name (filters.system ...), whose watch reloads the list.
// selectDirectors.query(filters) gives the list's query those choices, by the parameters of 069's list routes.
if (gallerelApp.requires.indexOf('ui.select') < 0) gallerelApp.requires.push('ui.select');
gallerelApp.factory('selectDirectors', ['webApiService', 'nPermissions', function (webApiService, nPermissions) {
    function fixed(names) {
        return { values: Object.keys(names).map(function (value) { return { Value: +value, Name: [].concat(names[value])[0] }; }), load: angular.noop };
    }
    function route(path, idName) {
        var director = { values: [], load: function () {
            if (director.loading) return;
            director.loading = webApiService.get(path, { numberOfItems: 1000, page: 1 }).then(function (result) {
                director.values = result.items.map(function (item) { return { Value: item[idName], Name: item.Name }; });
            });
        } };
        return director;
    }
    var params = { system: 'systemId', service: 'serviceId', integration: 'integrationId', componentType: 'componentTypeId', direction: 'direction',
        statusCode: 'statusCode', endPointType: 'type', logAgent: 'logAgent', monitorAgent: 'monitorAgentIds', logAgentValueId: 'logAgentValueId',
        customFieldType: 'customFieldTypeId', monitorView: 'monitorViewId', searchFieldDataType: 'searchFieldDataTypeId', customMetaDataType: 'dataType',
        repositoryType: 'repositoryTypes', category: 'categoryId', application: 'applicationId' };
    return {
        directors: {
            // A stylesheet's template type (Parts/Select2/StylesheetTemplateType); a permit's choices (Parts/Select2/Permit,
            // nPermissions' permits): a main permit's (Log's, Monitor's, a view's) Allow or Deny, the others' also Not set.
            selectDirectorStylesheetTemplateTypes: fixed([0, 1].map(StylesheetTemplateTypeHelper.getName)),
            selectDirectorMainPermits: { values: [{ Permitted: true }, { Permitted: false }].map(nPermissions.permit), load: angular.noop },
            selectDirectorPermits: { values: [{ Permitted: true }, { Permitted: false }, null].map(nPermissions.permit), load: angular.noop },
            selectDirectorSystems: route('api/Systems', 'SystemId'), selectDirectorServices: route('api/Services', 'ServiceId'),
            selectDirectorIntegrations: route('api/Integrations', 'IntegrationId'), selectDirectorComponentTypes: route('api/C4ComponentTypes', 'C4ComponentTypeId'),
            selectDirectorEndPointTypes: route('api/EndPoints/EndPointTypes', 'EndPointTypeId'), selectDirectorLogAgents: route('api/LogAgents', 'LogAgentId'),
            selectDirectorMonitorAgents: route('api/MonitorAgents', 'MonitorAgentId'),
            selectDirectorDirections: fixed(DirectionHelper.directions), selectDirectorStatusCodes: fixed(StatusCodeHelper.names),
            selectDirectorCustomFieldTypes: route('api/CustomFieldTypes', 'CustomFieldTypeId'), selectDirectorMonitorViews: route('api/MonitorViews', 'MonitorViewId'),
            selectDirectorSearchFieldDataTypes: route('api/SearchFieldDataTypes', 'SearchFieldDataTypeId'),
            selectDirectorCategories: route('api/Categories', 'CategoryId'), selectDirectorApplications: route('api/Applications', 'ApplicationId'),
            selectDirectorCustomMetaDataTypes: fixed({ 0: 'Text Field', 1: 'Text Area', 2: 'Link', 3: 'Select', 4: 'Multi Select', 5: 'Check Box', 6: 'Table', 7: 'Attachment',
                8: 'Date Time', 9: 'Date', 10: 'Markdown', 11: 'Mermaid Diagram', 12: 'Number', 14: 'Image', 15: 'Shared File', 16: 'Item Link' }),
            selectDirectorCustomMetaDataRepositoryTypes: fixed(CustomMetaDataRepositoryTypeHelper.types), selectDirectorDisplayFieldTypes: fixed(DisplayFieldTypeHelper.names)
        },
        query: function (filters) {
            var query = {};
            angular.forEach(params, function (param, key) { if (filters[key] != null && filters[key] !== '') query[param] = filters[key]; });
            return query;
        }
    };
}]);

gallerelApp.run(['$rootScope', 'selectDirectors', function ($rootScope, selectDirectors) { angular.extend($rootScope, selectDirectors.directors); }]);
