// Export of MessageTypes (/Export/Index?type=MessageTypes): see FactoryExportHelper.
FactoryExportHelper.controller('MessageTypes', 3, 'api/MessageTypes', 'MessageTypeId');
