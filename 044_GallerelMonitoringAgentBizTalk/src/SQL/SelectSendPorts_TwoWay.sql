-- Send ports that are (1) or are not (0) two-way, with the columns of SelectSendPorts; {0} adds the
-- port's GUID after the service window stop time, {1} is the two-way flag.
SELECT SP.nvcName, SP.nvcDescription, SP.nPortStatus, ISNULL(SP.nTracking, 0) AS nTracking, SP.nApplicationID, SP.bTwoWay,
       SPT.nvcAddress, SP.DateModified, CAST(ISNULL(SPT.bIsServiceWindow, 0) AS bit) AS bIsServiceWindow, SPT.dtFromTime, SPT.dtToTime{0},
       H.Name AS HostName,
       (SELECT COUNT(*) FROM [BizTalkMgmtDb].dbo.adm_Server2HostMapping AS M
        JOIN [BizTalkMgmtDb].dbo.adm_HostInstance AS HI ON HI.Svr2HostMappingId = M.Id
        WHERE M.HostId = H.Id AND M.IsMapped <> 0) AS HostInstanceCount
FROM [BizTalkMgmtDb].dbo.bts_sendport AS SP
LEFT JOIN [BizTalkMgmtDb].dbo.bts_sendport_transport AS SPT ON SPT.nSendPortID = SP.nID AND SPT.bIsPrimary = 1
LEFT JOIN [BizTalkMgmtDb].dbo.adm_SendHandler AS SH ON SH.Id = SPT.nSendHandlerID
LEFT JOIN [BizTalkMgmtDb].dbo.adm_Host AS H ON H.Id = SH.HostId
WHERE SP.bTwoWay = {1}
ORDER BY SP.nvcName
