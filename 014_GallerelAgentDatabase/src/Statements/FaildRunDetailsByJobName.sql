-- Failed steps of the last run of every job whose last run failed.
SELECT j.[name] AS [JobName], j.[job_id] AS [JobId], h.[step_name] AS [StepName], h.[step_id] AS [StepId], h.[message] AS [Message],
  [msdb].[dbo].[agent_datetime](h.[run_date], h.[run_time]) AS [RunDateTime], h.[run_status] AS [RunStatus]
FROM [msdb].[dbo].[sysjobs] j
JOIN [msdb].[dbo].[sysjobhistory] h ON h.[job_id] = j.[job_id] AND h.[step_id] > 0 AND h.[run_status] = 0
WHERE h.[instance_id] > ISNULL((SELECT MAX(o.[instance_id]) FROM [msdb].[dbo].[sysjobhistory] o
                                WHERE o.[job_id] = j.[job_id] AND o.[step_id] = 0 AND o.[run_status] <> 0), 0)
