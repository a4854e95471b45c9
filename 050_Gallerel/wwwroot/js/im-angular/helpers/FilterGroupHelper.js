// FilterGroupHelper: the filter clauses of a search (Parts/FilterGroupsTablePart, whose FilterGroupHelper and JSManager
// name the helper and its manager on the scope): manager.filters holds the clauses, each a Field (a display field of
// the page's field director, { values, load($select) }), an operator of the field's MathematicalOperators, a Value and
// the And/Or that joins it to the clause before. A bracket holds the clauses from its first to its last (one level: its
// And/Or is that of its first clause). toFilterGroups() gives the clauses in use as the Web API's FilterGroups (a group
// a bracket or a clause outside one), load() takes such groups back.
function FilterGroupHelper(manager, fieldDirector) {
    this.manager = manager;
    this.selectDirectorField = fieldDirector;
    this.groups = [[]];
    this.groupDepth = 0;
    this.lastGroup = 0;
}

FilterGroupHelper.AND = { LogicalOperatorId: 1, DisplayName: 'AND' };
FilterGroupHelper.OR = { LogicalOperatorId: 2, DisplayName: 'OR' };

FilterGroupHelper.prototype = {
    // What the table shows: groups[0] the clauses and brackets outside any bracket, groupDepth 1 while a bracket is there.
    refresh: function () {
        var filters = this.manager.filters;
        this.groups = [filters.filter(function (f, i) { return !f._group || i === 0 || filters[i - 1]._group !== f._group; })];
        this.groupDepth = filters.some(function (f) { return f._group; }) ? 1 : 0;
        this.lastGroup = Math.max.apply(null, [this.lastGroup].concat(filters.map(function (f) { return f._group || 0; })));
    },
    // A new clause (at the end, or before clause index, in its bracket), or a copy of clause index placed before it.
    insert: function (index, copy) {
        var filters = this.manager.filters, at = index == null ? filters.length : index;
        var clause = copy ? angular.copy(filters[index])
            : { Field: null, MathematicalOperators: [], MathematicalOperator: null, Value: '', LogicalOperator: FilterGroupHelper.AND, _group: index == null ? 0 : filters[index]._group };
        filters.splice(at, 0, clause);
        this.refresh();
        return clause;
    },
    remove: function (index) { this.manager.filters.splice(index, 1); this.refresh(); },
    // A new bracket at the end, with a new clause in it.
    addGroup: function () { var clause = this.insert(); clause._group = ++this.lastGroup; this.refresh(); return clause; },
    // The bracket that starts at clause filterKey goes; its clauses stay.
    removeGroup: function (layer, filterKey) {
        var group = this.manager.filters[filterKey]._group;
        this.manager.filters.forEach(function (f) { if (f._group === group) f._group = 0; });
        this.refresh();
    },
    filteredLayers: function () { return this.groupDepth ? [0] : []; },
    hasGroupContainer: function (layer, filterKey) {
        var filters = this.manager.filters, clause = filters[filterKey];
        return !!(clause && clause._group) && (filterKey === 0 || filters[filterKey - 1]._group !== clause._group);
    },
    getGroupOperator: function (layer, filterKey) { return this.manager.filters[filterKey].LogicalOperator.DisplayName; },
    toggleGroupOperator: function (layer, filterKey) { this.toggleLogicalOperator(this.manager.filters[filterKey]); },
    toggleLogicalOperator: function (filter) {
        filter.LogicalOperator = filter.LogicalOperator.LogicalOperatorId === 1 ? FilterGroupHelper.OR : FilterGroupHelper.AND;
    },
    rowColorStyle: function () { return null; },
    isInactive: function (filter) {
        return !filter.Field || !filter.MathematicalOperator || (!this.noValueRequired(filter) && (filter.Value == null || filter.Value === ''));
    },
    noValueRequired: function (filter) { return !!filter.MathematicalOperator && /NULL/i.test(filter.MathematicalOperator.Operator || ''); },
    getFieldDisplayName: function (field) { return field ? (field.MapifyField && field.MapifyField.DisplayName) || field.Name : ''; },
    // A field chosen: its operators, the first of them picked.
    onFieldChanged: function (filter) {
        filter.MathematicalOperators = ((filter.Field && filter.Field.MapifyField) || {}).MathematicalOperators || [];
        filter.MathematicalOperator = filter.MathematicalOperators.filter(function (o) { return !o.IsPostGroup; })[0] || null;
    },
    onOperatorChanged: function () { },
    onValueChanged: function () { },
    onOpenClose: function () { },
    toggleDropdown: function () { },
    showDatePicker: function () { return false; },
    loadDatePicker: function () { },
    // A clause on the field named name (its MapifyField's Name) with the operator whose Operator is operator.
    add: function (name, operator, value, logicalOperator) {
        var field = this.selectDirectorField.values.filter(function (f) { return f.MapifyField && f.MapifyField.Name === name; })[0];
        if (!field) return null;
        var clause = this.insert();
        clause.Field = field;
        this.onFieldChanged(clause);
        clause.MathematicalOperator = clause.MathematicalOperators.filter(function (o) { return o.Operator.trim().toUpperCase() === operator; })[0] || null;
        clause.Value = value;
        clause.LogicalOperator = logicalOperator || FilterGroupHelper.AND;
        return clause;
    },
    validQuery: function () { var self = this; return this.manager.filters.some(function (f) { return !self.isInactive(f); }); },
    // The clauses in use as text (HTML for ng-bind-html).
    displayQuery: function () {
        var self = this, filters = this.manager.filters, text = '';
        filters.forEach(function (f, i) {
            if (self.isInactive(f)) return;
            if (text) text += ' ' + f.LogicalOperator.DisplayName + ' ';
            if (self.hasGroupContainer(0, i)) text += '(';
            text += self.getFieldDisplayName(f.Field) + ' ' + f.MathematicalOperator.DisplayName + (self.noValueRequired(f) ? '' : ' ' + f.Value);
            if (f._group && (i === filters.length - 1 || filters[i + 1]._group !== f._group)) text += ')';
        });
        return $('<div>').text(text).html();
    },
    toFilterGroups: function () {
        var self = this, groups = [];
        this.manager.filters.forEach(function (f, i) {
            if (self.isInactive(f)) return;
            var last = groups[groups.length - 1];
            if (!f._group || !last || last._group !== f._group) groups.push(last = { _group: f._group, LogicalOperatorId: f.LogicalOperator.LogicalOperatorId, DisplayOrder: groups.length, Filters: [], FilterGroups: [] });
            last.Filters.push({ FilterType: 20, MapifyFieldId: f.Field.MapifyField.MapifyFieldId, MathematicalOperatorId: f.MathematicalOperator.MathematicalOperatorId,
                LogicalOperatorId: f.LogicalOperator.LogicalOperatorId, Value: f.Value, DisplayOrder: last.Filters.length });
        });
        groups.forEach(function (g) { delete g._group; });
        return groups;
    },
    load: function (filterGroups) {
        var self = this, fields = this.selectDirectorField.values;
        this.manager.filters.length = 0;
        (filterGroups || []).forEach(function (group) {
            var bracket = group.Filters.length > 1 ? ++self.lastGroup : 0;
            group.Filters.forEach(function (filter, i) {
                var clause = self.insert();
                clause.Field = fields.filter(function (f) { return f.MapifyField && f.MapifyField.MapifyFieldId === filter.MapifyFieldId; })[0] || null;
                self.onFieldChanged(clause);
                clause.MathematicalOperator = clause.MathematicalOperators.filter(function (o) { return o.MathematicalOperatorId === filter.MathematicalOperatorId; })[0] || null;
                clause.Value = filter.Value;
                clause.LogicalOperator = (i ? filter.LogicalOperatorId : group.LogicalOperatorId) === 2 ? FilterGroupHelper.OR : FilterGroupHelper.AND;
                clause._group = bracket;
            });
        });
        this.refresh();
    }
};

// The clause table's operator picker: the items whose every named property holds the given text.
gallerelApp.filter('propsFilter', function () {
    return function (items, props) {
        return (items || []).filter(function (item) {
            return Object.keys(props).every(function (prop) {
                return String(item[prop] == null ? false : item[prop]).toLowerCase().indexOf(String(props[prop] == null ? '' : props[prop]).toLowerCase()) >= 0;
            });
        });
    };
});
