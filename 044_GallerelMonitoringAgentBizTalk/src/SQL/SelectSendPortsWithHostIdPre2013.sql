-- Send ports with the adapter of their primary transport and their host, which databases before
-- BizTalk Server 2013 keep on the port itself (nApplicationTypeId).
SELECT SP.nvcName, SP.nvcDescription, SP.nPortStatus, ISNULL(SP.nTracking, 0) AS nTracking, SPT.nTransportTypeId, SP.nApplicationID, SP.nApplicationTypeId
FROM [BizTalkMgmtDb].dbo.bts_sendport AS SP
JOIN [BizTalkMgmtDb].dbo.bts_sendport_transport AS SPT ON SPT.nSendPortID = SP.nID AND SPT.bIsPrimary = 1
WHERE SPT.nTransportTypeId IS NOT NULL AND SP.nApplicationTypeId IS NOT NULL
ORDER BY SP.nvcName
