-- Run on a SQL Server instance of the BizTalk databases: its BizTalk SQL Agent jobs with name,
-- description, enabled, outcome, date, time and duration of the last run, and whether it runs now.
SELECT J.name, J.description, J.enabled,
       CAST(JS.last_run_outcome AS int) AS last_run_outcome, JS.last_run_date, JS.last_run_time, JS.last_run_duration,
       CASE WHEN EXISTS (SELECT 1 FROM msdb.dbo.sysjobactivity AS JA
                         WHERE JA.job_id = J.job_id AND JA.session_id = (SELECT MAX(SS.session_id) FROM msdb.dbo.syssessions AS SS)
                           AND JA.start_execution_date IS NOT NULL AND JA.stop_execution_date IS NULL) THEN 1 ELSE 0 END AS IsRunning
FROM msdb.dbo.sysjobs AS J
OUTER APPLY (SELECT TOP (1) S.last_run_outcome, S.last_run_date, S.last_run_time, S.last_run_duration
             FROM msdb.dbo.sysjobservers AS S WHERE S.job_id = J.job_id
             ORDER BY S.last_run_date DESC, S.last_run_time DESC) AS JS
WHERE J.name LIKE N'%BizTalk%' OR J.name LIKE N'MessageBox[_]%' OR J.name LIKE N'Operations[_]OperateOnInstances%'
   OR J.name LIKE N'PurgeSubscriptionsJob%' OR J.name LIKE N'TrackedMessages[_]Copy%' OR J.name LIKE N'CleanupBTFExpiredEntriesJob%'
   OR J.name LIKE N'DTA Purge and Archive%' OR J.name LIKE N'Rules[_]Database[_]Cleanup%'
ORDER BY J.name
