-- Receive locations with the host of their receive handler: name, description, disabled (0 is
-- enabled), tracking and application of the receive port, host id.
SELECT RL.Name, CAST(RL.Description AS nvarchar(max)) AS Description, RL.Disabled, ISNULL(RP.nTracking, 0) AS nTracking, RP.nApplicationID, RH.HostId
FROM [BizTalkMgmtDb].dbo.adm_ReceiveLocation AS RL
JOIN [BizTalkMgmtDb].dbo.bts_receiveport AS RP ON RP.nID = RL.ReceivePortId
JOIN [BizTalkMgmtDb].dbo.adm_ReceiveHandler AS RH ON RH.Id = RL.ReceiveHandlerId
WHERE RH.HostId IS NOT NULL
ORDER BY RL.Name
