// Export of Articles (/Export/Index?type=Articles): see FactoryExportHelper.
FactoryExportHelper.controller('Articles', 9, 'api/Articles', 'ArticleId');
