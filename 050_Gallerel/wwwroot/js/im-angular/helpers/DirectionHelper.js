// Direction (018's Config.Direction, a service's or end point's direction): its name and icon, getIcon the icon (HTML for
// ng-bind-html) titled with the name, getSpanIcon the same in a span. The views read it as directionHelper (gallerelApp.js).
var DirectionHelper = {
    directions: {
        '-2': ['None', 'fa-ban'], '-1': ['Unknown', 'fa-question'], 0: ['Receive', 'fa-arrow-right-to-bracket'], 1: ['Send', 'fa-arrow-right-from-bracket'],
        2: ['Receive First', 'fa-arrow-right-to-bracket'], 3: ['Send Last', 'fa-arrow-right-from-bracket'], 4: ['Receive Last', 'fa-arrow-right-to-bracket'],
        5: ['Send First', 'fa-arrow-right-from-bracket'], 6: ['All', 'fa-arrows-left-right'], 10: ['Two Way Receive', 'fa-arrow-right-arrow-left'],
        11: ['Two Way Send', 'fa-arrow-right-arrow-left'], 12: ['Receive = Receive Raised', 'fa-arrow-right-to-bracket'],
        13: ['Send = Send Raised', 'fa-arrow-right-from-bracket'], 14: ['Receive System', 'fa-arrow-right-to-bracket'],
        15: ['Send System', 'fa-arrow-right-from-bracket'], 16: ['Bi-Directional', 'fa-arrows-left-right']
    },
    get: function (value) { return DirectionHelper.directions[value] || DirectionHelper.directions[-1]; },
    getName: function (value) { return DirectionHelper.get(value)[0]; },
    getIcon: function (value) { var d = DirectionHelper.get(value); return '<i class="fas fa-fw ' + d[1] + '" title="' + d[0] + '"></i>'; },
    getSpanIcon: function (value) { return '<span title="' + DirectionHelper.getName(value) + '">' + DirectionHelper.getIcon(value) + '</span>'; }
};
