// Export of LogViews (/Export/Index?type=LogViews): see FactoryExportHelper.
FactoryExportHelper.controller('LogViews', 30, 'api/LogViews', 'LogViewId');
