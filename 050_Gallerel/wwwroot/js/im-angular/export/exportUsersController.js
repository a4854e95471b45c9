// Export of Users (/Export/Index?type=Users): see FactoryExportHelper.
FactoryExportHelper.controller('Users', 20, 'api/Users', 'UserId');
