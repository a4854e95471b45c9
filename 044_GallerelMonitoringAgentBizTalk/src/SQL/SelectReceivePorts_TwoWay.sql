-- Receive ports that are (1) or are not (0) two-way, given as {1}: name, description, tracking,
-- application id, two-way flag; {0} adds the port's GUID.
SELECT nvcName, nvcDescription, ISNULL(nTracking, 0) AS nTracking, nApplicationID, bTwoWay{0}
FROM [BizTalkMgmtDb].dbo.bts_receiveport
WHERE bTwoWay = {1}
ORDER BY nvcName
