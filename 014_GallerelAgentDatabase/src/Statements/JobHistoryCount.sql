-- Enables or disables @jobName (@enabled) when the connection uses its own job statement.
EXEC [msdb].[dbo].[sp_update_job] @job_name = @jobName, @enabled = @enabled
