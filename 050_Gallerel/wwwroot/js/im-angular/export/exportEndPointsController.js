// Export of EndPoints (/Export/Index?type=EndPoints): see FactoryExportHelper.
FactoryExportHelper.controller('EndPoints', 4, 'api/EndPoints', 'EndPointId');
