// EntityViewFields: what Full Details shows of an item beside its name, description and web site: the items it names
// one of (a service's System, a contract's Service, System and Transport Contract, an end point's Message Type), which
// open in the modal, its component type and its address.
gallerelApp.factory('EntityViewFields', ['EntityViewRegistry', function (EntityViewRegistry) {
    var refs = [['System', 'System', 'System'], ['Service', 'Service', 'Service'], ['TransportContract', 'TransportContract', 'Transport Contract'], ['DefaultMessageType', 'MessageType', 'Message Type']];
    return {
        info: function (item) {
            var fields = [];
            refs.forEach(function (ref) {
                var value = item[ref[0]], type = EntityViewRegistry.get(MapTypeEnum[ref[1]]);
                if (value) fields.push({ label: ref[2], kind: 'entityRef', text: value.Name, ref: { mapType: type.mapType, id: value[type.idKey], name: value.Name, isDeleted: value.IsDeleted, iconHtml: type.iconHtml } });
            });
            if (item.ComponentTypeName) fields.push({ label: 'Component Type', kind: 'componentType', text: item.ComponentTypeName });
            if (item.URI) fields.push({ label: 'URI', kind: 'code', text: item.URI });
            return fields;
        }
    };
}]);
