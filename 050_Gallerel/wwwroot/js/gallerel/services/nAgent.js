// RemoteActionManager: a resource's remote actions (the RemoteActionModal, JSManager "remoteActionManager"): the
// actions its monitoring agent offers for it (api/Resources/{id}/Actions), and one run through the Web API
// (api/Resources/{id}/ExecuteAction, the resource named as the agents' action routes take it), its answer shown in
// the modal through the agent's template. A form of that template with data-action runs that action with the
// form's fields as its data.
gallerelApp.factory('RemoteActionManager', ['$http', '$sce', 'agentTemplateRenderer', function ($http, $sce, agentTemplateRenderer) {
    function target(resource, data) {
        var names = { resourceName: resource.Name, categoryName: resource.Category ? resource.Category.Name : '', applicationName: resource.Application ? resource.Application.Name : '' };
        return {
            query: $.param(names),
            body: JSON.stringify({ ResourceName: names.resourceName, CategoryName: names.categoryName, ApplicationName: names.applicationName, Data: data })
        };
    }

    // jsManager: the modal that shows the answer (the Metrics modal's manager runs its metrics through this one).
    return function (monitorViewId, jsManager) {
        var manager = {
            actions: {},
            loadActions: function (resource) {
                var state = manager.actions[resource.ResourceId] = { ActionsStatus: 0, Actions: [] };
                return $http.get(webClientBaseUrl + 'api/Resources/' + resource.ResourceId + '/Actions', { params: { monitorViewId: monitorViewId } }).then(function (response) {
                    state.Actions = ((response.data.Collection || {}).Items || []).map(function (item) { return item.Data; });
                    state.ActionsStatus = 1;
                }, function () { state.ActionsStatus = 2; });
            },
            // Its own modal: the one whose scope holds this manager (a page may also hold other status modals' copies).
            showModal: function () {
                var name = jsManager || 'remoteActionManager';
                $('.modal[data-manager="' + name + '"]').filter(function () { return angular.element(this).scope()[name] === manager; }).modal('show');
            },
            executeAction: function (resource, action, data, viewId) {
                var call = target(resource, data);
                manager.resource = resource;
                manager.title = action.DisplayName || action.Name;
                manager.html = null;
                manager.message = null;
                manager.loading = true;
                manager.showModal();
                var body = { Name: action.Name, Method: action.Method || 'GET', Query: call.query, Body: action.Method === 'POST' ? call.body : null };
                return $http.post(webClientBaseUrl + 'api/Resources/' + resource.ResourceId + '/ExecuteAction?monitorViewId=' + (viewId || monitorViewId), body).then(function (response) {
                    manager.html = $sce.trustAsHtml(agentTemplateRenderer.render(response.data.Collection));
                }, function (response) {
                    var error = response.data && response.data.Collection && response.data.Collection.Error;
                    manager.message = error && error.Message ? error.Message : 'The action failed (' + response.status + ')';
                }).finally(function () { manager.loading = false; });
            }
        };
        return manager;
    };
}]);

// A form in an action's answer runs the action it names, with its fields (a checked box is true).
$(document).on('submit', '.modal[data-manager] form[data-action]', function (e) {
    e.preventDefault();
    var scope = angular.element(this).scope(), manager = scope.manager, fields = {};
    $(this).find('input, select, textarea').each(function () {
        if (this.name) fields[this.name] = this.type === 'checkbox' ? this.checked : this.value;
    });
    scope.$apply(function () { manager.executeAction(manager.resource, { Name: $(e.target).data('action'), Method: 'POST' }, JSON.stringify(fields)); });
});
