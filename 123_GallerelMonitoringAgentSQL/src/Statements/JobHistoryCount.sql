-- Number of history rows (run outcomes and steps) of the job @jobName.
SELECT COUNT(*) FROM [msdb].[dbo].[sysjobhistory] h JOIN [msdb].[dbo].[sysjobs] j ON j.[job_id] = h.[job_id] WHERE j.[name] = @jobName
