-- Failed (4) or unexpectedly ended (6) executions of the last seven days.
SELECT e.[execution_id] AS [ExecutionId], e.[package_name] AS [PackageName], CAST(e.[object_type] AS int) AS [ObjectType], e.[object_id] AS [ObjectId],
  e.[created_time] AS [CreatedTime], e.[start_time] AS [StartTime], e.[end_time] AS [EndTime], e.[status] AS [Status], e.[project_lsn] AS [ProjectVersionLsn]
FROM [SSISDB].[catalog].[executions] e
WHERE e.[status] IN (4, 6) AND e.[created_time] >= DATEADD(DAY, -7, SYSDATETIMEOFFSET())
