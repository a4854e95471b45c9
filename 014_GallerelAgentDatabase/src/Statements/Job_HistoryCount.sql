-- Number of runs of @jobId.
SELECT COUNT(*) FROM [msdb].[dbo].[sysjobhistory] WHERE [job_id] = @jobId AND [step_id] = 0
