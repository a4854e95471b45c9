// Export of Services (/Export/Index?type=Services): see FactoryExportHelper.
FactoryExportHelper.controller('Services', 2, 'api/Services', 'ServiceId');
