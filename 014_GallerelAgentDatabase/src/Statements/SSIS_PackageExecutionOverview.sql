-- Executables run by @operation_id, in run order, page @page of @numberOfItems.
SELECT s.[execution_id], s.[executable_id], x.[package_name], s.[execution_path], x.[executable_name],
  CAST(s.[execution_duration] AS int) AS [execution_duration], CAST(s.[execution_result] AS smallint) AS [execution_result], s.[start_time]
FROM [SSISDB].[catalog].[executable_statistics] s
JOIN [SSISDB].[catalog].[executables] x ON x.[executable_id] = s.[executable_id] AND x.[execution_id] = s.[execution_id]
WHERE s.[execution_id] = @operation_id
ORDER BY s.[start_time]
OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY
