-- Every SQL Server Agent job with its current activity and last outcome (durations in seconds).
SELECT j.[job_id] AS [JobId], j.[name] AS [Name], j.[description] AS [Description], CAST(j.[enabled] AS bit) AS [Enabled],
  a.[start_execution_date] AS [StartExecutionTime], a.[stop_execution_date] AS [StopExecutionTime],
  CAST(CASE WHEN a.[start_execution_date] IS NOT NULL AND a.[stop_execution_date] IS NULL THEN 1 ELSE 0 END AS bit) AS [IsRunning],
  CASE WHEN a.[start_execution_date] IS NOT NULL AND a.[stop_execution_date] IS NULL THEN DATEDIFF(SECOND, a.[start_execution_date], GETDATE()) END AS [CurrentRunDuration],
  h.[run_status] AS [LastRunStatus], [msdb].[dbo].[agent_datetime](h.[run_date], h.[run_time]) AS [LastRunTime],
  (h.[run_duration] / 10000 * 3600 + h.[run_duration] / 100 % 100 * 60 + h.[run_duration] % 100) AS [LastRunDuration]
FROM [msdb].[dbo].[sysjobs] j
OUTER APPLY (SELECT TOP (1) x.[start_execution_date], x.[stop_execution_date] FROM [msdb].[dbo].[sysjobactivity] x
             WHERE x.[job_id] = j.[job_id] AND x.[session_id] = (SELECT MAX(s.[session_id]) FROM [msdb].[dbo].[syssessions] s)) a
OUTER APPLY (SELECT TOP (1) y.[run_status], y.[run_date], y.[run_time], y.[run_duration] FROM [msdb].[dbo].[sysjobhistory] y
             WHERE y.[job_id] = j.[job_id] AND y.[step_id] = 0 ORDER BY y.[instance_id] DESC) h
