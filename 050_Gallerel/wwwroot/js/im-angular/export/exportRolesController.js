// Export of Roles (/Export/Index?type=Roles): see FactoryExportHelper.
FactoryExportHelper.controller('Roles', 21, 'api/Roles', 'RoleId');
