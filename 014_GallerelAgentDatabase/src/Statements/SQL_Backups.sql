-- Last full backup of every database except tempdb (backupset.time_zone counts 15-minute steps).
SELECT d.[name] AS [Name], d.[create_date] AS [Created], b.[backup_finish_date] AS [LastBackupDateTime], CAST(b.[time_zone] AS smallint) AS [TimeZone]
FROM [sys].[databases] d
OUTER APPLY (SELECT TOP (1) s.[backup_finish_date], s.[time_zone] FROM [msdb].[dbo].[backupset] s
             WHERE s.[database_name] = d.[name] AND s.[type] = 'D' ORDER BY s.[backup_finish_date] DESC) b
WHERE d.[name] <> 'tempdb'
