-- Runs of @jobId, newest first, page @page of @numberOfItems; each run (GroupNumber) with its outcome (step 0) and steps.
WITH runs AS (
  SELECT o.[instance_id], ROW_NUMBER() OVER (ORDER BY o.[instance_id] DESC) AS [GroupNumber],
    ISNULL(LAG(o.[instance_id]) OVER (ORDER BY o.[instance_id]), 0) AS [previous_id]
  FROM [msdb].[dbo].[sysjobhistory] o WHERE o.[job_id] = @jobId AND o.[step_id] = 0)
SELECT r.[GroupNumber], h.[step_id] AS [StepNumber], h.[step_name] AS [StepName], h.[run_status] AS [RunStatus],
  h.[run_duration] AS [RunDuration], h.[run_date] AS [RunDate], h.[run_time] AS [RunTime], h.[message] AS [Message], h.[server] AS [Server]
FROM runs r
JOIN [msdb].[dbo].[sysjobhistory] h ON h.[job_id] = @jobId AND h.[instance_id] > r.[previous_id] AND h.[instance_id] <= r.[instance_id]
WHERE r.[GroupNumber] > (@page - 1) * @numberOfItems AND r.[GroupNumber] <= @page * @numberOfItems
ORDER BY r.[GroupNumber], h.[step_id]
