-- @databaseName with its files (split on FileId).
SELECT d.[name] AS [Name], d.[database_id] AS [DatabaseId], d.[collation_name] AS [Collation], d.[compatibility_level] AS [CompatibilityLevel],
  d.[recovery_model] AS [RecoveryModel], d.[state] AS [State], d.[is_auto_shrink_on] AS [IsAutoShrinkOn],
  f.[file_id] AS [FileId], f.[type] AS [Type], f.[state] AS [State], f.[size] AS [SizeInPages], f.[max_size] AS [MaxSizeInPages],
  f.[growth] AS [Growth], f.[is_percent_growth] AS [IsPercentGrowth]
FROM [sys].[databases] d
LEFT JOIN [sys].[master_files] f ON f.[database_id] = d.[database_id]
WHERE d.[name] = @databaseName
ORDER BY f.[file_id]
