-- Hosts with their host instances: host name, host id, server, host instance name, description,
-- host type, disabled (1), Windows group of the host.
SELECT H.Name, H.Id, S.Name AS ServerName, HI.Name AS HostInstanceName, HI.nvcDescription, H.HostType,
       CASE WHEN HI.DisableHostInstance <> 0 THEN 1 ELSE 0 END AS IsDisabled, H.NTGroupName
FROM [BizTalkMgmtDb].dbo.adm_Host AS H
JOIN [BizTalkMgmtDb].dbo.adm_Server2HostMapping AS M ON M.HostId = H.Id AND M.IsMapped <> 0
JOIN [BizTalkMgmtDb].dbo.adm_HostInstance AS HI ON HI.Svr2HostMappingId = M.Id
JOIN [BizTalkMgmtDb].dbo.adm_Server AS S ON S.Id = M.ServerId
ORDER BY H.Name, S.Name
