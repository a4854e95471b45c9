// Export of Contracts (/Export/Index?type=Contracts): see FactoryExportHelper.
FactoryExportHelper.controller('Contracts', 7, 'api/Contracts', 'ContractId');
