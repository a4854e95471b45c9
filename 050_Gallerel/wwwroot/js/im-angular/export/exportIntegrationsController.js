// Export of Integrations (/Export/Index?type=Integrations): see FactoryExportHelper.
FactoryExportHelper.controller('Integrations', 1, 'api/Integrations', 'IntegrationId');
