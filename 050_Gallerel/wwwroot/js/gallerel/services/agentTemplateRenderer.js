// agentTemplateRenderer: an agent's answer to one of its actions (Collection+JSON as the Web API passes it on) as HTML:
// the Mustache template the agent sent with it (Template.data) over its items, as the agents' templates read them
// ({{#items}}{{data.Name}}{{/items}}). Mustache escapes the values; the template is the agent's own.
gallerelApp.factory('agentTemplateRenderer', function () {
    return {
        render: function (collection) {
            collection = collection || {};
            var template = ((collection.Template && collection.Template.data) || []).join('');
            var view = {
                items: (collection.Items || []).map(function (item) { return { data: item.Data, href: item.Href }; }),
                pagination: collection.Pagination, error: collection.Error
            };
            return template ? Mustache.render(template, view) : '';
        }
    };
});
