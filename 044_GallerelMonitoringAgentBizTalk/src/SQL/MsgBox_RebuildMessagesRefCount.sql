-- Run on a MessageBox database, with the host instances and the BizTalk SQL Agent jobs stopped:
-- gives every spooled message that has no reference count, or a negative one, the number of
-- references it has in the host queues, the instance state and the tracking references. A message
-- that nothing references goes to the zero-sum table, from which the cleanup job removes it.
SET NOCOUNT ON;
CREATE TABLE #Refs (uidMessageID uniqueidentifier NOT NULL, nCount int NOT NULL);

DECLARE @host nvarchar(256), @table sysname, @sql nvarchar(max);
DECLARE hosts CURSOR LOCAL FAST_FORWARD FOR SELECT nvcApplicationName FROM dbo.Applications;
OPEN hosts;
FETCH NEXT FROM hosts INTO @host;
WHILE @@FETCH_STATUS = 0
BEGIN
    DECLARE tables CURSOR LOCAL FAST_FORWARD FOR
        SELECT @host + N'Q' UNION ALL SELECT @host + N'Q_Suspended' UNION ALL SELECT N'InstanceStateMessageReferences_' + @host;
    OPEN tables;
    FETCH NEXT FROM tables INTO @table;
    WHILE @@FETCH_STATUS = 0
    BEGIN
        IF OBJECT_ID(N'dbo.' + QUOTENAME(@table), N'U') IS NOT NULL
        BEGIN
            SET @sql = N'INSERT INTO #Refs (uidMessageID, nCount) SELECT uidMessageID, COUNT(*) FROM dbo.' + QUOTENAME(@table) + N' GROUP BY uidMessageID';
            EXEC sp_executesql @sql;
        END
        FETCH NEXT FROM tables INTO @table;
    END
    CLOSE tables;
    DEALLOCATE tables;
    FETCH NEXT FROM hosts INTO @host;
END
CLOSE hosts;
DEALLOCATE hosts;

INSERT INTO #Refs (uidMessageID, nCount) SELECT uidMessageID, COUNT(*) FROM dbo.TrackingMessageReferences GROUP BY uidMessageID;

SELECT S.uidMessageID, ISNULL(SUM(R.nCount), 0) AS nCount
INTO #Spooled
FROM dbo.Spool AS S
LEFT JOIN #Refs AS R ON R.uidMessageID = S.uidMessageID
WHERE NOT EXISTS (SELECT 1 FROM dbo.MessageRefCountLogTotals AS T WHERE T.uidMessageID = S.uidMessageID AND T.snRefCount >= 0)
  AND NOT EXISTS (SELECT 1 FROM dbo.MessageRefCountLog1 AS L WHERE L.uidMessageID = S.uidMessageID)
  AND NOT EXISTS (SELECT 1 FROM dbo.MessageRefCountLog2 AS L WHERE L.uidMessageID = S.uidMessageID)
  AND NOT EXISTS (SELECT 1 FROM dbo.MessageZeroSum AS Z WHERE Z.uidMessageID = S.uidMessageID)
GROUP BY S.uidMessageID;

BEGIN TRANSACTION;
DELETE T FROM dbo.MessageRefCountLogTotals AS T JOIN #Spooled AS S ON S.uidMessageID = T.uidMessageID;
INSERT INTO dbo.MessageRefCountLogTotals (uidMessageID, snRefCount) SELECT uidMessageID, nCount FROM #Spooled WHERE nCount > 0;
INSERT INTO dbo.MessageZeroSum (uidMessageID) SELECT uidMessageID FROM #Spooled WHERE nCount = 0;
COMMIT TRANSACTION;

DROP TABLE #Spooled;
DROP TABLE #Refs;
