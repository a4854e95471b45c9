-- Server properties for the instance details view.
SELECT CAST(SERVERPROPERTY('ServerName') AS nvarchar(256)) AS [ServerName], CAST(SERVERPROPERTY('Edition') AS nvarchar(256)) AS [Edition],
  CAST(SERVERPROPERTY('Collation') AS nvarchar(256)) AS [Collation], CAST(SERVERPROPERTY('IsClustered') AS int) AS [IsClustered],
  CAST(ISNULL(SERVERPROPERTY('IsHadrEnabled'), 0) AS int) AS [IsHadrEnabled], CAST(ISNULL(SERVERPROPERTY('IsXTPSupported'), 0) AS int) AS [IsXTPSupported],
  CAST(SERVERPROPERTY('ProductLevel') AS nvarchar(128)) AS [ProductLevel], CAST(ISNULL(SERVERPROPERTY('FilestreamShareName'), '') AS nvarchar(256)) AS [FilestreamShareName]
