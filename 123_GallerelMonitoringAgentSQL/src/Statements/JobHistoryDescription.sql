-- Description of the job @jobName.
SELECT [description] FROM [msdb].[dbo].[sysjobs] WHERE [name] = @jobName
