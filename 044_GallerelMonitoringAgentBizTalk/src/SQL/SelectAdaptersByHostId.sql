-- The adapters a host handles: id, name, comment, direction (1 receive, 2 send), host id.
SELECT A.Id, A.Name, A.Comment, 1 AS Direction, RH.HostId
FROM [BizTalkMgmtDb].dbo.adm_ReceiveHandler AS RH
JOIN [BizTalkMgmtDb].dbo.adm_Adapter AS A ON A.Id = RH.AdapterId
WHERE RH.HostId = @hostId
UNION ALL
SELECT A.Id, A.Name, A.Comment, 2 AS Direction, SH.HostId
FROM [BizTalkMgmtDb].dbo.adm_SendHandler AS SH
JOIN [BizTalkMgmtDb].dbo.adm_Adapter AS A ON A.Id = SH.AdapterId
WHERE SH.HostId = @hostId
