-- Executions of a project matching the filters, newest first, page @page of @numberOfItems.
SELECT e.[execution_id], e.[status], e.[folder_name], e.[project_name], e.[package_name], CAST(e.[start_time] AS datetime2) AS [start_time],
  CAST(e.[end_time] AS datetime2) AS [end_time], e.[machine_name],
  CAST((SELECT COUNT(*) FROM [SSISDB].[catalog].[executable_statistics] s WHERE s.[execution_id] = e.[execution_id]) AS int) AS [executed_count]
FROM [SSISDB].[catalog].[executions] e
WHERE e.[folder_name] = @folder_name AND e.[project_name] = @project_name
  AND (@package_name IS NULL OR e.[package_name] = @package_name) AND (@machine_name IS NULL OR e.[machine_name] = @machine_name)
  AND (@status IS NULL OR e.[status] = @status) AND (@datetime_from IS NULL OR e.[start_time] >= @datetime_from)
  AND (@datetime_to IS NULL OR e.[start_time] <= @datetime_to)
ORDER BY e.[execution_id] DESC
OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY
