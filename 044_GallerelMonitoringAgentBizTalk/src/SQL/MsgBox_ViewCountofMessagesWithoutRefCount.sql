-- Run on a MessageBox database: the number of messages in the spool that have no reference count
-- in any reference count log, its totals or the zero-sum table.
SET NOCOUNT ON;
CREATE TABLE #Counted (uidMessageID uniqueidentifier NOT NULL PRIMARY KEY);
INSERT INTO #Counted (uidMessageID)
SELECT uidMessageID FROM dbo.MessageRefCountLogTotals
UNION SELECT uidMessageID FROM dbo.MessageRefCountLog1
UNION SELECT uidMessageID FROM dbo.MessageRefCountLog2
UNION SELECT uidMessageID FROM dbo.MessageZeroSum;

-- Each host has a reference count log of its own.
DECLARE @host nvarchar(256), @sql nvarchar(max);
DECLARE hosts CURSOR LOCAL FAST_FORWARD FOR SELECT nvcApplicationName FROM dbo.Applications;
OPEN hosts;
FETCH NEXT FROM hosts INTO @host;
WHILE @@FETCH_STATUS = 0
BEGIN
    IF OBJECT_ID(N'dbo.' + QUOTENAME(@host + N'_MessageRefCountLog'), N'U') IS NOT NULL
    BEGIN
        SET @sql = N'INSERT INTO #Counted (uidMessageID) SELECT DISTINCT L.uidMessageID FROM dbo.' + QUOTENAME(@host + N'_MessageRefCountLog')
                 + N' AS L WHERE NOT EXISTS (SELECT 1 FROM #Counted AS C WHERE C.uidMessageID = L.uidMessageID)';
        EXEC sp_executesql @sql;
    END
    FETCH NEXT FROM hosts INTO @host;
END
CLOSE hosts;
DEALLOCATE hosts;

SELECT COUNT(*) FROM dbo.Spool AS S WITH (NOLOCK) WHERE NOT EXISTS (SELECT 1 FROM #Counted AS C WHERE C.uidMessageID = S.uidMessageID);
DROP TABLE #Counted;
