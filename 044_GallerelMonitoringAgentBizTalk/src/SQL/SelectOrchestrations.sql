-- Orchestrations: full name, description, status, application id, host id, assembly version, the
-- number of logical ports bound later (binding option 1) that have no physical port yet, the host
-- name, its number of host instances, and the names of those unbound ports.
SELECT O.nvcFullName, O.nvcDescription, O.nOrchestrationStatus, A.nApplicationID, O.nAdminHostID, A.nvcVersion,
       (SELECT COUNT(*) FROM [BizTalkMgmtDb].dbo.bts_orchestration_port AS P
        WHERE P.nOrchestrationID = O.nID AND P.nBindingOption = 1 AND P.bLink = 0
          AND NOT EXISTS (SELECT 1 FROM [BizTalkMgmtDb].dbo.bts_orchestration_port_binding AS B
                          WHERE B.nOrcPortID = P.nID AND (B.nReceivePortID IS NOT NULL OR B.nSendPortID IS NOT NULL OR B.nSpgID IS NOT NULL))) AS UnboundPortCount,
       H.Name AS HostName,
       (SELECT COUNT(*) FROM [BizTalkMgmtDb].dbo.adm_Server2HostMapping AS M
        JOIN [BizTalkMgmtDb].dbo.adm_HostInstance AS HI ON HI.Svr2HostMappingId = M.Id
        WHERE M.HostId = H.Id AND M.IsMapped <> 0) AS HostInstanceCount,
       STUFF((SELECT N', ' + P.nvcName FROM [BizTalkMgmtDb].dbo.bts_orchestration_port AS P
              WHERE P.nOrchestrationID = O.nID AND P.nBindingOption = 1 AND P.bLink = 0
                AND NOT EXISTS (SELECT 1 FROM [BizTalkMgmtDb].dbo.bts_orchestration_port_binding AS B
                                WHERE B.nOrcPortID = P.nID AND (B.nReceivePortID IS NOT NULL OR B.nSendPortID IS NOT NULL OR B.nSpgID IS NOT NULL))
              ORDER BY P.nvcName
              FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, N'') AS UnboundPorts
FROM [BizTalkMgmtDb].dbo.bts_orchestration AS O
JOIN [BizTalkMgmtDb].dbo.bts_assembly AS A ON A.nID = O.nAssemblyID
LEFT JOIN [BizTalkMgmtDb].dbo.adm_Host AS H ON H.Id = O.nAdminHostID
ORDER BY O.nvcFullName
