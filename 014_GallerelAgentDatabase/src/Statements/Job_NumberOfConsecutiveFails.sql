-- Failed runs since the last success of each job id in {0} (a list of ('guid') rows).
SELECT CAST(v.[JobId] AS uniqueidentifier) AS [JobId], COUNT(*) AS [ConsecutiveFails]
FROM (VALUES {0}) v([JobId])
JOIN [msdb].[dbo].[sysjobhistory] h ON h.[job_id] = v.[JobId] AND h.[step_id] = 0 AND h.[run_status] = 0
WHERE h.[instance_id] > ISNULL((SELECT MAX(s.[instance_id]) FROM [msdb].[dbo].[sysjobhistory] s
                                WHERE s.[job_id] = v.[JobId] AND s.[step_id] = 0 AND s.[run_status] = 1), 0)
GROUP BY v.[JobId]
