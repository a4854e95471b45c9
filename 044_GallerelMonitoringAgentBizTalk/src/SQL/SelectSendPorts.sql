-- Send ports: name, description, status, tracking, application id, two-way flag, primary address,
-- last modified, service window (flag, start, stop), and the host of the primary transport's send
-- handler with its number of host instances.
SELECT SP.nvcName, SP.nvcDescription, SP.nPortStatus, ISNULL(SP.nTracking, 0) AS nTracking, SP.nApplicationID, SP.bTwoWay,
       SPT.nvcAddress, SP.DateModified, CAST(ISNULL(SPT.bIsServiceWindow, 0) AS bit) AS bIsServiceWindow, SPT.dtFromTime, SPT.dtToTime,
       H.Name AS HostName,
       (SELECT COUNT(*) FROM [BizTalkMgmtDb].dbo.adm_Server2HostMapping AS M
        JOIN [BizTalkMgmtDb].dbo.adm_HostInstance AS HI ON HI.Svr2HostMappingId = M.Id
        WHERE M.HostId = H.Id AND M.IsMapped <> 0) AS HostInstanceCount
FROM [BizTalkMgmtDb].dbo.bts_sendport AS SP
LEFT JOIN [BizTalkMgmtDb].dbo.bts_sendport_transport AS SPT ON SPT.nSendPortID = SP.nID AND SPT.bIsPrimary = 1
LEFT JOIN [BizTalkMgmtDb].dbo.adm_SendHandler AS SH ON SH.Id = SPT.nSendHandlerID
LEFT JOIN [BizTalkMgmtDb].dbo.adm_Host AS H ON H.Id = SH.HostId
ORDER BY SP.nvcName
