-- Steps of @jobId.
SELECT s.[step_id] AS [Number], s.[on_success_action] AS [OnSuccessAction], s.[on_success_step_id] AS [OnSuccessGoToNumber],
  s.[on_fail_action] AS [OnFailureAction], s.[on_fail_step_id] AS [OnFailureGoToNumber], s.[retry_attempts] AS [RetryAttempts],
  s.[retry_interval] AS [RetryInterval], s.[step_name] AS [Name], s.[subsystem] AS [Type],
  CASE WHEN s.[last_run_date] > 0 THEN s.[last_run_outcome] END AS [LastRunStatus], s.[last_run_date] AS [LastRunDate], s.[last_run_time] AS [LastRunTime]
FROM [msdb].[dbo].[sysjobsteps] s
WHERE s.[job_id] = @jobId
ORDER BY s.[step_id]
