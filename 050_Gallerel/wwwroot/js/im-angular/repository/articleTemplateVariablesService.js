// articleTemplateVariablesService: a Template's {{ variables }} left in a new document's text (names(text)) and filled
// in with the values typed for them (apply(text, values)), for the editors' Create From Template and Apply Variables.
gallerelApp.factory('articleTemplateVariablesService', [function () {
    var variable = /\{\{\s*([\w.]+)\s*\}\}/g;
    return {
        names: function (text) {
            var names = [];
            (text || '').replace(variable, function (all, name) { if (names.indexOf(name) < 0) names.push(name); });
            return names;
        },
        apply: function (text, values) {
            return (text || '').replace(variable, function (all, name) { return values[name] ? values[name] : all; });
        }
    };
}]);
