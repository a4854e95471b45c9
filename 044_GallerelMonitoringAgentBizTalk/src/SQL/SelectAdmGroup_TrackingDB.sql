-- The tracking (DTA) database of the group: server, database.
SELECT G.TrackingDBServerName, G.TrackingDBName
FROM [BizTalkMgmtDb].dbo.adm_Group AS G
