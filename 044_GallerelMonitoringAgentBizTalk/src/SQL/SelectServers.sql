-- The servers of the BizTalk group: id, name.
SELECT S.Id, S.Name
FROM [BizTalkMgmtDb].dbo.adm_Server AS S
ORDER BY S.Name
