-- The MessageBox databases of the group: server, database.
SELECT MB.DBServerName, MB.DBName
FROM [BizTalkMgmtDb].dbo.adm_MessageBox AS MB
ORDER BY MB.IsMasterMsgBox DESC, MB.DBName
