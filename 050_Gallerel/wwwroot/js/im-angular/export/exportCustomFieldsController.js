// Export of CustomFields (/Export/Index?type=CustomFields): see FactoryExportHelper.
FactoryExportHelper.controller('CustomFields', 6, 'api/CustomFields', 'CustomFieldId');
