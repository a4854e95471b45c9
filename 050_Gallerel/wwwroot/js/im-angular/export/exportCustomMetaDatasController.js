// Export of CustomMetaDatas (/Export/Index?type=CustomMetaDatas): see FactoryExportHelper.
FactoryExportHelper.controller('CustomMetaDatas', 8, 'api/CustomMetaDatas', 'CustomMetaDataId');
