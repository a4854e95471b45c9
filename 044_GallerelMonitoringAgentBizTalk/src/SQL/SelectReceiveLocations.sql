-- Receive locations: name, description, disabled (0 is enabled), tracking and application of the
-- receive port, address, last modified, schedule (start flag and date, stop flag and date), service
-- window (enabled is 1, start, stop), and the host of the receive handler with its number of host
-- instances.
SELECT RL.Name, CAST(RL.Description AS nvarchar(max)) AS Description, RL.Disabled, ISNULL(RP.nTracking, 0) AS nTracking, RP.nApplicationID,
       RL.InboundTransportURL, RL.DateModified,
       RL.StartDTEnabled, ISNULL(RL.ActiveStartDT, '19000101') AS ActiveStartDT, RL.StopDTEnabled, ISNULL(RL.ActiveStopDT, '19000101') AS ActiveStopDT,
       RL.OperatingWindowEnabled, ISNULL(RL.SrvWinStartDT, '19000101') AS SrvWinStartDT, ISNULL(RL.SrvWinStopDT, '19000101') AS SrvWinStopDT,
       H.Name AS HostName,
       (SELECT COUNT(*) FROM [BizTalkMgmtDb].dbo.adm_Server2HostMapping AS M
        JOIN [BizTalkMgmtDb].dbo.adm_HostInstance AS HI ON HI.Svr2HostMappingId = M.Id
        WHERE M.HostId = H.Id AND M.IsMapped <> 0) AS HostInstanceCount
FROM [BizTalkMgmtDb].dbo.adm_ReceiveLocation AS RL
JOIN [BizTalkMgmtDb].dbo.bts_receiveport AS RP ON RP.nID = RL.ReceivePortId
LEFT JOIN [BizTalkMgmtDb].dbo.adm_ReceiveHandler AS RH ON RH.Id = RL.ReceiveHandlerId
LEFT JOIN [BizTalkMgmtDb].dbo.adm_Host AS H ON H.Id = RH.HostId
ORDER BY RL.Name
