-- Folders, their projects and packages (split on ProjectId, PackageId).
SELECT f.[folder_id] AS [FolderId], f.[name] AS [Name], f.[description] AS [Description],
  p.[project_id] AS [ProjectId], p.[name] AS [Name], p.[description] AS [Description], p.[object_version_lsn] AS [ProjectVersionLsn],
  k.[package_id] AS [PackageId], k.[name] AS [Name], k.[description] AS [Description], k.[entry_point] AS [EntryPoint]
FROM [SSISDB].[catalog].[folders] f
LEFT JOIN [SSISDB].[catalog].[projects] p ON p.[folder_id] = f.[folder_id]
LEFT JOIN [SSISDB].[catalog].[packages] k ON k.[project_id] = p.[project_id]
ORDER BY f.[folder_id], p.[project_id], k.[package_id]
