// Export of Systems (/Export/Index?type=Systems): see FactoryExportHelper.
FactoryExportHelper.controller('Systems', 5, 'api/Systems', 'SystemId');
