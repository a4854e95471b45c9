-- History rows of the job @jobName, newest first, page @page of @numberOfItems.
SELECT h.[instance_id], h.[job_id], j.[name] AS [job_name], h.[step_id], h.[step_name], h.[sql_message_id], h.[sql_severity], h.[message],
  h.[run_status], [msdb].[dbo].[agent_datetime](h.[run_date], h.[run_time]) AS [run_date], h.[run_duration], h.[retries_attempted], h.[server]
FROM [msdb].[dbo].[sysjobhistory] h JOIN [msdb].[dbo].[sysjobs] j ON j.[job_id] = h.[job_id]
WHERE j.[name] = @jobName
ORDER BY h.[instance_id] DESC
OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY
