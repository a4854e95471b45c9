-- Send ports with the adapter and the host of their primary transport's send handler.
SELECT SP.nvcName, SP.nvcDescription, SP.nPortStatus, ISNULL(SP.nTracking, 0) AS nTracking, SPT.nTransportTypeId, SP.nApplicationID, SH.HostId
FROM [BizTalkMgmtDb].dbo.bts_sendport AS SP
JOIN [BizTalkMgmtDb].dbo.bts_sendport_transport AS SPT ON SPT.nSendPortID = SP.nID AND SPT.bIsPrimary = 1
JOIN [BizTalkMgmtDb].dbo.adm_SendHandler AS SH ON SH.Id = SPT.nSendHandlerID
WHERE SH.HostId IS NOT NULL
ORDER BY SP.nvcName
