-- Executions of a project matching the filters.
SELECT COUNT(*) FROM [SSISDB].[catalog].[executions] e
WHERE e.[folder_name] = @folder_name AND e.[project_name] = @project_name
  AND (@package_name IS NULL OR e.[package_name] = @package_name) AND (@machine_name IS NULL OR e.[machine_name] = @machine_name)
  AND (@status IS NULL OR e.[status] = @status) AND (@datetime_from IS NULL OR e.[start_time] >= @datetime_from)
  AND (@datetime_to IS NULL OR e.[start_time] <= @datetime_to)
