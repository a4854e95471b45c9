-- Last full backup of @databaseName.
SELECT TOP (1) s.[database_name] AS [Name], s.[backup_finish_date] AS [LastBackupDateTime], CAST(s.[time_zone] AS smallint) AS [TimeZone]
FROM [msdb].[dbo].[backupset] s
WHERE s.[database_name] = @databaseName AND s.[type] = 'D'
ORDER BY s.[backup_finish_date] DESC
